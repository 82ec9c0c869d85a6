// Stand-in for UnityEngine's AndroidJavaObject/AndroidJavaClass/AndroidJNIHelper: a Java class is resolved to the
// C# stand-in class named after the Java class name's last segment (any loaded assembly), whose public methods
// are called by name; a returned object is handed back wrapped.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal object target;
        internal Type type;
        GCHandle handle;

        internal AndroidJavaObject(object target) { this.target = target; type = target?.GetType(); }
        public AndroidJavaObject(string className, params object[] args)
        {
            type = Resolve(className);
            target = Activator.CreateInstance(type, args);
        }

        protected static Type Resolve(string className)
        {
            string name = className.Substring(className.LastIndexOf('.') + 1);
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
            // Unity throws AndroidJavaException here rather than a plain Exception.
            if (type == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
            return type;
        }

        object Invoke(string method, object[] args, BindingFlags flags)
        {
            // The method is chosen by name and argument count only, static or not; Unity matches
            // the JNI signature and needs CallStatic for static methods.
            var m = type.GetMethods(flags | BindingFlags.Public).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + method);
            try { return m.Invoke(m.IsStatic ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public void Call(string method, params object[] args) { Invoke(method, args, BindingFlags.Instance | BindingFlags.Static); }
        public T Call<T>(string method, params object[] args) { return Wrap<T>(Invoke(method, args, BindingFlags.Instance | BindingFlags.Static)); }
        public T GetStatic<T>(string field)
        {
            var member = (MemberInfo)type.GetField(field, BindingFlags.Static | BindingFlags.Public) ?? type.GetProperty(field, BindingFlags.Static | BindingFlags.Public);
            object v = member is FieldInfo ? ((FieldInfo)member).GetValue(null) : ((PropertyInfo)member).GetValue(null);
            return Wrap<T>(v);
        }

        static T Wrap<T>(object v)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(v == null ? null : new AndroidJavaObject(v));
            return (T)v;
        }

        /// <summary>A handle to the wrapped object, read back by AndroidJNIHelper; zero for a null object.</summary>
        public IntPtr GetRawObject()
        {
            if (target == null) return IntPtr.Zero;
            if (!handle.IsAllocated) handle = GCHandle.Alloc(target);
            return new IntPtr(AndroidJNIHelper.Register(handle));
        }

        public void Dispose() { if (handle.IsAllocated) { AndroidJNIHelper.Release(handle); handle.Free(); } }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base((object)null) { type = Resolve(className); }
    }

    public static class AndroidJNIHelper
    {
        static readonly System.Collections.Generic.Dictionary<int, GCHandle> handles = new System.Collections.Generic.Dictionary<int, GCHandle>();
        static int next = 1;
        internal static int Register(GCHandle h) { int id = next++; handles[id] = h; return id; }
        internal static void Release(GCHandle h) { foreach (var k in handles.Where(p => p.Value == h).Select(p => p.Key).ToList()) handles.Remove(k); }
        /// <summary>
        /// Unity converts a Java array reference into a C# array; here the pointer is just
        /// GetRawObject's id, and the object registered under it is returned cast to T.
        /// </summary>
        public static T ConvertFromJNIArray<T>(IntPtr array) { return (T)handles[array.ToInt32()].Target; }
    }
}
