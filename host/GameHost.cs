// The start: does what the engine would do for this game (builds the menu scene, registers the game scenes'
// builders, runs frames) and takes typed commands as the player's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class GameHost
{
    public const string Help = @"commands:
  press NAME          click the button or toggle named NAME, or labelled NAME (NAME#2 for the second one)
  type NAME TEXT      type TEXT into the input field NAME and end editing
  slide NAME VALUE    drag the slider NAME to VALUE
  touch [X Y] | release   touch the screen (default centre) / lift the finger
  key KEY             press and release a key (e.g. Escape, Space)
  mic tone HZ [AMP] | mic wav FILE | mic off   what the microphone hears
  wait SECONDS        let time pass
  background | foreground   the app leaves / comes back to the screen
  show                what is on screen
  scene NAME          load a scene directly (e.g. recordtest, the recorder's test screen)
  urls                addresses opened with Application.OpenURL
  close               close the web view (the video player), as the user's close does
  quit                quit the game (PlayerPrefs are written)";

    /// <summary>Builds the menu scene and runs the first frames, as the player starts.</summary>
    public static void Start()
    {
        // Each scene name maps to its builder, and "scene NAME" can load any name registered here,
        // including the recorder's test screen with its own builder.
        Engine.RegisterScene(MenuScene.Name, MenuScene.Build);
        Engine.RegisterScene(BobbleScene.Name, BobbleScene.Build);
        Engine.RegisterScene(RhythmScene.Name, RhythmScene.Build);
        Engine.RegisterScene(RecorderScene.Name, RecorderScene.Build);
        Engine.RegisterScene(RecorderScene.TestName, RecorderScene.BuildRecordTest);
        // The tune server starts before any scene loads.
        TuneServer.Start(WWW.TuneDataUrl);
        status[BobbleScene.Name] = BobbleScene.Status;
        status[RhythmScene.Name] = RhythmScene.Status;
        // Both recorder scenes share one status function.
        status[RecorderScene.Name] = status[RecorderScene.TestName] = RecorderScene.Status;
        // The menu is loaded and one second of frames runs, so the first command meets a menu that
        // has already run.
        Engine.LoadScene(MenuScene.Name);
        Engine.Run(1f);
    }

    public static string Execute(string line)
    {
        // Splitting into at most three parts keeps everything after the second word, spaces
        // included, in rest: "type Name Hello there" gives rest "Hello there".
        var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        string arg = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : null;
        try
        {
            switch (parts[0].ToLowerInvariant())
            {
                // press re-reads its argument from the whole line because labels can hold spaces,
                // and Substring(6) skips "press " in any case. A bare "press" makes Substring
                // throw ArgumentOutOfRangeException, an ArgumentException, which the catch below
                // reports.
                case "press": arg = line.Trim().Substring(6).Trim(); return Act(Press(arg), "pressed " + arg);
                case "type": return Act(Type(arg, rest ?? ""), "typed into " + arg);
                // A missing value passes null to float.Parse, and the ArgumentNullException it
                // throws is caught too.
                case "slide": return Act(Slide(arg, float.Parse(rest, CultureInfo.InvariantCulture)), "slid " + arg);
                case "touch":
                    // arg and rest are joined and split again. Exactly two numbers give the touch
                    // point; none, one or three touch the screen centre.
                    var xy = (arg + " " + rest).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Input.BeginTouch(xy.Length == 2 ? new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)) : new Vector2(Screen.width / 2, Screen.height / 2));
                    Engine.Step(1); return "touching";
                case "release": Input.EndTouch(); Engine.Step(1); return "released";
                case "key":
                    // Key names are parsed ignoring case, so "escape" works. The key is held for
                    // one frame and released for another.
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                    Input.PressKey(key); Engine.Step(1); Input.ReleaseKey(key); Engine.Step(1); return "key " + key;
                case "mic":
                    // The amplitude defaults to 0.5. Any word other than tone or wav, not only
                    // off, silences the microphone, and "mic tone" with no frequency throws
                    // NullReferenceException, which is caught below.
                    if (arg == "tone") { var p = rest.Split(' '); Microphone.SetTone(float.Parse(p[0], CultureInfo.InvariantCulture), p.Length > 1 ? float.Parse(p[1], CultureInfo.InvariantCulture) : 0.5f); }
                    else if (arg == "wav") Microphone.SetWav(rest);
                    else Microphone.SetSilence();
                    return "mic " + arg;
                // Going to the background steps no frame, while coming back steps one.
                case "background": Engine.ApplicationPause(true); return "the game is in the background";
                case "foreground": Engine.ApplicationPause(false); Engine.Step(1); return "the game is back";
                case "wait": Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture)); return "waited " + arg + "s";
                case "show": return Show();
                case "scene": Engine.LoadScene(arg); Engine.Run(1f); return "loaded " + arg;
                case "urls": return string.Join("\n", Application.openedUrls);
                case "close":
                    var view = UnityEngine.Object.FindObjectOfType<UniWebView>();
                    if (view == null) return "no web view open";
                    // After the close, 0.6 seconds of frames run, as after a successful press.
                    view.CloseByUser(); Engine.Run(0.6f); return "closed the web view";
                case "help": return Help;
                default: return "unknown command: " + parts[0] + " (try help)";
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException || e is System.IO.IOException)
        {
            // Only format, argument, null-reference and IO errors become this reply; any other
            // exception leaves Execute.
            return "can't do that: " + e.Message;
        }
    }

    static string Act(bool done, string what)
    {
        // When nothing matched, no time passes.
        if (!done) return "nothing usable named that on screen";
        Engine.Run(0.6f);
        return what;
    }

    // ---- input through the real UI components ----
    static T Find<T>(string name) where T : Component
    {
        // A "#n" suffix picks the nth match, counting from 1, so "Quit#2" is the second Quit. hash
        // > 0 leaves a name that starts with '#' whole, and a non-number after '#' throws
        // FormatException, which Execute reports.
        int index = 1, hash = name.LastIndexOf('#');
        if (hash > 0) { index = int.Parse(name.Substring(hash + 1)); name = name.Substring(0, hash); }
        // An object matches by its name, by that name plus "(Clone)", or by its label text
        // ignoring case. Only active objects that carry the wanted component count, in
        // Engine.AllGameObjects order.
        return Engine.AllGameObjects().Where(g => g.activeInHierarchy && (g.name == name || g.name == name + "(Clone)" || string.Equals(LabelOf(g), name, StringComparison.OrdinalIgnoreCase)))
            .Select(g => g.GetComponent<T>()).Where(c => c != null).Skip(index - 1).FirstOrDefault();
    }

    static string LabelOf(GameObject g)
    {
        // GetComponentInChildren looks at the object itself before its children, so a Text on the
        // object or anywhere below gives the label.
        var label = g.GetComponentInChildren<Text>();
        return label != null ? label.text : null;
    }

    public static bool Press(string name)
    {
        var button = Find<Button>(name);
        // Buttons are tried before toggles, so a button and a toggle sharing a name resolve to the
        // button.
        if (button != null) return button.Click();
        var toggle = Find<Toggle>(name);
        return toggle != null && toggle.Click();
    }

    public static bool Type(string name, string text)
    {
        var field = Find<InputField>(name);
        return field != null && field.Type(text);
    }

    public static bool Slide(string name, float value)
    {
        var slider = Find<Slider>(name);
        return slider != null && slider.Drag(value);
    }

    // ---- what is on screen ----
    /// <summary>Extra lines a game scene shows (its score, what is in play), by scene name.</summary>
    static readonly Dictionary<string, Func<string>> status = new Dictionary<string, Func<string>>();

    public static string Show()
    {
        // The header names the loaded scene, followed by that scene's status lines if one is
        // registered.
        var sb = new StringBuilder("== " + Engine.loadedScene + " ==\n");
        Func<string> sceneStatus;
        if (Engine.loadedScene != null && status.TryGetValue(Engine.loadedScene, out sceneStatus)) sb.Append(sceneStatus()).Append('\n');
        // Each web view is reported by the first src='...' value in its html, or by nothing if
        // there is none.
        foreach (var view in UnityEngine.Object.FindObjectsOfType<UniWebView>())
            sb.Append("[web view] ").Append(System.Text.RegularExpressions.Regex.Match(view.html ?? "", "src='([^']*)'").Groups[1].Value).Append('\n');
        // Only active root objects start a walk; Describe goes through their descendants.
        foreach (var root in Engine.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy).ToList())
            Describe(root.transform, 0, sb);
        return sb.ToString().TrimEnd();
    }

    static void Describe(Transform t, int depth, StringBuilder sb)
    {
        var rect = t as RectTransform;
        // An inactive object is skipped along with all its children. So is a RectTransform
        // anchored at the left or right edge, with anchorMin.x at least 0.99 or anchorMax.x at
        // most 0.01.
        if (!t.gameObject.activeInHierarchy || rect != null && (rect.anchorMin.x >= 0.99f || rect.anchorMax.x <= 0.01f)) return;
        var go = t.gameObject;
        string line = null;
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        var field = go.GetComponent<InputField>();
        var slider = go.GetComponent<Slider>();
        var text = go.GetComponent<Text>();
        var image = go.GetComponent<Image>();
        var screen = go.GetComponent<MenuScreen>();
        var meter = go.GetComponent<VUMeter>();
        // The first matching case wins, in this order: a MenuScreen heading beats a Button on the
        // same object, and a button beats its own Text.
        if (screen != null) line = "# " + go.name;
        else if (button != null) line = "[" + go.name + "]" + (button.interactable ? "" : " (disabled)") + State(go);
        else if (toggle != null) line = (toggle.isOn ? "(x) " : "( ) ") + go.name;
        else if (field != null) { line = go.name + ": \"" + field.text + "\"" + (field.isFocused ? " (typing)" : ""); }
        else if (slider != null) line = go.name + ": " + slider.value.ToString("0.##", CultureInfo.InvariantCulture);
        else if (meter != null) line = go.name + ": " + Reading(meter).ToString("0.##", CultureInfo.InvariantCulture);
        else if (text != null && text.enabled && Seen(text.color) && !string.IsNullOrEmpty(text.text) && t.parent?.GetComponent<InputField>() == null)
            line = go.name + ": " + text.text.Replace("\n", " / ");
        else if (image != null && image.enabled && Seen(image.color) && IsMarker(go.name)) line = "<" + go.name + ">";
        else if (image != null && image.enabled && Seen(image.color) && (go.name.StartsWith("Note") || go.name == "Accidental") && image.sprite != null)
            line = "<" + image.sprite.name + ">";
        if (line != null) sb.Append(' ', depth * 2).Append(line).Append('\n');
        // Children are indented one step only under a printed line; unprinted objects pass their
        // depth on unchanged.
        foreach (Transform child in t) Describe(child, line != null ? depth + 1 : depth, sb);
    }

    /// <summary>Whether a colour's alpha shows at all on an 8-bit screen (the game fades texts and letters out to nothing).</summary>
    static bool Seen(Color colour) { return colour.a * 255 >= 0.5f; }

    /// <summary>What a button's colours stand for: a mission's state, a unit's earned stars.</summary>
    static string State(GameObject go)
    {
        // A mission's state comes from comparing its background colour to the completed and locked
        // colours; any other colour reads as current.
        var mission = go.GetComponent<MissionButton>();
        if (mission != null)
            return mission.bg.color == mission.completedMissionColour ? " (complete)" : mission.bg.color == mission.lockedMissionColour ? " (locked)" : " (current)";
        var unit = go.GetComponent<UnitButton>();
        if (unit == null || unit.starList.childCount == 0) return "";
        // Earned stars are those whose Image colour equals earnedStar, so three matches among five
        // children read "(stars 3/5)".
        return " (stars " + unit.starList.Cast<Transform>().Count(s => s.GetComponent<Image>().color == unit.earnedStar) + "/" + unit.starList.childCount + ")";
    }

    /// <summary>The value a meter's needle points at, in the meter's own units (the tuner's: cents).</summary>
    static float Reading(VUMeter meter)
    {
        // Euler z, between 0 and 360, is turned into -180 to 180 and negated. It is then placed
        // within angleRange as a fraction t, which is mapped onto minValue..maxValue. With a range
        // of -45..45, values of -50..50 and z 10, the angle is -10, t = 35/90 ≈ 0.39 and the
        // reading ≈ -11.1.
        float angle = meter.indicator.rectTransform.localEulerAngles.z;
        float t = (-(angle > 180 ? angle - 360 : angle) - meter.angleRange.min) / (meter.angleRange.max - meter.angleRange.min);
        return meter.minValue + t * (meter.maxValue - meter.minValue);
    }

    static bool IsMarker(string name)
    {
        // Images with exactly one of these names are printed as <name> markers.
        return new[] { "Tick", "Arrow", "Watched", "RightMark", "WrongMark" }.Contains(name);
    }
}
