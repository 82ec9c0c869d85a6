// Stand-in for FullSerializer's reflection helpers (fsReflectionUtility, fsPortableReflection)
// and the collection adapter interface that the adapters in src/FullSerializer implement.
using System;
using System.Collections;
using System.Reflection;

namespace FullSerializer.Internal {
    public interface fsIEnumerableSerializationAdapter {
        bool IsValid(Type objectType);
        IEnumerable Iterate(object collection);
        int HintSize(object collection);
        void Add(object collection, object item);
        Type GetElementType(Type objectType);
    }

    public static class fsReflectionUtility {
        /// <summary>
        /// The closed form of the generic interface that the type is or implements, or null.
        /// </summary>
        public static Type GetInterface(Type type, Type genericDefinition) {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericDefinition) return type;
            foreach (Type iface in type.GetInterfaces()) {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == genericDefinition) return iface;
            }
            return null;
        }
    }

    public static class fsPortableReflection {
        private const BindingFlags DeclaredFlags = BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        public static Type Resolve(Type type) {
            return type;
        }

        public static MethodInfo GetDeclaredMethod(Type type, string name) {
            foreach (MethodInfo method in type.GetMethods(DeclaredFlags)) {
                if (method.Name == name) return method;
            }
            return null;
        }

        /// <summary>
        /// The first method with the name, looking in the type and then up its base types.
        /// </summary>
        public static MethodInfo GetFlattenedMethod(Type type, string name) {
            for (; type != null; type = type.BaseType) {
                MethodInfo method = GetDeclaredMethod(type, name);
                if (method != null) return method;
            }
            return null;
        }
    }
}
