/*
 * Fills a BobbleGrid with a random number of bobbles, placing them over time with coroutines.
 * _AddBobbles scans rows from the top, trying columns in shuffled order, for empty slots that can
 * root a branch. MakeBranch grows a random walk of bobbles from each root, and GetColourForSlot
 * picks each colour so that same-coloured groups stay small. remainingBobbles is shared between
 * these coroutines and counts down as bobbles are placed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelGen : BehaviourBase {

	public BobbleGrid grid;

	public bool debug;

	/// <summary>
	/// Bobbles still to place in the current AddBobbles run; MakeBranch decrements it.
	/// </summary>
	int remainingBobbles;

	[MinMaxRange(1, 50)]
	public MinMaxRangeInt numBobblesRange = (MinMaxRangeInt)10;
	[Range( 0f, 1f )]
	public float chanceOfRepeatColour = 0.5f;

	public int maxBranchSize = 8;
	/// <summary>
	/// A colour is reused next to a slot only when fewer than this many same-coloured bobbles are
	/// found there.
	/// </summary>
	public int maxGroupSize = 2;

	// Use this for initialization
	protected override void Awake() {
		base.Awake();
	}

	protected override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update();
	}

	public void AddBobbles() {
		StartCoroutine( _AddBobbles() );
	}

	IEnumerator _AddBobbles() {
		remainingBobbles = numBobblesRange.GetRandomValue();

		List<int> rootPositions = new List<int>();
		for( int i = 0; i < grid.width; i++ ) {
			rootPositions.Add( i );
		}

		int rootRow = 0;

		do {
			// Columns in this row are tried in random order, so roots don't always start at the
			// left.
			int[] shuffledRow = new int[grid.RowWidth( rootRow )];
			for( int i = 0; i < shuffledRow.Length; i++ ) {
				shuffledRow[i] = i;
			}
			shuffledRow.Shuffle();

			for( int i = 0; i < shuffledRow.Length; i++ ) {
				int[] rootCoord = new int[] { rootRow, shuffledRow[i] };

				if( !grid.SlotExists( rootCoord ) ) {
					continue;
				}

				if( grid.GetBobble( rootCoord ) ) {
					continue;
				}

				// Below row 0, a slot is used as a root only when GetNeighbours returns at least
				// one entry for it.
				if( rootRow != 0 && grid.GetNeighbours( rootCoord ).Count == 0 ) {
					continue;
				}

				// found a root
				yield return StartCoroutine( MakeBranch( Mathf.Min( remainingBobbles, maxBranchSize ), rootCoord ) );

				// Each branch gets at most maxBranchSize bobbles; e.g. 13 remaining with a cap of
				// 8 gives branches of up to 8 and then 5, and the run ends once the count reaches
				// zero.
				if( remainingBobbles <= 0 ) {
					yield break;
				}

				yield return new WaitForSeconds( debug ? 0.2f : 0.04f );
			}

			// Rows stop two short of maxRows; falling out of this loop means not every bobble
			// found space.
			rootRow++;
		} while( rootRow < grid.maxRows - 2 );

		DebugExtras.LogWarning( "Couldn't find space for remaining bobbles " + remainingBobbles );
	}

	/// <summary>
	/// The walk starts at root. After each placement, the candidates are the free neighbours of the
	/// newest bobble, and the next slot is picked from them at random.
	/// </summary>
	IEnumerator MakeBranch( int numBobbles, int[] root ) {
		Bobble lastBobble = null;

		int[] nextBobbleCoord = root;

		List<int[]> possibleNextCoords = new List<int[]>();

		while( numBobbles > 0 ) {
			DebugExtras.Assert( grid.GetBobble( nextBobbleCoord ) == null );
			Bobble.Colour nextColour = GetColourForSlot( nextBobbleCoord );

			// When no colour fits, the slot is dropped from the candidates and numBobbles stays
			// the same; Remove matches by array reference, which works because the coord was taken
			// from this list.
			if( nextColour == Bobble.Colour.NONE ) {
				DebugExtras.LogWarning( "NoColours to place in " + nextBobbleCoord[0] + "," + nextBobbleCoord[1] );
				possibleNextCoords.Remove( nextBobbleCoord );
			} else {
				lastBobble = grid.AddBobble( nextColour, nextBobbleCoord );
				numBobbles--;
				remainingBobbles--;

				yield return new WaitForSeconds( debug ? 0.2f : 0.04f );

				possibleNextCoords.Clear();

				foreach( BobbleGrid.NeighbourPosition neighbourIndex in System.Enum.GetValues( typeof( BobbleGrid.NeighbourPosition ) ) ) {
					int[] neighbourCoords = grid.GetNeighbourCoord( nextBobbleCoord, neighbourIndex );
					// Neighbours must lie in rows 1 to maxRows-3, so a branch never spreads into
					// row 0 or the last two rows.
					if( grid.SlotExists( neighbourCoords ) && neighbourCoords[0] > 0 && neighbourCoords[0] < grid.maxRows - 2 && grid.GetBobble( neighbourCoords ) == null ) {
						possibleNextCoords.Add( neighbourCoords );
					}
				}
			}

			// With no candidates left, the branch ends early, and its unplaced count stays in
			// remainingBobbles for later roots.
			if( possibleNextCoords.Count > 0 ) {
				nextBobbleCoord = possibleNextCoords.RandomElement();
			} else {
				if( lastBobble ) {
					DebugExtras.LogWarning( "Couldn't grow tree from " + lastBobble.coord[0] + " " + lastBobble.coord[1] );
				} else {
					DebugExtras.LogWarning( "Couldn't start at root " + root[0] + " " + root[1] );
				}
				break;
			}
		}
	}

	/// <summary>
	/// For each note colour, this counts the same-coloured bobbles found from the slot. None makes
	/// it a fresh colour, fewer than maxGroupSize makes it a repeat colour, and more excludes it.
	/// </summary>
	public Bobble.Colour GetColourForSlot( int[] coords ) {
		var existing = new List<Bobble>();
		var distances = new List<float>();
		var possibleColours = new List<Bobble.Colour>();
		var repeatColours = new List<Bobble.Colour>();

		foreach( var note in ColourControl.notes ) {
			var curColour = ColourControl.GetNoteColour( note );
			Bobble.Colour colour = curColour.colour;

			existing.Clear();

			grid.FindNeighboursOfSameColour( coords, colour, existing, 0f, distances );

			if( existing.Count == 0 ) {
				possibleColours.Add( colour );
			} else if( existing.Count < maxGroupSize ) {
				repeatColours.Add( colour );
			}
		}

		if( repeatColours.Count > 0 || possibleColours.Count > 0 ) {
			if( repeatColours.Count > 0 ) {
				// A repeat colour is used when no fresh colour exists, otherwise with probability
				// chanceOfRepeatColour; e.g. at 0.5 with both lists filled, about half of the
				// slots extend a group.
				if( possibleColours.Count == 0 || Random.value < chanceOfRepeatColour ) {
					return repeatColours.RandomElement();
				}
			}
			return possibleColours.RandomElement();
		}

		// NONE means every colour would reach maxGroupSize at this slot.
		return Bobble.Colour.NONE;
	}
}
