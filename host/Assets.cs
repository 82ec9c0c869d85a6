/*
 * Builds every ScriptableObject on the first Get, in three passes over the JSON files. The first
 * pass creates and names one instance per file. The second sets each instance's fields, converting
 * JSON to each field's type. The third runs each instance's Awake and OnEnable. Because every
 * instance exists before any field is set, an "@Name" value can point at an asset from any file,
 * whatever order the directory lists them in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Loads the game's ScriptableObjects from the JSON files in assets/data, as Unity loads assets: each
/// file is {"type", "name", "fields"}; "@Name" refers to another asset, "sprite:Name" to a blank
/// placeholder sprite, enums are written by name.
/// </summary>
public static class Assets
{
    /// <summary>
    /// DeclaredOnly makes each lookup see one type's own members, so FindField and Call walk
    /// BaseType themselves; that is how private members of base classes are reached.
    /// </summary>
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static Dictionary<string, ScriptableObject> assets;
    /// <summary>
    /// Sprites are filled on demand and kept apart from the assets, so asking twice for the same
    /// name gives the same instance.
    /// </summary>
    static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public static T Get<T>(string name) where T : UnityEngine.Object
    {
        if (assets == null) Load();
        ScriptableObject asset;
        if (!assets.TryGetValue(name, out asset)) throw new KeyNotFoundException("No asset named " + name);
        // The cast goes through UnityEngine.Object because a ScriptableObject can't be cast
        // straight to T. Asking for the wrong T throws InvalidCastException.
        return (T)(UnityEngine.Object)asset;
    }

    public static Sprite Sprite(string name)
    {
        Sprite sprite;
        if (!sprites.TryGetValue(name, out sprite))
            sprites[name] = sprite = UnityEngine.Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), Vector2.zero);
        return sprite;
    }

    static void Load()
    {
        assets = new Dictionary<string, ScriptableObject>();
        var docs = new List<(ScriptableObject, JsonElement, string)>();
        foreach (var file in Directory.GetFiles(Path.Combine(Application.dataPath, "data"), "*.json"))
        {
            var root = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            var typeName = root.GetProperty("type").GetString();
            // Types are found only in the assembly that holds Unit, and by full name.
            var type = typeof(Unit).Assembly.GetType(typeName) ?? throw new InvalidDataException(file + ": no type " + typeName);
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = root.GetProperty("name").GetString();
            // Names are the lookup keys, so a second file with the same name makes Add throw.
            assets.Add(asset.name, asset);
            docs.Add((asset, root.GetProperty("fields"), file));
        }
        // Any error while setting fields is rethrown with the file's path in front.
        foreach (var (asset, fields, file) in docs)
        {
            try { SetFields(asset, fields); }
            catch (Exception e) { throw new InvalidDataException(file + ": " + e.Message, e); }
        }
        // These run only once every asset's fields are set, so they see their references filled.
        foreach (var (asset, _, _) in docs)
        {
            Call(asset, "Awake");
            Call(asset, "OnEnable");
        }
    }

    static void SetFields(object target, JsonElement fields)
    {
        foreach (var property in fields.EnumerateObject())
        {
            // Every JSON property must match a field; fields the JSON leaves out keep their
            // defaults.
            var field = FindField(target.GetType(), property.Name) ?? throw new InvalidDataException("no field " + target.GetType().Name + "." + property.Name);
            field.SetValue(target, Convert(property.Value, field.FieldType));
        }
    }

    static FieldInfo FindField(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            var field = type.GetField(name, Declared);
            // A private field without [SerializeField] is passed over, and the search goes on to
            // the base type.
            if (field != null && (field.IsPublic || field.IsDefined(typeof(SerializeField)))) return field;
        }
        return null;
    }

    static object Convert(JsonElement value, Type type)
    {
        if (value.ValueKind == JsonValueKind.Null) return null;
        if (value.ValueKind == JsonValueKind.String)
        {
            var text = value.GetString();
            if (type.IsEnum) return Enum.Parse(type, text);
            // "sprite:" has seven characters, so "sprite:Fill" asks Sprite for "Fill".
            if (type == typeof(Sprite)) return text.StartsWith("sprite:") ? Sprite(text.Substring(7)) : throw new InvalidDataException("not a sprite: " + text);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                ScriptableObject asset;
                // A field of any other Object type needs "@" plus the name of a loaded asset whose
                // type fits. Strings for other field types fall through to Deserialize.
                if (!text.StartsWith("@") || !assets.TryGetValue(text.Substring(1), out asset)) throw new InvalidDataException("no asset " + text);
                if (!type.IsInstanceOfType(asset)) throw new InvalidDataException(text + " is not a " + type.Name);
                return asset;
            }
        }
        if (value.ValueKind == JsonValueKind.Array)
        {
            // Arrays use their element type; other collections use their first generic argument.
            var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var items = new List<object>();
            foreach (var item in value.EnumerateArray()) items.Add(Convert(item, elementType));
            var list = type.IsArray ? (IList)Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; i++)
            {
                if (type.IsArray) list[i] = items[i];
                else list.Add(items[i]);
            }
            return list;
        }
        if (value.ValueKind == JsonValueKind.Object)
        {
            var obj = Activator.CreateInstance(type);
            SetFields(obj, value);
            return obj;
        }
        return value.Deserialize(type);
    }

    static void Call(object target, string method)
    {
        for (var type = target.GetType(); type != typeof(ScriptableObject); type = type.BaseType)
        {
            // Only a parameterless method is looked for, from the runtime type up to just below
            // ScriptableObject. Only the first one found is invoked, and finding none does
            // nothing.
            var found = type.GetMethod(method, Declared, null, Type.EmptyTypes, null);
            if (found != null)
            {
                found.Invoke(target, null);
                return;
            }
        }
    }
}
