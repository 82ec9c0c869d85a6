/*
 * Links the current level's notes to bobble colours and tracks which colour is held, whether from
 * microphone note detection or from debug keys. A colour goes down through ColourDown, which tells
 * the avatar and launcher. It comes up through ColourUp, or when a ball launches, at which point
 * ComboControl learns which note was fired. Static members let other classes read colour info and
 * the held colour. SetLevelNotes must run before note events or launches arrive, since those read
 * noteColours unchecked.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColourControl : StaticBehaviour<ColourControl> {
    [System.Serializable] public struct NoteColour {
        public OctavedNote note;
        public string debugKey;
        public Bobble.Colour colour;
        public NoteColour(OctavedNote note, string debugKey, Bobble.Colour colour) {
            this.note = note;
            this.debugKey = debugKey;
            this.colour = colour;
        }
    }

    [System.Serializable] public struct ColourInfo {
        public Bobble.Colour colour;
        public Color colourValue;
        public Texture2D popTexture;
    }

    /// <summary>
    /// The colour being played, or NONE; ColourDown sets a real colour only while NONE is current,
    /// so one colour is held at a time.
    /// </summary>
    public static Bobble.Colour curColour {get; private set;}

    public ColourInfo[] _colourInfo;
    public string[] debugKeys;

    public NoteConfig noteConfig;
    public NoteColourDisplay[] availableColourDisplays;
    public BobbleLauncher launcher;
    public ComboControl comboControl;

    public bool useMic;
    public NoteDetector noteDetector;
    public BobbleAvatar avatar;

    /// <summary>
    /// Replaced by each SetLevelNotes call; null until then, which Update checks for.
    /// </summary>
    static Dictionary<OctavedNote, NoteColour> noteColours;
    public static NoteColour GetNoteColour(OctavedNote note) {
        return noteColours[note];
    }

    public static ICollection<OctavedNote> notes {
        get {return noteColours.Keys;}
    }

    public static IList<NoteColour> colours {
        get {
            // Returns a fresh array on each call, so callers cannot change the dictionary through
            // it.
            var values = new NoteColour[noteColours.Count];
            noteColours.Values.CopyTo(values, 0);
            return values;
        }
    }

    /// <summary>
    /// Static and filled only while null, so the first instance to wake builds it from its
    /// inspector array; a repeated colour in that array makes Dictionary.Add throw.
    /// </summary>
    static Dictionary<Bobble.Colour, ColourInfo> colourInfo;
    public static ColourInfo GetColourInfo(Bobble.Colour colour) {
        return colourInfo[colour];
    }
    protected override void Awake () {
        base.Awake();
        curColour = Bobble.Colour.NONE;

        if (colourInfo == null) {
            colourInfo = new Dictionary<Bobble.Colour, ColourInfo>();
            foreach (var c in _colourInfo) {
                colourInfo.Add(c.colour, c);
            }
        }

        // Mic events are subscribed only when useMic is set; the debug keys in Update work either
        // way.
        if (useMic) {
            noteDetector.enabled = true;
            noteDetector.NoteDetected += OnNoteDetected;
            noteDetector.NoteUndetected += OnNoteUnDetected;
        }
    }

    protected override void Start () {
        base.Start();
    }	

    protected override void Update () {
        base.Update();
        if (noteColours != null) {
            // With nothing held, every note whose debug key is down calls ColourDown, but only the
            // first in dictionary order takes effect. While a colour is held, only releasing that
            // colour's key lifts it.
            if (curColour == Bobble.Colour.NONE) {
                foreach (var noteColour in noteColours.Values) {
                    if (Input.GetKey(noteColour.debugKey)) {
                        ColourDown(noteColour.colour);
                    }
                }
            } else {
                foreach (var noteColour in noteColours.Values) {
                    if (noteColour.colour == curColour) {
                        if (Input.GetKeyUp(noteColour.debugKey)) {
                            ColourUp(curColour);
                        }
                    }
                }
            }
        }
    }

    public void SetLevelNotes(OctavedNote[] notes) {
        // Note i gets debug key i and colour i from the inspector arrays, so notes must not
        // outnumber either array; TryAdd skips a repeated note.
        noteColours = new Dictionary<OctavedNote, NoteColour>();
        for (var i = 0; i < notes.Length; i ++) {
            var note = notes[i];
            noteColours.TryAdd(note, new NoteColour(note, debugKeys[i], _colourInfo[i].colour));
        }
        // Displays beyond the note count are hidden: 3 notes with 5 displays shows the first 3.
        for (var i = 0; i < availableColourDisplays.Length; i ++) {
            if (i < notes.Length) {
                availableColourDisplays[i].gameObject.SetActive(true);
                availableColourDisplays[i].ShowColour(noteColours[notes[i]]);
            } else {
                availableColourDisplays[i].gameObject.SetActive(false);
            }
        }
        // Resets the combo launch counters to this level's notes.
        comboControl.SetNotes(noteColours.Values);
    }

    public NoteColourDisplay GetColourDisplay(Bobble.Colour forColour) {
        foreach (var display in availableColourDisplays) {
            if (display.colour == forColour) {
                return display;
            }
        }
        DebugExtras.LogError("No display for colour " + forColour);
        return null;
    }

    // Called only once the bobble has launched, so we can use this to feed the combo alg
    public void ColourLaunched(Bobble.Colour colour) {
        // Every note mapped to this colour counts as fired, then the held colour is released if it
        // is this one.
        foreach (var noteColour in noteColours.Values) {
            if (noteColour.colour == colour) {
                comboControl.NoteFired(noteColour);
            }
        }
        ColourUp(colour);
    }

    // Happens when a note is chosen to launch a bobble
    void ColourDown(Bobble.Colour colour) {
        if (curColour == Bobble.Colour.NONE) {
            curColour = colour;
            avatar.SetPlay(true);
            launcher.ColourDown(colour);
        }
    }

    // happens when note wears off but before the bobble is launched
    void ColourUp(Bobble.Colour colour) {
        // A release for any colour other than the held one is ignored, so a late key-up or lost
        // note cannot cancel a different note.
        if (colour == curColour) {
            launcher.ColourUp(colour);
            avatar.SetPlay(false);
            curColour = Bobble.Colour.NONE;
        }
    }

    void OnNoteDetected(OctavedNote note, float centsError) {
        // When the level ignores octaves, the detected note is rebuilt from its value alone before
        // the lookup.
        if (!BobbleMaster.curLevel.careAboutOctaves) {
            note = new OctavedNote(note.value);
        }
        NoteColour match;
        if (noteColours.TryGetValue(note, out match)) {
            ColourDown(match.colour);
        } else {
            DebugExtras.Log("No colours match " + note);
        }
    }

    void OnNoteUnDetected(OctavedNote note) {
        if (!BobbleMaster.curLevel.careAboutOctaves) {
            note = new OctavedNote(note.value);
        }
        NoteColour match;
        if (noteColours.TryGetValue(note, out match)) {
            ColourUp(match.colour);
        }
    }
}
