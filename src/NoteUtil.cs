/*
 * Static helpers for musical note names. They convert NoteValue to semitone and letter-step counts
 * from C and map semitones back to a note. They also parse text such as "C", "F#", "Bb4" or rhythm
 * codes into NoteValue, NoteInfo and OctavedNote. Bad input is logged as a warning and gives NONE
 * or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NoteUtil
{
    private static Dictionary<string, int> noteNameLookup;

    public static bool EquivNoteValues(NoteValue a, NoteValue b)
    {
        // Compares the enum's underlying integers, so values that are equal or one apart count as
        // equivalent.
        return a == b || Mathf.Abs((int)a - (int)b) < 2;
    }

    //middle C = 0, C# = 1, etc
    public static int GetSemitonesFromC(NoteValue noteValue)
    {
        // Sharp and flat spellings of one pitch share a count; any other value, such as NONE, is
        // logged and gives -1.
        if (noteValue == NoteValue.C)
            return 0;
        else if (noteValue == NoteValue.CSharp || noteValue == NoteValue.DFlat)
            return 1;
        else if (noteValue == NoteValue.D)
            return 2;
        else if (noteValue == NoteValue.DSharp || noteValue == NoteValue.EFlat)
            return 3;
        else if (noteValue == NoteValue.E)
            return 4;
        else if (noteValue == NoteValue.F)
            return 5;
        else if (noteValue == NoteValue.FSharp || noteValue == NoteValue.GFlat)
            return 6;
        else if (noteValue == NoteValue.G)
            return 7;
        else if (noteValue == NoteValue.GSharp || noteValue == NoteValue.AFlat)
            return 8;
        else if (noteValue == NoteValue.A)
            return 9;
        else if (noteValue == NoteValue.ASharp || noteValue == NoteValue.BFlat)
            return 10;
        else if (noteValue == NoteValue.B)
            return 11;

        DebugExtras.LogError("Can't get semitones from C for " + noteValue);
        return -1;
    }

    public static NoteValue GetNoteValueFromSemiTones(int semitonesAboveC)
    {
        // Wraps into 0..11 by whole octaves: -1 becomes 11 (B) and 14 becomes 2 (D).
        while (semitonesAboveC < 0)
            semitonesAboveC += 12;

        while (semitonesAboveC > 11)
            semitonesAboveC -= 12;

        switch (semitonesAboveC)
        {
            // Black keys come back with one fixed spelling each: C sharp, E flat, F sharp, A flat
            // and B flat.
            case 0:
                return NoteValue.C;
            case 1:
                return NoteValue.CSharp;
            case 2:
                return NoteValue.D;
            case 3:
                return NoteValue.EFlat;
            case 4:
                return NoteValue.E;
            case 5:
                return NoteValue.F;
            case 6:
                return NoteValue.FSharp;
            case 7:
                return NoteValue.G;
            case 8:
                return NoteValue.AFlat;
            case 9:
                return NoteValue.A;
            case 10:
                return NoteValue.BFlat;
            case 11:
                return NoteValue.B;
        }
        DebugExtras.LogError("HELP");
        return NoteValue.NONE;
    }
    
    public static int GetTonesFromC(NoteValue noteValue)
    {
        // Counts letter names rather than pitch: an accidental keeps its letter's step. So DFlat
        // gives 1 and AFlat gives 5, while GSharp gives 4.
        switch(noteValue)
        {
            case NoteValue.C:
            case NoteValue.CSharp:
                return 0;
            case NoteValue.DFlat:
            case NoteValue.D:
            case NoteValue.DSharp:
                return 1;
            case NoteValue.EFlat:
            case NoteValue.E:
                return 2;
            case NoteValue.F:
            case NoteValue.FSharp:
                return 3;
            case NoteValue.GFlat:
            case NoteValue.G:
            case NoteValue.GSharp:
                return 4;
            case NoteValue.A:
            case NoteValue.ASharp:
            case NoteValue.AFlat:
                return 5;
            case NoteValue.BFlat:
            case NoteValue.B:
                return 6;
        }
        DebugExtras.LogError("Can't get tones from C for " + noteValue);
        return -1;
    }

    public static int GetWholeTonesFromMiddleC(OctavedNote forNote)
    {
        // Octave 4 is taken as middle C's octave, with seven letter steps per octave, so E5 gives
        // 2 + 7 = 9 and C3 gives -7. A negative octave adds nothing.
        return GetTonesFromC(forNote.value) + (forNote.octave < 0 ? 0 : forNote.octave - 4) * 7;
        
    }

    //C, D#, F, F#
    public static NoteValue StringToNoteValue(string stringNote)
    {
        // After trimming, only one or two characters are accepted: a letter and an optional
        // accidental.
        stringNote = stringNote.Trim();

        if (stringNote.Length > 2 || stringNote.Length == 0)
        {
            DebugExtras.LogWarning("Invalid string to convert to note: " + stringNote);
            return NoteValue.NONE;
        }

        // The first character is upper-cased and parsed as an enum name, so "d" is accepted as D.
        string str = stringNote[0].ToString().ToUpper();

        NoteValue noteValue;
        if (!ExtensionMethods.TryParse(str, out noteValue))
        {
            DebugExtras.LogWarning("Couldn't parse first char of note value string: " + stringNote);
            return NoteValue.NONE;
        }

        if (stringNote.Length == 1)
        {
            return noteValue;
        }

        // '#' or 's' mean sharp and 'b' or 'f' mean flat, so "Fs" builds "FSharp" and "Bb" builds
        // "BFlat".
        if (stringNote[1] == '#' || stringNote[1] == 's')
        {
            str += "Sharp";
        }
        else if (stringNote[1] == 'b' || stringNote[1] == 'f')
        {
            str += "Flat";
        }
        else
        {
            DebugExtras.LogWarning("Invalid accidental in: " + stringNote);
            return NoteValue.NONE;
        }

        // Fails for letter and accidental combinations that NoteValue has no name for.
        if (!ExtensionMethods.TryParse(str, out noteValue))
        {
            DebugExtras.LogWarning("Couldn't parse accidental string in: " + stringNote);
            return NoteValue.NONE;
        }

        return noteValue;
    }

    //(r)W, H., (r)H, Q., (r)Q, E(r)
    // r = rest, lower case is rest.
    public static bool TryStringToNoteInfo(string stringNote, out NoteInfo noteInfo)
    {
        stringNote = stringNote.Trim();

        if (stringNote.Length > 2 || stringNote.Length == 0)
        {
            DebugExtras.LogWarning("Invalid string to convert to note: " + stringNote);
            noteInfo = new NoteInfo();
            return false;
        }

        // A lower-case first letter marks a rest: "q" is a quarter rest and "Q" a quarter note.
        noteInfo.isRest = char.IsLower(stringNote[0]);

        switch (stringNote.ToUpper())
        {
            case "W":
                noteInfo.noteType = NoteType.Whole;
                break;
            // Dotted lengths are written with a D suffix, either case: "HD"/"hd" or "QD"/"qd".
            case "HD":
                noteInfo.noteType = NoteType.DottedHalf;
                break;
            case "H":
                noteInfo.noteType = NoteType.Half;
                break;
            case "QD":
                noteInfo.noteType = NoteType.DottedQuarter;
                break;
            case "Q":
                noteInfo.noteType = NoteType.Quarter;
                break;
            case "E":
                noteInfo.noteType = NoteType.Eighth;
                break;
            default:
                DebugExtras.LogWarning("Unrecognised note " + stringNote);
                // The out parameter must be assigned, so it falls back to Whole while still
                // returning false.
                noteInfo.noteType = NoteType.Whole;
                return false;
        }

        return true;
    }

    //Will try to convert a string to an OctavedNote.
    //Will look for Notevalue lower case, else it will
    //look for upper case. Returns OctavedNote with note value NONE
    public static bool StringToOctavedNote(string note, out OctavedNote parsed)
    {
        note = note.Trim();
        // A trailing digit is read as the octave and the rest as the note: "Bb4" gives octave 4,
        // BFlat. Without a digit, as in "F#", the octave-less constructor is used. The
        // three-character limit allows only one-digit octaves.
        if (note.Length > 0 && note.Length <= 3)
        {
            int octave;
            if (int.TryParse(note.Substring(note.Length - 1), out octave))
            {
                NoteValue foundNote = StringToNoteValue(note.Remove(note.Length - 1));
                if (foundNote != NoteValue.NONE)
                {
                    parsed = new OctavedNote(octave, StringToNoteValue(note.Remove(note.Length - 1)));
                    return true;
                }
            }
            else
            {
                NoteValue foundNote = StringToNoteValue(note);
                if (foundNote != NoteValue.NONE)
                {
                    parsed = new OctavedNote(StringToNoteValue(note));
                    return true;
                }
            }
        }
        // On any failure, parsed is a default OctavedNote and false is returned.
        parsed = new OctavedNote();
        return false;
    }
}
