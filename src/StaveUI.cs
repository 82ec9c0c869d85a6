/*
 * Places a UI note, its flat or sharp sign and ledger lines on an image-based stave, and enables
 * the image for the chosen treble, bass or alto clef. Without an explicit clef it uses the clef of
 * the player's instrument from instrumentConfig, or picks one by pitch when no player is loaded.
 * GetStepsFromCentre shifts NoteUtil's whole-tone count from middle C according to the clef. That
 * result, times semiToneSpacing, becomes each element's local height.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Show a treble clef and full stave with the desired note value.
/// </summary>
public class StaveUI : BehaviourBase
{ 
    public Image treble;
    public Image bass;
    public Image alto;
    public RectTransform note;
    public Image flat;
    public Image sharp;
    public float semiToneSpacing;
    public Image extraLineTemplate;
    public InstrumentConfig instrumentConfig;
    /// <summary>
    /// Cloned ledger lines from the last call; the template is not listed, so clearing destroys
    /// only clones.
    /// </summary>
    List<Image> extraLines = new List<Image>();

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Show note with clef as specified in player's instrument config.
    /// </summary>
    /// <param name="noteValue"></param>
    public void ShowNote(OctavedNote noteValue)
    {
        Clef clef;
        if (PlayerControl.playerLoaded)
        {
            clef = instrumentConfig.GetInfo(PlayerControl.playerInstrument).clef;
        }
        else
        {
            // Only counts above zero use treble; a count of 0 or below falls back to bass.
            clef = NoteUtil.GetWholeTonesFromMiddleC(noteValue) > 0 ? Clef.Treble : Clef.Bass;
        }
        ShowNote(noteValue, clef);
    }

    /// <summary>
    /// Show stave with specified note value and clef.
    /// 
    /// The clef specifies the number of semitones between staves according to how far the notes are from middle C.
    /// We then count the number of steps away from the centre of the stave and update sprite positions.
    /// </summary>
    /// <param name="noteValue"></param>
    /// <param name="clef"></param>
    public void ShowNote(OctavedNote noteValue, Clef clef)
    {
        DebugExtras.Log("Showing note on stave: " + noteValue + ", on clef " + clef);
        int stepsFromCentre = GetStepsFromCentre(noteValue, clef);
        foreach (Image curLine in extraLines)
        {
            Destroy(curLine.gameObject);
        }
        // The template doubles as the first ledger line, so it is hidden here and re-enabled only
        // when a line at step 6 is needed.
        extraLineTemplate.enabled = false;
        extraLines.Clear();
        for (int i = 6; i <= Mathf.Abs(stepsFromCentre); i += 2)
        {
            Image newLine;
            if (i == 6)
            {
                newLine = extraLineTemplate;
                extraLineTemplate.enabled = true;
            }
            else
            {
                newLine = (Image)Instantiate(extraLineTemplate);
                extraLines.Add(newLine);
            }
            newLine.transform.SetParent(extraLineTemplate.transform.parent, false);
            // Moving each line to the front of its siblings draws it before, and so beneath, every
            // later sibling.
            newLine.transform.SetAsFirstSibling();
            newLine.transform.localScale = Vector3.one;
            // Lines sit every second step from 6 outwards on the note's side: -8 steps gives lines
            // at -6 and -8.
            newLine.transform.SetYPos(i * semiToneSpacing * Mathf.Sign(stepsFromCentre), Space.Self);
        }

        DebugExtras.Log("Steps from centre of stave: " + stepsFromCentre);
        note.SetYPos(stepsFromCentre * semiToneSpacing, Space.Self);
        switch (noteValue.value)
        {
            case NoteValue.DFlat:
            case NoteValue.EFlat:
            case NoteValue.GFlat:
            case NoteValue.AFlat:
            case NoteValue.BFlat:
                flat.transform.SetYPos(stepsFromCentre * semiToneSpacing, Space.Self);
                flat.enabled = true;
                sharp.enabled = false;
                break;
            case NoteValue.CSharp:
            case NoteValue.DSharp:
            case NoteValue.FSharp:
            case NoteValue.GSharp:
            case NoteValue.ASharp:
                sharp.transform.SetYPos(stepsFromCentre * semiToneSpacing, Space.Self);
                sharp.enabled = true;
                flat.enabled = false;
                break;
            default:
                sharp.enabled = false;
                flat.enabled = false;
                break;
        }
        // A known clef shows exactly one clef image.
        alto.enabled = clef == Clef.Alto;
        bass.enabled = clef == Clef.Bass;
        treble.enabled = clef == Clef.Treble;
    }

    private int GetStepsFromCentre(OctavedNote note, Clef clef)
    {
        int wholeTonesFromMiddleC = NoteUtil.GetWholeTonesFromMiddleC(note);
        // The offset moves the reference point by 6 steps: a count of 0 becomes 6 on bass (one
        // ledger line above), 0 on alto and -6 on treble (one ledger line below).
        switch (clef)
        {
            case Clef.Bass:
                return wholeTonesFromMiddleC + 6;
            case Clef.Alto:
                return wholeTonesFromMiddleC;
            case Clef.Treble:
                return wholeTonesFromMiddleC - 6;
        }
        // An unknown clef logs an error and places the note at the centre, leaving all three clef
        // images hidden.
        DebugExtras.LogError("Unrecognised clef " + clef);
        return 0;
    }
}
