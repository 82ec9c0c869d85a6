/*
 * Asset holding an ordered list of lessons, each with its own units, plus extra units that sit
 * outside any lesson.
 */
using UnityEngine;
using System.Collections.Generic;

public class Curriculum : ScriptableObject {

	[System.Serializable]
	public struct Lesson {
		public string name;
		public List<Unit> units;
	}

	public List<Lesson> missions = new List<Lesson>();
	public List<Unit> extraUnits = new List<Unit>();
}
