/*
 * Switches the rhythm game's menu layer: Hide turns off the menu and both screens, while the pause
 * and game-over methods turn the menu on with exactly one of the two screens active. Activating
 * the game-over screen runs its OnEnable summary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class RhythmUIControl : BehaviourBase
{
	public StartPauseScreen startPauseScreen;
	public CurriculumRhythmGameOverScreen gameOverScreen;

	public GameObject menuUI; // for UI


	protected override void Awake()
	{
		base.Awake ();
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
	}

	public void Hide()
	{
		menuUI.SetActive(false);
		startPauseScreen.gameObject.SetActive(false);
		gameOverScreen.gameObject.SetActive(false);
	}

	public void SetStartScreenInfo(string levelName, IEnumerable<NoteInfo> notes, IList<NoteInfo> newNotes)
	{
	}

	public void ShowPauseScreen()
	{
		menuUI.SetActive(true);
		startPauseScreen.gameObject.SetActive(true);
		gameOverScreen.gameObject.SetActive(false);
	}

	public void ShowGameOverScreen()
	{
		menuUI.SetActive(true);
		gameOverScreen.gameObject.SetActive(true);
		startPauseScreen.gameObject.SetActive(false);
	}
}
