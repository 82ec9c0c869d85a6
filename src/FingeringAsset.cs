/*
 * Stores an instrument's fingerings as a serialized list and indexes them by note in a dictionary.
 * The index is rebuilt from the list whenever the asset is enabled, and all lookups go through it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]

public class FingeringAsset : ScriptableObject
{
	public Instrument instrument;
	public List<NoteFingering> fingerings;

	/// <summary>
	/// The comparer uses OctavedNote's ==, so a key or query without an octave matches the same
	/// note in any octave.
	/// </summary>
	Dictionary<OctavedNote, List<NoteFingering>> noteFingerings =
		new Dictionary<OctavedNote, List<NoteFingering>>(new OctavedNoteComparer());

	void OnEnable()
	{
		if (fingerings != null)
		{
			noteFingerings.Clear();

			foreach (var nf in fingerings)
			{
				AddNoteFingering(nf);
			}
		}
	}

	public void AddNoteFingering(NoteFingering fingering)
	{
		List<NoteFingering> list;
		if (!noteFingerings.TryGetValue(fingering.note, out list))
		{
			list = new List<NoteFingering>();
			noteFingerings.Add(fingering.note, list);
		}
		if (fingerings == null)
		{
			fingerings = new List<NoteFingering>();
		}
		list.Add(fingering);
		fingerings.AddUnique(fingering);
	}

	public IList<NoteFingering> GetFingerings(OctavedNote forNote)
	{
		List<NoteFingering> temp;
		if (noteFingerings.TryGetValue(forNote, out temp))
		{
			return temp;
		}
		else
		{
			DebugExtras.LogWarning("No fingering defined in " + name + " for " + forNote);
			// An unknown note yields an empty array rather than null, so a caller's loop just runs
			// zero times.
			return new NoteFingering[0];
		}
	}

}
