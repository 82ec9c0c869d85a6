// Stand-in for FullSerializer's fsData and fsResult: the JSON tree (null, bool, double, long,
// string, list, dictionary) and the success/failure of an operation.
using System.Collections.Generic;

namespace FullSerializer {
    public sealed class fsData {
        public static readonly fsData Null = new fsData((object)null);

        internal readonly object Value;

        internal fsData(object value) {
            Value = value;
        }

        public bool IsNull { get { return Value == null; } }
        public bool IsBool { get { return Value is bool; } }
        public bool IsDouble { get { return Value is double; } }
        public bool IsInt64 { get { return Value is long; } }
        public bool IsString { get { return Value is string; } }
        public bool IsList { get { return Value is List<fsData>; } }
        public bool IsDictionary { get { return Value is Dictionary<string, fsData>; } }

        public string AsString { get { return (string)Value; } }
        public Dictionary<string, fsData> AsDictionary { get { return (Dictionary<string, fsData>)Value; } }

        public override string ToString() {
            return fsJsonPrinter.CompressedJson(this);
        }
    }

    public struct fsResult {
        public static readonly fsResult Success = new fsResult();

        private string _error;

        public static fsResult Fail(string message) {
            return new fsResult { _error = message };
        }

        /// <summary>
        /// Failed rests on the message alone, so Fail(null) or default(fsResult) reads as success
        /// here; FullSerializer keeps a success flag, so both fail there.
        /// </summary>
        public bool Failed { get { return _error != null; } }

        public string FormattedMessages { get { return _error ?? string.Empty; } }
    }
}
