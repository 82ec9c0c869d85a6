/*
 * Positions a note sprite, its flat sign and any ledger lines on a sprite-based stave for a note
 * name and octave. Notes below C4 use the bass clef and the rest the treble clef. The note's
 * distance from C4 in semitones is turned into stave steps by removing the semitones that share a
 * step. Each call destroys the previous call's ledger lines before placing new ones.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Show a treble clef and full stave with the desired note value.
/// </summary>
public class Stave : BehaviourBase
{
    public Sprite trebleClef;
    public Sprite bassClef;
    public SpriteRenderer clefRenderer;
    public Transform note;
    public GameObject flat;
    public float semiToneSpacing;
    public Transform extraLinePrefab;
    /// <summary>
    /// Ledger lines created by the last ShowNote call, owned here and destroyed at the start of the
    /// next call.
    /// </summary>
    List<Transform> extraLines = new List<Transform>();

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

    public void ShowNote(NoteValue noteValue, int octave)
    {
        foreach (Transform curLine in extraLines)
        {
            Destroy(curLine.gameObject);
        }
        extraLines.Clear();
        // NoteUtil gives 0 to 11 semitones above C in the octave (the enum numbers are not semitones).
        int semisFromC4 = NoteUtil.GetSemitonesFromC(noteValue);
        if (semisFromC4 < 0)
        {
            semisFromC4 += 12;
        }
        // Octave 4 is the reference, so G in octave 4 gives 7, and A in octave 3 gives 9 - 12 =
        // -3.
        int totalSemitonesFromC4 = semisFromC4 + (octave - 4) * 12;
        int semitonesBelowTopOfStave;
        if (totalSemitonesFromC4 < 0)
        {
            clefRenderer.sprite = bassClef;
            int netSemitonesBelowD3 = totalSemitonesFromC4;
            // Five steps are removed for each full octave below C4, plus a per-note amount, which
            // turns semitones into stave steps. A3: -3 + (0 + 1) = -2, then + 6 = 4. D3: -10 + 4 +
            // 6 = 0, so D3 sits at the centre.
            int stavesBelowD3 = ((-totalSemitonesFromC4 / 12) * 5);
            switch (noteValue)
            {
                case NoteValue.B:
                case NoteValue.C:
                    stavesBelowD3 += 0;
                    break;
                case NoteValue.A:
                case NoteValue.BFlat:
                    stavesBelowD3 += 1;
                    break;
                case NoteValue.G:
                case NoteValue.AFlat:
                    stavesBelowD3 += 2;
                    break;
                case NoteValue.F:
                case NoteValue.GFlat:
                case NoteValue.E:
                    stavesBelowD3 += 3;
                    break;
                case NoteValue.D:
                case NoteValue.EFlat:
                    stavesBelowD3 += 4;
                    break;
                case NoteValue.DFlat:
                    stavesBelowD3 += 5;
                    break;
            }
            netSemitonesBelowD3 += stavesBelowD3;
            semitonesBelowTopOfStave = netSemitonesBelowD3 + 6;
        }
        else
        {
            clefRenderer.sprite = trebleClef;
            int netSemitonesAboveG4 = totalSemitonesFromC4;
            // The same conversion upwards: G4 gives 7 - (0 + 3) = 4, then - 6 = -2; B4 gives 11 -
            // 5 - 6 = 0, and C4 gives -6.
            int stavesAboveG4 = ((totalSemitonesFromC4 / 12) * 5);
            switch (noteValue)
            {
                case NoteValue.C:
                case NoteValue.DFlat:
                    stavesAboveG4 += 0;
                    break;
                case NoteValue.D:
                case NoteValue.EFlat:
                    stavesAboveG4 += 1;
                    break;
                case NoteValue.F:
                case NoteValue.GFlat:
                case NoteValue.E:
                    stavesAboveG4 += 2;
                    break;
                case NoteValue.G:
                case NoteValue.AFlat:
                    stavesAboveG4 += 3;
                    break;
                case NoteValue.A:
                case NoteValue.BFlat:
                    stavesAboveG4 += 4;
                    break;
                case NoteValue.B:
                    stavesAboveG4 += 5;
                    break;
            }
            netSemitonesAboveG4 -= stavesAboveG4;
            semitonesBelowTopOfStave = netSemitonesAboveG4 - 6;
        }
        // Ledger lines go every second step from 6 outwards on the note's side of the centre: C4
        // at -6 gets one line at -6, and a note at 2 gets none.
        for (int i = 6; i <= Mathf.Abs(semitonesBelowTopOfStave); i += 2)
        {
            Transform newLine = (Transform)Instantiate(extraLinePrefab, note.position, Quaternion.identity);
            newLine.parent = note.parent;
            newLine.localScale = Vector3.one;
            newLine.SetYPos(i * semiToneSpacing * Mathf.Sign(semitonesBelowTopOfStave), Space.Self);
            extraLines.Add(newLine);
        }
        note.SetYPos(semitonesBelowTopOfStave * semiToneSpacing, Space.Self);
        // Only flat names get an accidental, drawn at the note's height; every other name hides
        // it.
        if (noteValue == NoteValue.AFlat
            || noteValue == NoteValue.BFlat
            || noteValue == NoteValue.DFlat
            || noteValue == NoteValue.EFlat
            || noteValue == NoteValue.GFlat)
        {
            flat.transform.SetYPos(semitonesBelowTopOfStave * semiToneSpacing, Space.Self);
            flat.SetActive(true);
        }
        else
        {
            flat.SetActive(false);
        }
    }
}
