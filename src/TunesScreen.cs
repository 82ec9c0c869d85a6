/*
 * Lists tunes grouped by title and key, with one list button per group. Clicking a group opens
 * TuneChooser with its versions, and the chosen version is run through CurriculumControl.
 * recordingTune blocks further choices until Init clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TunesScreen : ListScreen
{
	TuneUnit recordingTune;
	public TuneChooser tuneChooser;

	public override void Init()
	{
		base.Init();

		recordingTune = null;
	}

	protected override void AddListItems()
	{
		// The key is "title - key", so versions of a tune in the same key share one button; a unit
		// already in its group is logged and skipped.
		var nameLookup = new Dictionary<string, List<TuneUnit>>();

		var allTunes = CurriculumControl.GetUnitsOfType<TuneUnit>();
		foreach (var unit in allTunes)
		{
			List<TuneUnit> unitList;
			string entry = unit.title + " - " + unit.key;
			if (!nameLookup.TryGetValue(entry, out unitList))
			{
				unitList = new List<TuneUnit>();
				nameLookup.Add(entry, unitList);
			}
			else if (unitList.Contains(unit))
			{
				DebugExtras.LogError("Duplicate tune! " + unit);
				continue;
			}
			unitList.Add(unit);
		}

		foreach (var unitList in nameLookup.Values)
		{
			var button = AddListButton().GetComponent<TuneButton>();
			button.ShowTunes(unitList);
		}
	}

	protected override void OnButtonClicked(Button clickedButton)
	{
		// Ignores clicks once a tune has been picked.
		if (recordingTune)
		{
			DebugExtras.LogWarning("Already playing a video");
			return;
		}
		tuneChooser.gameObject.SetActive(true);
		tuneChooser.ShowTuneChoice(clickedButton.GetComponent<TuneButton>().tunes);
	}

	/// <summary>
	/// Called by TuneChooser's buttons; asserts that no tune is already in progress, then hides the
	/// chooser and runs the unit.
	/// </summary>
	public void RecordTune(TuneUnit tune)
	{
		DebugExtras.Assert(!recordingTune);
		recordingTune = tune;
		tuneChooser.gameObject.SetActive(false);
		CurriculumControl.RunCurriculumUnit(tune);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Debug.Log("Record a tune screen started");
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		Debug.Log("Record a tune screen completed");
	}
}
