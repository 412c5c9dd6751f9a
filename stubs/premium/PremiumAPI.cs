// Stand-in for the weather web API client `premium` (no registry serves it). Only the members that
// DorvoMex calls, written from those calls: PremiumAPI.GetLocalWeather / GetTimeZone / SearchLocation
// and the premium.* input and answer types. Each call is an HTTP GET of the API's JSON answer
// (weather.ashx, tz.ashx, search.ashx under the base URL the caller passes). The setting
// TVT_WEATHER_URL replaces that base URL (runs point it at this machine); with no server there, the
// call fails as an unreachable server does (WebException).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PremiumAPI
{
    private static string baseUrl(string url)
    {
        string u = Environment.GetEnvironmentVariable("TVT_WEATHER_URL");
        if (string.IsNullOrEmpty(u)) u = url;
        return u.EndsWith("/") ? u : u + "/";
    }

    private static string get(string url, string page, string key, WebProxy proxy, params string[] args)
    {
        var sb = new StringBuilder(baseUrl(url) + page + "?key=" + Uri.EscapeDataString(key ?? ""));
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (!string.IsNullOrEmpty(args[i + 1]))
                sb.Append("&" + args[i] + "=" + Uri.EscapeDataString(args[i + 1]));
        }
        using (var wc = new WebClient())
        {
            wc.Encoding = Encoding.UTF8;
            if (proxy != null) wc.Proxy = proxy;
            return wc.DownloadString(sb.ToString());
        }
    }

    /// <summary>Local weather for input.query (answer null when the API sends no JSON object).</summary>
    public premium.localweather.LocalWeather GetLocalWeather(string url, string key, premium.localweather.LocalWeatherInput input, WebProxy proxy)
    {
        string text = get(url, "weather.ashx", key, proxy, "q", input.query, "format", "json",
            "num_of_days", input.num_of_days, "includelocation", input.includelocation);
        return text.TrimStart().StartsWith("{") ? JsonConvert.DeserializeObject<premium.localweather.LocalWeather>(text) : null;
    }

    /// <summary>The UTC offset (whole hours) of input.query's time zone; 0 when the answer holds none.</summary>
    public int GetTimeZone(string url, string key, premium.timezone.TimeZoneInput input)
    {
        string text = get(url, "tz.ashx", key, null, "q", input.query, "format", "json");
        if (!text.TrimStart().StartsWith("{")) return 0;
        JToken offset = JObject.Parse(text).SelectToken("data.time_zone[0].utcOffset");
        double hours;
        if (offset != null && double.TryParse((string)offset, NumberStyles.Float, CultureInfo.InvariantCulture, out hours))
            return (int)hours;
        return 0;
    }

    /// <summary>Places matching input.query (answer null when the API sends no JSON object).</summary>
    public premium.locationsearch.LocationSearch SearchLocation(string url, string key, premium.locationsearch.LocationSearchInput input, WebProxy proxy)
    {
        string text = get(url, "search.ashx", key, proxy, "q", input.query, "format", "json",
            "num_of_results", input.num_of_results);
        return text.TrimStart().StartsWith("{") ? JsonConvert.DeserializeObject<premium.locationsearch.LocationSearch>(text) : null;
    }
}

namespace premium.localweather
{
    public class LocalWeatherInput
    {
        public string query { get; set; }
        public string num_of_days { get; set; }
        public string format { get; set; }
        public string includelocation { get; set; }
    }

    public class LocalWeather
    {
        public Data data { get; set; }
    }

    /// <summary>The answer's "data" object (its parts are read by the caller that converts it).</summary>
    public class Data
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> values { get; set; }
    }
}

namespace premium.timezone
{
    public class TimeZoneInput
    {
        public string query { get; set; }
    }
}

namespace premium.locationsearch
{
    public class LocationSearchInput
    {
        public string query { get; set; }
        public string num_of_results { get; set; }
        public string format { get; set; }
    }

    public class LocationSearch
    {
        public SearchApi search_API { get; set; }
    }

    public class SearchApi
    {
        public List<Result> result { get; set; }
    }

    public class Result
    {
        public List<Value> areaName { get; set; }
        public List<Value> country { get; set; }
        public List<Value> region { get; set; }
        public List<Value> weatherUrl { get; set; }
    }

    public class Value
    {
        public string value { get; set; }
    }
}
