/*
 * Extension helpers: setters that change one axis of a world or local position or scale, list
 * helpers for random picks and in-place shuffling, an add-if-absent, and exact-name enum parsing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ExtensionMethods
{
    /// <summary>
    /// The position is read, one axis changed, and the whole vector written back, because Vector3
    /// is a struct and transform.position returns a copy.
    /// </summary>
    public static void SetXPos(this Transform transform, float x, Space space = Space.World)
    {
        Vector3 pos = GetPos(transform, space);
        pos.x = x;
        SetPos(transform, pos, space);
    }

    public static void SetYPos(this Transform transform, float y, Space space = Space.World)
    {
        Vector3 pos = GetPos(transform, space);
        pos.y = y;
        SetPos(transform, pos, space);
    }

    public static void SetZPos(this Transform transform, float z, Space space = Space.World)
    {
        Vector3 pos = GetPos(transform, space);
        pos.z = z;
        SetPos(transform, pos, space);
    }

    static Vector3 GetPos(Transform transform, Space space)
    {
        // Any Space other than World, that is Self, selects the local position.
        return space == Space.World ? transform.position : transform.localPosition;
    }

    static void SetPos(Transform transform, Vector3 pos, Space space)
    {
        if (space == Space.World) transform.position = pos;
        else transform.localPosition = pos;
    }

    public static void SetXScale(this Transform transform, float x)
    {
        Vector3 scale = transform.localScale;
        scale.x = x;
        transform.localScale = scale;
    }

    public static Vector3 WorldToLocalPosition(this Transform transform, Vector3 worldPos)
    {
        return transform.InverseTransformPoint(worldPos);
    }

    public static Vector3 LocalToWorldPosition(this Transform transform, Vector3 localPos)
    {
        return transform.TransformPoint(localPos);
    }

    public static T RandomElement<T>(this IList<T> list)
    {
        // The int overload of Random.Range excludes its maximum, so the index runs from 0 to Count
        // − 1.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Fisher-Yates shuffle in place.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Passing i + 1 lets j reach i, so an element may stay in place, as Fisher-Yates
            // needs.
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>
    /// Adds the item unless the collection already contains it; true when it was added.
    /// </summary>
    public static bool AddUnique<T>(this ICollection<T> collection, T item)
    {
        if (collection.Contains(item)) return false;
        collection.Add(item);
        return true;
    }

    /// <summary>
    /// Parses an enum member by its exact name; numbers and unknown names fail.
    /// </summary>
    public static bool TryParse<T>(this string value, out T result) where T : struct
    {
        // The name check is case-sensitive, so "ruby" is not accepted for Ruby.
        if (Enum.IsDefined(typeof(T), value))
        {
            result = (T)Enum.Parse(typeof(T), value);
            return true;
        }
        // On failure the result is default(T), the enum's zero value.
        result = default(T);
        return false;
    }
}
