using UnityEngine;

/// <summary>
/// A behaviour with one shared instance: the first that wakes keeps it, a duplicate does not replace
/// it, and once it is destroyed the next live one takes its place.
/// </summary>
public abstract class StaticBehaviour<T> : BehaviourBase where T : StaticBehaviour<T>
{
    static T _instance;

    public static T instance
    {
        get
        {
            if (!_instance) _instance = FindObjectOfType<T>();
            return _instance;
        }
    }

    public static bool inScene { get { return instance != null; } }

    protected override void Awake()
    {
        base.Awake();
        if (!_instance) _instance = (T)this;
    }
}
