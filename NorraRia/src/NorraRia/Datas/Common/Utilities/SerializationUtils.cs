using System.Text.Json;

namespace NorraRia.Datas.Common.Utilities
{
    public static class SerializationUtils
    {
        /// <summary>
        /// JSON text of an object (for the logs).
        /// </summary>
        public static string SerializeObject(object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }
}
