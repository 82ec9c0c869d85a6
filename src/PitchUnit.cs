using UnityEngine;

public class PitchUnit : Unit {

	//Normal levels
	public PitchLevel[] pitchLevels;
	/// <summary>
	/// Ascending scores needed per star; for example thresholds 100 and 200 give a score of 150 one
	/// star.
	/// </summary>
	public int[] starScoreThresholds;
	
	//Get the stars earned for a pitch level
	public override int GetStarsEarned( int forScore ) {
		
		for (int i = 0; i < starScoreThresholds.Length; i++) {
			if (forScore < starScoreThresholds[i]) {
				return i;
			}
		}
		//If the score was high enough for all the thresholds, return total stars
		return starScoreThresholds.Length;
	}
}
