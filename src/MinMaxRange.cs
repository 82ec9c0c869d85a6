using System;
using UnityEngine;

/// <summary>
/// Marks a MinMaxRangeFloat or MinMaxRangeInt field with the limits an editor may set.
/// </summary>
public class MinMaxRangeAttribute : PropertyAttribute
{
    public readonly float minLimit, maxLimit;

    public MinMaxRangeAttribute(float minLimit, float maxLimit)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
    }
}

[Serializable]
public struct MinMaxRangeFloat
{
    public float min, max;

    public float GetRandomValue()
    {
        return UnityEngine.Random.Range(min, max);
    }

    public float Lerp(float t)
    {
        return Mathf.Lerp(min, max, t);
    }
}

[Serializable]
public struct MinMaxRangeInt
{
    public int min, max;

    /// <summary>
    /// Both ends can come up.
    /// </summary>
    public int GetRandomValue()
    {
        return UnityEngine.Random.Range(min, max + 1);
    }

    public static explicit operator MinMaxRangeInt(int value)
    {
        return new MinMaxRangeInt { min = value, max = value };
    }
}
