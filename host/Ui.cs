// The host's helpers for building scenes in code, as a scene file would lay them out.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each helper makes one named GameObject, optionally parented and inactive, and adds a component
/// to it. The sprite helpers load the sprite that has the object's own name.
/// </summary>
static class Ui
{
    public static GameObject Obj(string name, Transform parent, bool active = true, bool rect = true)
    {
        // A RectTransform is used for UI objects and a plain Transform for world objects.
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // With worldPositionStays false, the child keeps its local values under the new parent.
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    public static Text Label(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    public static Image Img(string name, Transform parent, bool active = true)
    {
        var i = Add<Image>(name, parent, active);
        // The sprite is looked up by the object's name, so Img("Star1", …) loads "Star1".
        i.sprite = Assets.Sprite(name);
        return i;
    }

    public static Button Btn(string name, Transform parent, string label = null, bool active = true)
    {
        var b = Add<Button>(name, parent, active);
        // The added Image is what the button tints. A "Label" child is made only when label text
        // is given.
        b.targetGraphic = b.gameObject.AddComponent<Image>();
        if (label != null) Label("Label", b.transform, label);
        return b;
    }

    /// <summary>A world (non-UI) object at a local position.</summary>
    public static GameObject At(string name, Transform parent, Vector3 position, bool active = true)
    {
        // rect is false here, so the object gets a plain Transform and its position is local to
        // the parent.
        var go = Obj(name, parent, active, false);
        go.transform.localPosition = position;
        return go;
    }

    public static SpriteRenderer Spr(string name, Transform parent, Vector3 position)
    {
        var r = At(name, parent, position).AddComponent<SpriteRenderer>();
        r.sprite = Assets.Sprite(name);
        return r;
    }

    /// <summary>A score with its stars and star targets (CurProgress).</summary>
    public static CurProgress Progress(string name, Transform parent, bool active = true)
    {
        var p = Add<CurProgress>(name, parent, active);
        p.scoreText = Label("Score", p.transform);
        // The cast holds because Obj creates a RectTransform by default.
        p.starRoot = (RectTransform)Obj("Stars", p.transform).transform;
        for (int i = 1; i <= 3; i++) Img("Star" + i, p.starRoot);
        // Status counts a star as earned only when its Image colour equals this earnedColour.
        p.earnedColour = Color.white;
        p.unEarnedColour = new Color(0.3f, 0.3f, 0.3f);
        p.starTargetsRoot = Obj("StarTargets", p.transform);
        p.starTargetScores = Enumerable.Range(1, 3).Select(i => Label("Target" + i, p.starTargetsRoot.transform)).ToArray();
        return p;
    }

    public static T Prefab<T>(T obj) where T : UnityEngine.Object { return Engine.Prefab(obj); }
}
