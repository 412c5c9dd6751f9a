// Stand-in for the OpenAI server: a small local web app that answers POST /v1/chat/completions in
// the JSON the OpenAI SDK parses. It does no model work: the answer is made from the request's own
// text (the first sentences of the last user message, after its first line, which holds the
// instruction). Listens on 127.0.0.1:5077 unless --urls says otherwise.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5077");
}
var app = builder.Build();

IResult ChatCompletion(JsonNode request, HttpRequest http)
{
    // Like the real server, a call without a key is refused; the key itself is not checked.
    string auth = http.Headers.Authorization.ToString();
    if (!auth.StartsWith("Bearer ") || auth.Length <= 7)
    {
        return Results.Json(new { error = new { message = "missing API key", type = "invalid_request_error" } }, statusCode: 401);
    }
    string text = "";
    JsonArray messages = request?["messages"] as JsonArray;
    if (messages != null)
    {
        foreach (JsonNode m in messages)
        {
            if ((string)m?["role"] != "user") continue;
            JsonNode content = m["content"];
            if (content is JsonArray parts)
            {
                text = string.Join("\n", parts.Select(p => (string)p?["text"] ?? ""));
            }
            else if (content != null)
            {
                text = (string)content;
            }
        }
    }
    string[] lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    string body = lines.Length > 1 ? string.Join(" ", lines.Skip(1)) : string.Join(" ", lines);
    string[] sentences = Regex.Split(body, @"(?<=[.!?])\s+").Where(s => s.Length > 0).ToArray();
    string answer = string.Join(" ", sentences.Take(2));
    var response = new
    {
        id = "chatcmpl-standin-" + Guid.NewGuid().ToString("N"),
        @object = "chat.completion",
        created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        model = (string)request?["model"] ?? "gpt-4o",
        choices = new[]
        {
            new { index = 0, message = new { role = "assistant", content = answer }, finish_reason = "stop" }
        },
        usage = new { prompt_tokens = 0, completion_tokens = 0, total_tokens = 0 }
    };
    return Results.Json(response);
}

app.MapPost("/v1/chat/completions", (JsonNode request, HttpRequest http) => ChatCompletion(request, http));
app.MapPost("/chat/completions", (JsonNode request, HttpRequest http) => ChatCompletion(request, http));
app.Run();
