/*
 * Asset listing the notes used by the endless pitch game.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessPitchInfo : ScriptableObject {

	public List<OctavedNote> notes = new List<OctavedNote>();
}
