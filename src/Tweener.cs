/*
 * Each MoveObjectTo call adds its own Tweener, so overlapping moves on one object run as separate
 * components. Move reads the start position once, in the chosen space. It then eases the elapsed
 * fraction each frame and sets the exact target, before raising the event and destroying only the
 * component.
 */
using System;
using System.Collections;
using UnityEngine;
using MathUtils;

/// <summary>
/// Added to an object by MoveObjectTo: eases it to a position over time (scaled time), then raises
/// FinishedMove and removes itself.
/// </summary>
public class Tweener : MonoBehaviour
{
    public event Action FinishedMove;

    public static Tweener MoveObjectTo(Component obj, Vector3 to, float time, Space space, Easer.Equations ease)
    {
        return MoveObjectTo(obj.gameObject, to, time, space, ease);
    }

    public static Tweener MoveObjectTo(GameObject obj, Vector3 to, float time, Space space, Easer.Equations ease)
    {
        Tweener tweener = obj.AddComponent<Tweener>();
        tweener.StartCoroutine(tweener.Move(to, time, space, ease));
        return tweener;
    }

    IEnumerator Move(Vector3 to, float time, Space space, Easer.Equations ease)
    {
        Vector3 from = space == Space.World ? transform.position : transform.localPosition;
        // With a time of zero or less nothing yields, so the move, the event and the removal all
        // finish inside StartCoroutine, before a caller can subscribe.
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            SetPos(Vector3.Lerp(from, to, (float)Easer.Ease(ease, t / time)), space);
            yield return null;
        }
        SetPos(to, space);
        if (FinishedMove != null) FinishedMove();
        Destroy(this);
    }

    void SetPos(Vector3 pos, Space space)
    {
        if (space == Space.World) transform.position = pos;
        else transform.localPosition = pos;
    }
}
