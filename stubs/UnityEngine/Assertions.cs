// Stand-in for UnityEngine.Assertions: a failed assertion is logged as an error, as in a development build.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed. " + message); }
        public static void IsNull(object value, string message = null) { IsTrue(value == null || (value is Object && !(Object)value), message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { IsTrue(Equals(expected, actual), message); }
    }
}
