/*
 * Asset of endless rhythm stages, each a bar count with a rhythm level.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessRhythmInfo : ScriptableObject {

	[System.Serializable]
	public struct Stage {
		public int barsInStage;
		public RhythmMaster.RhythmLevel level;
	}

	public List<Stage> stages = new List<Stage>();

	/// <summary>
	/// When the asset loads, this parses each stage's phrase string into phrases; stages are
	/// structs, so each changed copy is written back into the list.
	/// </summary>
	void OnEnable() {
		for( int i = 0; i < stages.Count; i += 1 ) {
			var stage = stages[ i ];
			stage.level.phrases = RhythmMaster.RhythmLevel.ParseLevelString( stage.level.phraseString );
			stages[ i ] = stage;
		}
	}
}
