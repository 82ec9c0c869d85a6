/*
 * Sets its sprite from NoteConfig for its noteType, passing true to NoteInfo.
 */
using UnityEngine;

public class Rest : MusicalObject
{
	public string txt = "rest";

	protected override void SetNoteSprite()
	{
		noteRenderer.sprite = noteConfig.GetNoteDisplayInfo(new NoteInfo(noteType, true)).sprite;
	}
}
