/*
 * Runs a hexagonal bubble grid. Rows alternate between width slots and width-1 slots, and odd rows
 * are shifted half a bobble to the right. The rows list is the occupancy table: FillSlot and
 * ClearSlot change it, and GetNeighbours, gravity, completion checks and the failure greying all
 * read it through the neighbour offsets. A timed coroutine shakes the grid and moves it down one
 * row at a time. When a bobble sits past the shrinking maxRows, or no bobble has a neighbour left,
 * GameOver disables the grid and the launcher and reports the result to BobbleMaster two seconds
 * later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BobbleGrid : BehaviourBase
{
	public enum NeighbourPosition { TopRight, Right, BottomRight, BottomLeft, Left, TopLeft }

	[System.Serializable]
	public struct BobblePos
	{
		public Bobble.Colour bobble;
		public int row;
		public int column;
	}

	[System.Serializable]
	public struct CustomLevel
	{
		[Multiline]
		public string[] infoCards;
		public BobblePos[] bobbles;
	}

	public Transform bottomLine;
	public BobbleScore scorer;
	public Bobble bobblePrefab;

	//Tut
	bool isTutLevel = false;
	CustomLevel tutLevelInfo;
	int curTutMessage = 0;
	public GameObject tutCard;
	public Text tutCardText;
	public Button tutCardOKButton;
	public Button pauseButton;

	LevelGen levelGen;
	BobbleUIControl uiControl;
	BobbleLauncher launcher;

	public int width = 10;
	public float bobbleWidth = 1f;
	public int maxRows = 6;
	
	float bobbleHeight;
	Vector2 gridOrigin;
	int bobbleCount = 0;

	bool shaking = false;
	Vector3 shakeOffset = Vector3.zero;

	List<Bobble[]> rows;

	protected override void Awake()
	{
		base.Awake();

		levelGen = GetComponent<LevelGen>();
		uiControl = FindObjectOfType<BobbleUIControl>();
		launcher = FindObjectOfType<BobbleLauncher>();

		// This is the row spacing for circles packed in a hexagonal layout, about 0.866 of
		// bobbleWidth.
		bobbleHeight = Mathf.Sqrt(0.75f * bobbleWidth * bobbleWidth);
		// Centres the widest row on the grid's origin. With width 10 and bobbleWidth 1, columns 0
		// to 9 sit at x from -4.5 to 4.5.
		gridOrigin = new Vector2(-bobbleWidth * (width - 1f) * 0.5f, -bobbleWidth * 0.5f);

		rows = new List<Bobble[]>();
		// The loop is inclusive, so there are maxRows+1 rows; ShiftDown uses the extra rows as its
		// death zone.
		for (int i = 0; i <= maxRows; i++)
			rows.Add(new Bobble[RowWidth(i)]);
	}

	// Use this for initialization
	protected override void Start()
	{
		base.Start();

		SetBottomLine();

		//Grab any bobbles and place them in their slots
		Bobble[] editorBobbles = GetComponentsInChildren<Bobble>();
		foreach (Bobble b in editorBobbles)
		{
			// Snaps each bobble placed in the editor to its nearest slot.
			b.PlaceAtCoords(WorldToGridCoord(b.transform.position), false);
		}

		tutCardOKButton.onClick.AddListener(OnTutButtonConfirmed);
		pauseButton.onClick.AddListener(OnPauseButton);
	}
	
	// Update is called once per frame
	protected override void Update()
	{
		base.Update();

		if (shaking)
		{
			// Removes last frame's offset before adding a new one, so the grid jitters within 0.05
			// of its true position and does not drift.
			Vector3 prevRand = transform.localPosition - shakeOffset;

			shakeOffset = Random.insideUnitCircle * 0.05f;

			transform.localPosition = prevRand + shakeOffset;
		}
	}

	#region helper functions

	public int[] WorldToGridCoord(Vector2 worldPos)
	{
		Vector3 pos = transform.WorldToLocalPosition(worldPos);

		// Example with bobbleWidth 1 and width 10: local point (0.1, -2.2) gives row
		// round(1.7/0.866) = 2. That row is even, so posInRow is 4.6 and the column is 5. The row
		// is not clamped, but the column is.
		int row = Mathf.RoundToInt((gridOrigin.y - pos.y) / bobbleHeight);
		float posInRow = pos.x - gridOrigin.x;

		int rowWidth = width;
		if (row % 2 == 1)
		{
			posInRow -= bobbleWidth * 0.5f;
			rowWidth--;
		}

		int column = Mathf.Clamp(Mathf.RoundToInt(posInRow / bobbleWidth), 0, rowWidth - 1);
		return new int[2] { row, column };
	}

	public Vector2 GridCoordToWorld(int[] coords)
	{
		// Adds the slot's offset to the grid's world position. Odd rows gain half a column; for
		// example (1,0) gives x = -4.0.
		return (Vector2)transform.position + new Vector2(gridOrigin.x + (coords[1] + (coords[0] % 2) * 0.5f) * bobbleWidth, gridOrigin.y - coords[0] * bobbleHeight);
	}

	public Bobble GetBobble(int[] coord)
	{
		DebugExtras.Assert(SlotExists(coord), "Tried to get bobble from non-existant slot: " + coord[0] + " " + coord[1]);

		return rows[coord[0]][coord[1]];
	}

	public IEnumerable<Bobble> GetBobbles()
	{
		foreach (Bobble[] row in rows)
		{
			foreach (Bobble bobble in row)
			{
				if (bobble)
					yield return bobble;
			}
		}
	}

	public int RowWidth(int ofRow)
	{
		return width - (ofRow % 2);
	}

	public bool SlotExists(int[] forCoords)
	{
		if (forCoords[0] < 0 || forCoords[0] >= rows.Count)
			return false;

		int rowWidth = width - forCoords[0] % 2;

		if (forCoords[1] < 0 || forCoords[1] >= rowWidth)
			return false;

		return true;
	}

	public Bobble AddBobble(Bobble.Colour colour, int[] coord)
	{
		Bobble newBobble = (Bobble)Instantiate(bobblePrefab, GridCoordToWorld(coord), Quaternion.identity);
		newBobble.colour = colour;
		newBobble.PlaceAtCoords(coord, false);

		if (coord[0] == 0)
			newBobble.ShowHarness();

		return newBobble;
	}

	public void FillSlot(int[] coords, Bobble bobble)
	{
		// Each slot holds at most one bobble; the bobbleCount tally stays correct only if fills
		// and clears are paired.
		DebugExtras.Assert(GetBobble(coords) == null);

		bobbleCount++;
		rows[coords[0]][coords[1]] = bobble;
	}

	public void ClearSlot(int[] coords)
	{
		DebugExtras.Assert(GetBobble(coords) != null);

		bobbleCount--;
		rows[coords[0]][coords[1]] = null;
	}

	private void SetBottomLine()
	{
		// With maxRows 6 and bobbleWidth 1, the line sits 5 row heights plus one bobble width
		// below the origin, about -5.33.
		bottomLine.SetYPos(-(maxRows - 1)*bobbleHeight - bobbleWidth, Space.Self);
		bottomLine.renderer.sortingLayerName = "GUI";
		bottomLine.renderer.sortingOrder = -5;
	}

	#endregion

	#region level loading

	public void SetTutLevel(CustomLevel level)
	{
		isTutLevel = true;

		tutLevelInfo = level;
	}

	void OnTutButtonConfirmed()
	{
		curTutMessage++;
		// Each OK press shows the next card. After the last card, the card is hidden and firing is
		// allowed.
		if (curTutMessage < tutLevelInfo.infoCards.Length)
		{
			//Change message
			tutCardText.text = tutLevelInfo.infoCards[curTutMessage];
		}
		else
		{
			tutCard.SetActive(false);
			launcher.enabled = true;
		}
	}

	public void LoadLevel()
	{
		if (isTutLevel)
		{
			//Lay out bobbles by hand
			foreach (BobblePos pos in tutLevelInfo.bobbles)
				AddBobble(pos.bobble, new int[]{pos.row,pos.column});

			//Is it showing callout cards? Or start right away.
			if (tutLevelInfo.infoCards.Length > 0)
			{
				//Yes
				curTutMessage = 0;
				tutCard.SetActive(true);
				tutCardText.text = tutLevelInfo.infoCards[0];
			}
			else
			{
				//No
				launcher.enabled = true;
			}
		}
		else
		{
			levelGen.AddBobbles();
			launcher.enabled = true;
		}

		// The bobble timer starts whichever way the level was laid out, even while the tutorial
		// cards still hold back the launcher.
		TimerManager.bobbleTimer.start();
	}

	#endregion

	#region win/lose cases

	/// <summary>
	/// Does a breadth-first walk from the row-0 bobbles marked supported, following neighbours of
	/// any colour. Every bobble the walk does not reach is dropped.
	/// </summary>
	public void CheckGravity()
	{
		//Find all bobbles that are supported, and mark all supported bobbles around each of these
		HashSet<Bobble> connectedBobbles = new HashSet<Bobble>();
		Queue<Bobble> supportedBobbles = new Queue<Bobble>();
		for (int i = 0; i < width; i++)
		{
			Bobble topBobble = GetBobble(new int[]{0,i});
			if (topBobble && topBobble.supported)
			{
				supportedBobbles.Enqueue(topBobble);
				connectedBobbles.Add(topBobble);
			}
		}

		while (supportedBobbles.Count > 0)
		{
			// connectedBobbles collects every bobble reached from the top; everything outside it
			// falls.
			List<Bobble> neighbours = GetNeighbours(supportedBobbles.Dequeue().coord);
			foreach (Bobble b in neighbours)
			{
				if (!connectedBobbles.Contains(b))
				{
					connectedBobbles.Add(b);
					supportedBobbles.Enqueue(b);
				}
			}
		}

		//Drop all non-marked balls
		for (int r = 0; r < rows.Count; r++)
		{
			for (int c = 0; c < RowWidth(r); c++)
			{
				Bobble b = GetBobble(new int[]{r,c});
				if (b && !connectedBobbles.Contains(b))
				{
					b.Drop(true);
				}
			}
		}
	}

	/// <summary>
	/// The level counts as complete once no remaining bobble touches another; two touching bobbles
	/// anywhere keep it going. The this != null check leaves out a destroyed grid, and the disabled
	/// state set by GameOver or Pause skips the check.
	/// </summary>
	public void CheckIfComplete()
	{
		//If no bobbles that have neighbours
		if (this != null && enabled && levelGen != null)
		{
			for (int r = 0; r < rows.Count; r++)
			{
				for (int c = 0; c < RowWidth(r); c++)
				{
					int[] coord = new int[]{r,c};
					if (GetBobble(coord) && GetNeighbours(coord).Count > 0)
					{
						DebugExtras.Log("Bobble has neighbours at " + r + " " + c);
						foreach (Bobble bobble in GetNeighbours(new int[2]{r,c}))
						{
							DebugExtras.Log(bobble.coord == null ? "At null coords" : bobble.coord[0] + " " + bobble.coord[1]);
						}

						DebugExtras.Log(bobbleCount + " bobbles remaining");
						return;
					}
				}
			}

			//Level has been completed, check for game over
			DebugExtras.Log("LEVEL COMPLETE");

			GameOver(false);
			foreach (Bobble bobble in GetBobbles())
				bobble.Drop(false);
			return;
		}

		DebugExtras.Log(bobbleCount + " bobbles remaining");
	}

	#endregion

	public void ShiftDownTimed(float timePerShift)
	{
		StartCoroutine("_ShiftDownTimed",timePerShift);
	}

	IEnumerator _ShiftDownTimed(float timePerShift)
	{
		DebugExtras.Assert(timePerShift > 0);

		// A disabled grid adds no time to the waits, so paused frames do not count. Because
		// enabled is tested here only after each shift, the loop ends at the first check after
		// GameOver.
		while (enabled)
		{
			//Wait
			float waitTime = 0;
			// The grid shakes for the last 2 seconds before a shift; with timePerShift 10, it
			// waits 8 s still and then shakes for 2 s.
			while (waitTime < timePerShift - 2f)
			{
				if (enabled) waitTime += Time.deltaTime;
				yield return 0;
			}
			
			StartShake();
			while (waitTime < timePerShift)
			{
				if (enabled) waitTime += Time.deltaTime;
				yield return 0;
			}

			//Wait until launcher is not firing and no combo is active until shifting grid down
			while (launcher.isFiring || launcher.comboControl.comboActivated)
			{
				yield return 0;
			}

			StopShake();
			ShiftDown();

		}
	}

	void ShiftDown()
	{
		//Remove bottom row
		transform.Translate(0,-bobbleHeight,0);
		// Lowering maxRows turns the row at the new maxRows, and every row below it, into a death
		// zone. With 7 rows and maxRows 6, the first shift makes rows 5 and 6 lethal.
		maxRows--;

		//Check for death collision at new bottom row
		for (int r = maxRows; r < rows.Count; r++)
		{
			for (int c = 0; c < RowWidth(r); c++)
			{
				int[] coord = new int[]{r,c};
				if (SlotExists(coord))
				{
					Bobble b = GetBobble(coord);
					if (b)
					{
						// Only the first bobble found starts the failure; the return stops
						// KillLevel from running twice.
						KillLevel(b);
						return;
					}
				}
			}
		}
	}

	void StartShake()
	{
		shaking = true;
	}

	void StopShake()
	{
		shaking = false;
		// Undoes the last shake offset, so the shift starts from the grid's true position.
		transform.Translate(-shakeOffset);
	}

	public void KillLevel(Bobble fromBobble)
	{
		DebugExtras.Log("Level FAILED");

		GameOver(true);

		StartCoroutine(TurnGrey(fromBobble));
	}

	/// <summary>
	/// Greys bobbles one at a time every 0.05 s, spreading from the bobble that crossed the line
	/// through its neighbours. When a cluster runs out, the walk restarts from the first bobble in
	/// row 0 that is not yet greyed, so clusters reached through row 0 also turn grey.
	/// </summary>
	IEnumerator TurnGrey(Bobble fromBobble)
	{
		Queue<Bobble> turned = new Queue<Bobble>();
		Queue<Bobble> toTurn = new Queue<Bobble>();
		toTurn.Enqueue(fromBobble);

		fromBobble.TurnGrey();
		fromBobble.Flash();

		while (toTurn.Count > 0)
		{
			Bobble bobble = toTurn.Dequeue();
			bobble.TurnGrey();
			turned.Enqueue(bobble);

			//Find un-greyed neighbours
			bool foundNeighbourToTurn = false;
			foreach (Bobble neighbour in GetNeighbours(bobble.coord))
			{
				if (!turned.Contains(neighbour) && !toTurn.Contains(neighbour))
				{
					toTurn.Enqueue(neighbour);
					foundNeighbourToTurn = true;
				}
			}

			//If there are no neighbours to be greyed, find other bobbles to turn grey
			if (!foundNeighbourToTurn)
			{
				for (int i = 0; i < RowWidth(0); i++)
				{
					Bobble topBobble = GetBobble(new int[]{0,i});
					if (topBobble && !turned.Contains(topBobble) && !toTurn.Contains(topBobble))
					{
						toTurn.Enqueue(topBobble);
						break;
					}
				}
			}

			// pause between each bobble turning grey
			yield return new WaitForSeconds(.05f);
		}
	}

	void GameOver(bool didDie)
	{
		launcher.enabled = false;
		// Disabling the grid stops the shake in Update and freezes the shift timer. The result is
		// reported two seconds later so the drop or grey animation can play.
		enabled = false;

		if (didDie)
			Invoke("OnLevelFailed", 2);
		else
			Invoke("OnLevelComplete", 2);
	}

	void OnLevelComplete()
	{
		BobbleMaster.LevelComplete(false);
	}

	void OnLevelFailed()
	{
		BobbleMaster.LevelComplete(true);
	}

	public void Pause()
	{
		enabled = false;
		launcher.enabled = false;
		TimerManager.bobbleTimer.pause();
	}

	public void UnPause()
	{
		enabled = true;
		launcher.enabled = true;
		TimerManager.bobbleTimer.resume();
	}

	#region neighbour

	/// <summary>
	/// Depth-first search. delays gets one entry for each bobble added to alreadyFound, 0.08 s more
	/// at each step away from the start. Rainbow matches any colour. The search continues with the
	/// found bobble's own colour, so a chain that leaves a rainbow bobble keeps to the colour it
	/// first meets. The bobble at atCoord is added only when the search reaches it again through a
	/// neighbour, unless the caller already put it in alreadyFound.
	/// </summary>
	public void FindNeighboursOfSameColour(int[] atCoord, Bobble.Colour withColour, List<Bobble> alreadyFound, float delay, List<float> delays)
	{
		List<Bobble> neighbours = GetNeighbours(atCoord);

		foreach (Bobble bobble in neighbours)
		{
			if (bobble.colour == withColour || bobble.colour == Bobble.Colour.Rainbow || withColour == Bobble.Colour.Rainbow)
			{
				if (!alreadyFound.Contains(bobble))
				{
					alreadyFound.Add(bobble);
					delays.Add(delay);
					FindNeighboursOfSameColour(bobble.coord, bobble.colour, alreadyFound, delay + 0.08f, delays);
				}
			}
		}
	}

	public List<Bobble> GetNeighbours(int[] ofCoord)
	{
		List<Bobble> neighbours = new List<Bobble>();

		// Returns only occupied slots that exist, so a list may hold from zero to six bobbles.
		foreach (NeighbourPosition neighbourPos in System.Enum.GetValues(typeof(NeighbourPosition)))
		{
			int[] neighbourCoord = GetNeighbourCoord(ofCoord, neighbourPos);
			if (SlotExists(neighbourCoord))
			{
				Bobble neighbour = GetBobble(neighbourCoord);
				if (neighbour)
					neighbours.Add(neighbour);
			}
		}

		return neighbours;
	}

	/// <summary>
	/// Gets neighbour at coord in relative position neighbourPos
	/// </summary>
	public int[] GetNeighbourCoord(int[] coord, NeighbourPosition neighbourPos)
	{
		// Because odd rows are shifted right, the diagonal columns depend on row parity. From odd
		// (1,3), TopLeft is (0,3) and TopRight is (0,4). From even (2,3), they are (1,2) and
		// (1,3).
		switch(neighbourPos)
		{
		case NeighbourPosition.TopRight:
			return new int[2]{coord[0]-1,coord[1]+(coord[0]%2)};
		case NeighbourPosition.Right:
			return new int[2]{coord[0],coord[1]+1};
		case NeighbourPosition.BottomRight:
			return new int[2]{coord[0]+1,coord[1]+(coord[0]%2)};
		case NeighbourPosition.BottomLeft:
			return new int[2]{coord[0]+1,coord[1]-1+(coord[0]%2)};
		case NeighbourPosition.Left:
			return new int[2]{coord[0],coord[1]-1};
		case NeighbourPosition.TopLeft:
			return new int[2]{coord[0]-1,coord[1]-1+(coord[0]%2)};

		default:
			DebugExtras.LogError("Undefined neighbourIndex " + neighbourPos);
			return new int[2]{-1,-1};
		}
	}

	#endregion

	void OnPauseButton()
	{
		// Pausing from the button also stops the launcher and the bobble timer before the pause
		// screen is shown.
		Pause();
		uiControl.ShowPauseScreen();
	}
}
