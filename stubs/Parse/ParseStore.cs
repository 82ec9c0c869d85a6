// Stand-in for the Parse server: accounts and their saved values in one JSON file under
// Application.persistentDataPath; every call faults while PARSE_OFFLINE=1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    internal static class ParseStore
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "parse.json"); }
        }

        internal static JsonObject Load()
        {
            if (!File.Exists(FilePath))
                return new JsonObject { ["current"] = null, ["users"] = new JsonObject() };
            return JsonNode.Parse(File.ReadAllText(FilePath)).AsObject();
        }

        internal static void Save(JsonObject store)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, store.ToJsonString(options));
        }

        /// <summary>
        /// One call to the server: loads the store, runs the call, writes the store back; any
        /// exception faults the task.
        /// </summary>
        internal static Task<T> Run<T>(Func<JsonObject, T> call)
        {
            try
            {
                if (Environment.GetEnvironmentVariable("PARSE_OFFLINE") == "1")
                    throw new IOException("The Parse server cannot be reached.");
                JsonObject store = Load();
                T result = call(store);
                Save(store);
                // The task is already complete on return, unlike Parse SDK calls, whose tasks
                // finish only after the server answers.
                return Task.FromResult(result);
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static JsonNode Encode(object value)
        {
            return JsonSerializer.SerializeToNode(value, options);
        }

        internal static object Decode(JsonNode node)
        {
            switch (node)
            {
                case null:
                    return null;
                case JsonObject obj:
                    return obj.ToDictionary(p => p.Key, p => Decode(p.Value));
                case JsonArray array:
                    return array.Select(Decode).ToList();
            }
            JsonElement e = node.GetValue<JsonElement>();
            switch (e.ValueKind)
            {
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                default:
                    return e.GetBoolean();
            }
        }
    }
}
