// Stand-in for FullSerializer's fsJsonParser and fsJsonPrinter: JSON text to and from the fsData
// tree, with the text work done by System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FullSerializer {
    public static class fsJsonParser {
        public static fsResult Parse(string input, out fsData data) {
            try {
                using (JsonDocument doc = JsonDocument.Parse(input)) {
                    data = Convert(doc.RootElement);
                }
                return fsResult.Success;
            } catch (Exception e) {
                data = null;
                return fsResult.Fail("Bad JSON: " + e.Message);
            }
        }

        private static fsData Convert(JsonElement e) {
            switch (e.ValueKind) {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, fsData>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return new fsData(dict);
                case JsonValueKind.Array:
                    var list = new List<fsData>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                    return new fsData(list);
                case JsonValueKind.String: return new fsData(e.GetString());
                case JsonValueKind.Number:
                    long l;
                    return e.TryGetInt64(out l) ? new fsData(l) : new fsData(e.GetDouble());
                case JsonValueKind.True: return new fsData(true);
                case JsonValueKind.False: return new fsData(false);
                default: return fsData.Null;
            }
        }
    }

    public static class fsJsonPrinter {
        private static readonly JsonWriterOptions Options =
            new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string CompressedJson(fsData data) {
            using (var stream = new MemoryStream()) {
                using (var writer = new Utf8JsonWriter(stream, Options)) Write(writer, data);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter w, fsData data) {
            object v = data.Value;
            if (v == null) w.WriteNullValue();
            else if (v is bool) w.WriteBooleanValue((bool)v);
            else if (v is long) w.WriteNumberValue((long)v);
            else if (v is double) w.WriteNumberValue((double)v);
            else if (v is string) w.WriteStringValue((string)v);
            else if (v is List<fsData>) {
                w.WriteStartArray();
                foreach (fsData item in (List<fsData>)v) Write(w, item);
                w.WriteEndArray();
            } else {
                w.WriteStartObject();
                foreach (var pair in (Dictionary<string, fsData>)v) {
                    w.WritePropertyName(pair.Key);
                    Write(w, pair.Value);
                }
                w.WriteEndObject();
            }
        }
    }
}
