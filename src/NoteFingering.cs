/*
 * One fingering for a note, either as font text or as a string and position pair; each constructor
 * leaves the other form empty or zero.
 */
using UnityEngine;

[System.Serializable]
public struct NoteFingering
{
	public OctavedNote note;
	public string fontString;

	public int stringIndex;
	public int positionIndex;

	public NoteFingering(OctavedNote note, string fontString)
	{
		this.note = note;
		this.fontString = fontString;
		this.stringIndex = this.positionIndex = 0;
	}
	public NoteFingering(OctavedNote note, int stringIndex, int positionIndex)
	{
		this.note = note;
		this.stringIndex = stringIndex;
		this.positionIndex = positionIndex;
		this.fontString = string.Empty;
	}
}
