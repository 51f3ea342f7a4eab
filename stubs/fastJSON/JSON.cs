// Stand-in for the fastJSON library: hands JSON reading on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace fastJSON
{
    public sealed class JSON
    {
        public static JSON Instance { get; } = new JSON();

        private JSON()
        {
        }

        /// <summary>
        /// Reads the JSON text into a new object of the given type.
        /// </summary>
        public object ToObject(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}
