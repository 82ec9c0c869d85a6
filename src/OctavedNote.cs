/*
 * A note value with an octave; a negative octave, as set by the one-argument constructor, matches
 * any octave under ==.
 */
using UnityEngine;
using System;

[System.Serializable]
public struct OctavedNote
{
	public int octave;
	public NoteValue value;

    public OctavedNote(int octave, NoteValue noteValue)
    {
        this.octave = octave;
        this.value = noteValue;
    }
    public OctavedNote(NoteValue noteValue)
    {
        this.octave = -1;
        this.value = noteValue;
    }

	public override bool Equals(object obj)
	{
		return (obj is OctavedNote) && ((OctavedNote)obj) == this;
	}

	public override int GetHashCode()
	{
		// Every note hashes to 1, so hash-based lookups compare keys with ==, letting octave-less
		// notes match notes of any octave.
		return 1;
	}

	public static OctavedNote TransposeBySemitones(OctavedNote a, int transposeAmount)
	{
		if (a.value == NoteValue.NONE) return a;
		int semitones = NoteUtil.GetSemitonesFromC(a.value);
		semitones += transposeAmount;
		// Octave-less notes skip wrapping; the raw semitone count goes straight to the converter.
		if (a.octave < 0)
		{
			return new OctavedNote(NoteUtil.GetNoteValueFromSemiTones(semitones));
		}
		else
		{
			// Example: octave 4, 10 semitones from C, transposed by 3 gives 13, which wraps to 1
			// in octave 5.
			int octaveOffset = 0;
			while (semitones > 11)
			{
				semitones -= 12;
				octaveOffset += 1;
			}

			while (semitones < 0)
			{
				semitones += 12;
				octaveOffset -= 1;
			}

			return new OctavedNote(a.octave + octaveOffset, NoteUtil.GetNoteValueFromSemiTones(semitones));
		}
	}

	public override string ToString()
	{
		return value + octave.ToString();
	}

    public static bool operator ==(OctavedNote x, OctavedNote y)
    {
        return NoteUtil.EquivNoteValues(x.value, y.value) && (x.octave < 0 || y.octave < 0 || x.octave == y.octave);
    }
    public static bool operator !=(OctavedNote x, OctavedNote y)
    {
        return !(x == y);
    }
}
