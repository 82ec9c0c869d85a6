using System;
using System.Collections;
using UnityEngine;
using MathUtils;

/// <summary>
/// Base for the game's behaviours: overridable Unity messages and the lerping coroutines.
/// </summary>
public class BehaviourBase : MonoBehaviour
{
    protected virtual void Awake() { }
    protected virtual void Start() { }
    protected virtual void Update() { }
    protected virtual void FixedUpdate() { }
    protected virtual void LateUpdate() { }
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }

    /// <summary>
    /// Eases from one value to another over time, handing each step to setValue; the last step is
    /// exactly 'to', then onComplete runs. With useRealTime the pause (timeScale 0) doesn't stop it.
    /// </summary>
    protected IEnumerator LerpValue(float from, float to, float time, Action<float> setValue, Action onComplete = null,
        bool useRealTime = false, Easer.Equations ease = Easer.Equations.Linear)
    {
        return LerpFunction(time, useRealTime, t => setValue(from + (to - from) * (float)Easer.Ease(ease, t)), onComplete);
    }

    protected IEnumerator LerpValue(float from, float to, float time, Action<float> setValue, Action onComplete, Easer.Equations ease)
    {
        return LerpValue(from, to, time, setValue, onComplete, false, ease);
    }

    protected IEnumerator LerpVector(Vector3 from, Vector3 to, float time, Action<Vector3> setValue, Action onComplete = null,
        bool useRealTime = false, Easer.Equations ease = Easer.Equations.Linear)
    {
        return LerpFunction(time, useRealTime, t => setValue(from + (to - from) * (float)Easer.Ease(ease, t)), onComplete);
    }

    /// <summary>
    /// Hands 0 to 1, eased, to lerpFunction as real time passes, ending on exactly 1.
    /// </summary>
    protected IEnumerator LerpFunctionRealTime(float time, Action<float> lerpFunction, Easer.Equations ease = Easer.Equations.Linear)
    {
        return LerpFunction(time, true, t => lerpFunction((float)Easer.Ease(ease, t)), null);
    }

    IEnumerator LerpFunction(float time, bool useRealTime, Action<float> lerpFunction, Action onComplete)
    {
        float start = useRealTime ? Time.realtimeSinceStartup : Time.time;
        float elapsed = 0f;
        while (elapsed < time)
        {
            lerpFunction(elapsed / time);
            yield return null;
            elapsed = (useRealTime ? Time.realtimeSinceStartup : Time.time) - start;
        }
        lerpFunction(1f);
        if (onComplete != null) onComplete();
    }
}
