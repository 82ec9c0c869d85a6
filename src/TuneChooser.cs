/*
 * Shows one button per version of a tune, labelled with its speed and ticked if already recorded,
 * and sends the chosen version to TunesScreen.RecordTune. The buttons are destroyed when the panel
 * is disabled, so each ShowTuneChoice call starts from an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TuneChooser : BehaviourBase
{
	public Button tuneChoicePrefab;
	public RectTransform tuneChoiceRoot;
	public Button backButton;

	List<Button> tuneChoices = new List<Button>();
	TunesScreen tuneScreen;

	protected override void Awake()
	{
		base.Awake();
		tuneScreen = GetComponentInParent<TunesScreen>();
		backButton.onClick.AddListener(() => gameObject.SetActive(false));
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		foreach (var tuneButton in tuneChoices)
		{
			Destroy(tuneButton.gameObject);
		}
		tuneChoices.Clear();
	}
	public void ShowTuneChoice(IList<TuneUnit> tunes)
	{
		foreach (var tune in tunes)
		{
			var newTune = (Button)Instantiate(tuneChoicePrefab, transform.position, transform.rotation);
			newTune.transform.SetParent(tuneChoiceRoot, false);
			newTune.transform.SetZPos(0, Space.Self);
			newTune.GetComponentInChildren<Text>().text = GeomancyUtil.GetDisplayString(tune.speed);
			newTune.transform.FindChild("Tick").GetComponent<Image>().enabled = PlayerControl.HasSongBeenRecorded(tune);
			// A per-iteration copy, so each click handler keeps its own tune.
			var thisTune = tune;
			newTune.onClick.AddListener(() => tuneScreen.RecordTune(thisTune));
			tuneChoices.Add(newTune);
		}
		// Keeps the back button after the new choices.
		backButton.transform.SetAsLastSibling();
	}
}
