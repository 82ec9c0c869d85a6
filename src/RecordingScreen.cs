/*
 * Drives the screen where a player records a part over a tune's backing tracks: _RecordTune
 * downloads the score, part audio and drum tracks, restores or creates a RecordingInfo, and builds
 * one volume slider per part plus a drum slider and a reverb slider. Button listeners wired in
 * Awake move the screen between confirm panels, recording, practice and listen modes. Every slider
 * or drum change is written back into recordingInfo. startStopRecording and PlayBack set a time
 * window that Update uses to scroll the score in step with the track, and ShareRecording and the
 * share-quit button pass the collected levels and clip on for sharing or saving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecordingScreen : BehaviourBase
{
	/// <summary>
	/// Each value's name must match a child object under confirmScreen, because ShowConfirmScreen
	/// and HideConfirmScreen look panels up with ToString().
	/// </summary>
	enum ConfirmScreenType { Ready, RecordDone, PlaybackDone, DrumSelect, Error, Discard, BackConfirm }

	public InstrumentConfig instrumentInfo;
	public Slider playerVolumeSlider;
	public Button drumToggle;
	public Button recordButton;
	public FlashText recordText;
	public Button practiceButton;
	public DialogueBox introBox;
	public Button introBoxOK;
	public Button backButton;

	public Button readyToRecordButton;
	public Button notNowButton;
	public Button errorBackButton;

	public Button discardRecoring;
	public Button saveRecording;

	public Button discardScreenDiscard;
	public Button discardScreenGoBack;


	public Button listenButtonDelete;
	public Button listenButtonPlay;
	public Button listenButtonDone;
	public Button listenButtonStop;


	public Button shareBack;
	public Button shareShare;
	public Button shareQuit;
	public Button backConfirmBack;
	public Button backConfirmQuit;

	public DrumSelectionController drumSelectionScreen;
	public GameObject noSaveWarning;
	public Button saveWarnBack;
	public Button saveWarnQuit;
	public GameObject sharePanel;
	public GameObject confirmScreen;
	/// <summary>
	/// Panel last shown; HideConfirmScreen hides the child named after it.
	/// </summary>
	ConfirmScreenType currentConfirmScreen;

	public RectTransform sliderHolder;
	RectTransform sliderHolderTop;
	RectTransform sliderHolderBottom;
	public GameObject insturmentSliderPrefab;
	public GameObject reverbSliderPrefab;

	public ScrollRect score_holder;
	public Image scoreImageBase;
	/// <summary>
	/// Total width of all score images laid side by side, summed in ShowScore and compared with
	/// score_holder_width to decide whether the score scrolls.
	/// </summary>
	float score_width;
	/// <summary>
	/// Visible width of the score viewport; a score no wider than this stays still.
	/// </summary>
	float score_holder_width = 1632;
	/// <summary>
	/// Time window set by startStopRecording and PlayBack; Update maps the current time inside it
	/// onto the scroll position.
	/// </summary>
	float recordingEndTime;
	float recordingStartTime;

	public Text titleHolder;

	/// <summary>
	/// isRecording is also true during practice runs; isPracticing tells the two apart when the
	/// take ends.
	/// </summary>
	bool isRecording;
	bool isPlaying;
	bool isPracticing;

	public RecorderEngine	recorderEngine;
	TuneRecordData			recordData;
	TuneUnit				curTune;
	RecordingPart			playerPart;
	/// <summary>
	/// Per-tune mix holding the player level, per-part levels, drum style, reverb and the recorded
	/// clip; the sliders write into it live.
	/// </summary>
	RecordingInfo			recordingInfo;
	/// <summary>
	/// AudioSource that plays the drum track, kept so SelectDrumStyle can swap its clip.
	/// </summary>
	AudioSource				drumAudio;

	public TuneUnit debugTune;

	protected override void Awake()
	{
		var childRects = sliderHolder.GetComponentsInChildren<RectTransform>();
		sliderHolderTop = childRects[1]; // childRects[0] is for this component itself
		// GetComponentsInChildren walks depth-first, so the first two descendants of sliderHolder
		// must be the top and bottom rows.
		sliderHolderBottom = childRects[2];
		addListeners();
		recordData = GetComponent<TuneRecordData>();
	}

	protected override void Start()
	{
		base.Start();
		// Without a loaded player, debugTune is recorded so the scene can run on its own.
		if (!PlayerControl.playerLoaded)
			RecordTune(debugTune);
	}

	public void RecordTune(TuneUnit tuneUnit)
	{
		StartCoroutine(_RecordTune(tuneUnit));
	}
	IEnumerator _RecordTune(TuneUnit tune)
	{
		curTune = tune;
		titleHolder.text = tune.title;
		// playerPart is set before the download because DownloadRecordingData is given it.
		playerPart = InstrumentToRecordingPart(PlayerControl.playerLoaded ? PlayerControl.playerInstrument : Instrument.Flute);
		yield return recordData.DownloadRecordingData(tune, playerPart);
		// A failed download or a tune without score images stops setup here and shows the Error
		// panel.
		if (recordData.errorRetrieving || recordData.GetScores().Count == 0)
		{
			OnLoadError("144: Didn't find the score to the track or recorder not initialized");
			yield break;
		}


		// Truncated to whole seconds; startStopRecording uses it to end the take automatically and
		// to time the score scroll.
		recorderEngine.trackLength = (int)recordData.length;
		// A saved recording is reused, so earlier levels, drum style, reverb and clip come back;
		// otherwise defaults are built.
		if (PlayerControl.playerLoaded && PlayerControl.HasSongBeenRecorded(tune))
			yield return PlayerControl.GetSongRecording(tune, out recordingInfo);
		else
		{
			var drumStyles = recordData.GetDrumParts();
			// Country is preferred when the tune has it, otherwise the first listed style.
			var defaultDrumStyle = drumStyles.Contains(DrumStyle.Country) ? DrumStyle.Country : drumStyles[0];
			recordingInfo = new RecordingInfo(tune.id, 0.7f, defaultDrumStyle, 0.5f);
		}
		// playerSliderChanged doubles slider values, so the stored level is halved here: a level
		// of 1.4 puts the slider at 0.7.
		playerVolumeSlider.value = recordingInfo.playerLevel / 2;

		ShowScore(recordData.GetScores());
		sliderHolder.audio.clip = recordData.clickTrack;

		var parts = recordData.GetParts();
		for (int i = 0; i < parts.Count; i++)
		{
			var instrumentPart = parts[i];
			float volume;
			// Parts with no saved level get a default that is stored, so ShareRecording can index
			// levels for every part: Percussion starts silent, the others at 0.2.
			if (!recordingInfo.levels.TryGetValue(instrumentPart, out volume))
			{
				if (instrumentPart == RecordingPart.Percussion)
					volume = 0;
				else
					volume = 0.2f;
				recordingInfo.levels.Add(instrumentPart, volume);
			}
			// The first half of the parts go in the top row: with 5 parts, indices 0 to 2 pass i <
			// 2.5 and indices 3 and 4 go to the bottom.
			AddNewSlider(recordData.GetPartAudio(instrumentPart), instrumentPart, volume, i < parts.Count * 0.5f);
		}

		drumSelectionScreen.ShowDrumOptions(recordData.GetDrumParts(), recordingInfo.drumStyle);
		var drumTrack = recordData.GetDrumPartAudio(recordingInfo.drumStyle);
		// An unknown drum style aborts setup, since drumAudio would have no clip.
		if (!drumTrack)
		{
			OnLoadError("Error getting clip of drum style: " + recordingInfo.drumStyle);
			yield break;
		}
		float drumVolume;
		if (!recordingInfo.levels.TryGetValue(RecordingPart.Drums, out drumVolume))
		{
			drumVolume = 0.2f;
			recordingInfo.levels.Add(RecordingPart.Drums, drumVolume);
		}
		// Drums always sit in the top row; the AudioSource on the slider's parent becomes
		// drumAudio.
		var drumSlider = AddNewSlider(drumTrack, RecordingPart.Drums, drumVolume, true);
		drumAudio = drumSlider.transform.parent.audio;
		drumAudio.clip = drumTrack;

		AddReverbSlider(recordingInfo.reverb);
		// Waits frame by frame until the recorder is ready before offering playback or letting the
		// intro box be dismissed.
		while (!recorderEngine.recorder.isReadyToRecord)
			yield return null;

		// A restored take opens straight in listen mode.
		if (recordingInfo.clip)
		{
			recorderEngine.ShowPlayback(recordingInfo.clip);
			SwitchToListenMode();
		}
		introBoxOK.interactable = true;
		if (PlayerControl.playerLoaded)
			MenuMaster.HideLoader();
	}

	/// <summary>
	/// Shows the Error panel, whose back button leads out through CloseRecorder, hides the intro
	/// box and clears the menu loader when a player is loaded.
	/// </summary>
	void OnLoadError(string errorMsg)
	{
		ShowConfirmScreen(ConfirmScreenType.Error);
		introBox.Hide();
		DebugExtras.LogWarning(errorMsg);
		if (PlayerControl.playerLoaded)
			MenuMaster.HideLoader();
	}

	/// <summary>
	/// Lays the score sprites left to right, each scaled to the image height at its own aspect
	/// ratio, and sizes their parent to the total so the ScrollRect can scroll across it.
	/// </summary>
	void ShowScore(IList<Sprite> scoreSprites)
	{
		score_width = 0;

		for (int i = 0; i < scoreSprites.Count; i++)
		{
			Image pic;
			if (i == 0)
			{
				// The first sprite reuses the template image; later ones clone it into the same
				// parent.
				pic = scoreImageBase;
			}
			else
			{
				pic = (Image)Instantiate(scoreImageBase);
				pic.transform.SetParent(scoreImageBase.transform.parent, false);
			}

			// Keeps the texture's aspect at the rect's height: a 2000x500 texture in a rect 250
			// high becomes 1000 wide.
			float width = scoreSprites[i].texture.width * (pic.rectTransform.sizeDelta.y / (scoreSprites[i].texture.height));
			pic.sprite = scoreSprites[i];
			pic.rectTransform.anchoredPosition = new Vector2(score_width, 0);
			pic.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

			score_width += width;
		}

		score_holder.horizontalNormalizedPosition = 0;
		scoreImageBase.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, score_width);
	}

	/// <summary>
	/// Builds one part slider, labels every Text in it, gives its AudioSource the part clip and
	/// keeps recordingInfo.levels[part] in step with the slider.
	/// </summary>
	Insturment_Slider AddNewSlider(AudioClip clip, RecordingPart part, float volume, bool atTop)
	{
		GameObject newSlider = Instantiate(insturmentSliderPrefab, sliderHolder.position, sliderHolder.rotation) as GameObject;
		foreach (Text t in newSlider.GetComponentsInChildren<Text>())
		{
			t.text = GetDisplayNameForRecordingPart(part);
		}
		newSlider.audio.clip = clip;
		newSlider.transform.SetParent(atTop ? sliderHolderTop : sliderHolderBottom);
		newSlider.transform.localScale = Vector3.one;
		Insturment_Slider instrumentSlider = newSlider.GetComponentInChildren<Insturment_Slider>();

		instrumentSlider.volume = volume;
		// The lambda captures part, so each slider writes only its own entry.
		instrumentSlider.VolumeChanged += v => recordingInfo.levels[part] = v;

		return instrumentSlider;
	}

	/// <summary>
	/// The reverb slider always goes in the bottom row and writes its changes to
	/// recordingInfo.reverb.
	/// </summary>
	void AddReverbSlider(float reverbValue)
	{
		GameObject newReverbSlider = Instantiate(reverbSliderPrefab, sliderHolder.position, sliderHolder.rotation) as GameObject;
		newReverbSlider.transform.SetParent(sliderHolderBottom);
		newReverbSlider.transform.localScale = Vector3.one;
		var rs = newReverbSlider.GetComponentInChildren<Reverb_Slider>();
		rs.reverb = reverbValue;
		rs.ReverbChanged += r => recordingInfo.reverb = r;
	}

	/// <summary>
	/// Called from Awake, before any tune loads, so the handlers read recordingInfo and recordData
	/// only when clicked.
	/// </summary>
	void addListeners()
	{
		playerVolumeSlider.onValueChanged.AddListener(playerSliderChanged);
		drumToggle.onClick.AddListener(() => ShowConfirmScreen(ConfirmScreenType.DrumSelect));
		drumSelectionScreen.DrumStyleChosen += SelectDrumStyle;
		drumSelectionScreen.backButton.onClick.AddListener(HideConfirmScreen);

		// The record button acts as stop while recording; otherwise it asks for confirmation
		// first.
		recordButton.onClick.AddListener(() => { if (isRecording) startStopRecording(); else ShowConfirmScreen(ConfirmScreenType.Ready); });
		readyToRecordButton.onClick.AddListener(() => { isPracticing = false; startStopRecording(); });
		notNowButton.onClick.AddListener(HideConfirmScreen);
		// Practice skips the confirm panel and runs a take whose audio is not loaded for playback.
		practiceButton.onClick.AddListener(() => { isPracticing = true; startStopRecording(); });

		saveRecording.onClick.AddListener(SwitchToListenMode);
		discardRecoring.onClick.AddListener(SwitchToRecordMode);

		backButton.onClick.AddListener(() => ShowConfirmScreen(ConfirmScreenType.BackConfirm));
		backConfirmBack.onClick.AddListener(HideConfirmScreen);
		backConfirmQuit.onClick.AddListener(CloseRecorder);
		errorBackButton.onClick.AddListener(CloseRecorder);

		discardScreenDiscard.onClick.AddListener(SwitchToRecordMode);
		discardScreenGoBack.onClick.AddListener(HideConfirmScreen);
		saveWarnBack.onClick.AddListener(() => noSaveWarning.SetActive(false));
		saveWarnQuit.onClick.AddListener(CloseRecorder);

		shareBack.onClick.AddListener(HideConfirmScreen);
		shareShare.onClick.AddListener(ShareRecording);
		// The recording is saved only when a player is loaded; the menu scene loads either way.
		shareQuit.onClick.AddListener(() =>
			{
				if (PlayerControl.playerLoaded)
					PlayerControl.AddSongRecording(curTune, recordingInfo);
				CloseRecorder();
			});

		listenButtonDelete.onClick.AddListener(() => ShowConfirmScreen(ConfirmScreenType.Discard));
		listenButtonPlay.onClick.AddListener(PlayBack);
		listenButtonDone.onClick.AddListener(() => ShowConfirmScreen(ConfirmScreenType.PlaybackDone));
		listenButtonStop.onClick.AddListener(StopPlayBack);
	}

	/// <summary>
	/// The slider runs 0 to 1 and is doubled to a 0 to 2 level: volume is clamped to 1 and the
	/// boost is never below 1. Slider 0.75 gives level 1.5, volume 1 and boost 1.5; slider 0.3
	/// gives level 0.6, volume 0.6 and boost 1.
	/// </summary>
	void playerSliderChanged(float _value)
	{
		_value *= 2;
		recorderEngine.audio.volume = Mathf.Clamp01(_value);
		recorderEngine.GetComponent<BoostFilter>().boost = Mathf.Max(_value, 1);
		recordingInfo.playerLevel = _value;
	}

	/// <summary>
	/// BroadcastMessage reaches this object and all its children. Hides the record controls, shows
	/// the player-level slider and stores the recorder's current clip as the take used for sharing
	/// and saving.
	/// </summary>
	void SwitchToListenMode()
	{
		BroadcastMessage("Stop");
		HideConfirmScreen();
		recordButton.transform.parent.parent.gameObject.SetActive(false);
		playerVolumeSlider.transform.parent.gameObject.SetActive(true);
		recordingInfo.clip = recorderEngine.audio.clip;
	}
	/// <summary>
	/// Reverses the visibility changes of SwitchToListenMode; the stored clip is kept until the
	/// next switch to listen mode.
	/// </summary>
	void SwitchToRecordMode()
	{
		BroadcastMessage("Stop");
		HideConfirmScreen();
		recordButton.transform.parent.parent.gameObject.SetActive(true);
		playerVolumeSlider.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides whatever panel was open before activating the root and the child named after cst.
	/// </summary>
	void ShowConfirmScreen(ConfirmScreenType cst)
	{
		HideConfirmScreen();
		switch (currentConfirmScreen)
		{
			case ConfirmScreenType.Ready:
				break;
			case ConfirmScreenType.RecordDone:
				break;
			case ConfirmScreenType.PlaybackDone:
				break;
			case ConfirmScreenType.DrumSelect:
				break;
			case ConfirmScreenType.Error:
				break;
			case ConfirmScreenType.Discard:
				break;
		}
		confirmScreen.SetActive(true);
		currentConfirmScreen = cst;
		confirmScreen.transform.Find(currentConfirmScreen.ToString()).gameObject.SetActive(true);
	}
	void HideConfirmScreen()
	{
		var current = confirmScreen.transform.Find(currentConfirmScreen.ToString());
		// Find returns null when no child has that name, so a missing panel is skipped.
		if (current)
			current.gameObject.SetActive(false);
		confirmScreen.SetActive(false);
	}

	/// <summary>
	/// Collects only clips with a positive level, keyed by clip with the level as value, and hands
	/// them with the reverb to the ShareDialogue under this object.
	/// </summary>
	void ShareRecording()
	{
		sharePanel.SetActive(true);
		var clipsToSend = new Dictionary<AudioClip, float>();
		if (recordingInfo.playerLevel > 0)
			clipsToSend.Add(recordingInfo.clip, recordingInfo.playerLevel);

		foreach (var part in recordData.GetParts())
		{
			if (recordingInfo.levels[part] > 0)
				clipsToSend.Add(recordData.GetPartAudio(part), recordingInfo.levels[part]);
		}

		// The drum clip is the currently selected style, read from drumAudio rather than from
		// recordData.
		var drumLevel = recordingInfo.levels[RecordingPart.Drums];
		if (drumLevel > 0)
			clipsToSend.Add(drumAudio.clip, drumLevel);
		GetComponentInChildren<ShareDialogue>().ShareRecording(curTune, clipsToSend, recordingInfo.reverb);
	}

	void PlayBack()
	{
		listenButtonStop.gameObject.SetActive(true);
		isPlaying = true;
		// The score scrolls over the playback as it did over the take.
		recordingStartTime = Time.time + recorderEngine.trackLength * 0.15f;
		recordingEndTime = Time.time + recorderEngine.trackLength * 0.85f;
		BroadcastMessage("Play");
		sliderHolder.audio.Play();
	}
	/// <summary>
	/// Undoes PlayBack and also returns the score to its left edge.
	/// </summary>
	void StopPlayBack()
	{
		isPlaying = false;
		score_holder.horizontalNormalizedPosition = 0;
		listenButtonStop.gameObject.SetActive(false);
		BroadcastMessage("Stop");
		sliderHolder.audio.Stop();
	}

	/// <summary>
	/// A style equal to the current one is ignored. Otherwise the new clip continues from the old
	/// sample position, so a change made mid-take stays in time; when nothing is playing, only the
	/// clip is swapped.
	/// </summary>
	void SelectDrumStyle(DrumStyle style)
	{
		if (recordingInfo.drumStyle != style)
		{
			var sampleTime = drumAudio.timeSamples;
			drumAudio.clip = recordData.GetDrumPartAudio(style);
			if (isPlaying || isRecording)
			{
				drumAudio.Play();
				// Set after Play so playback continues from the old sample.
				drumAudio.timeSamples = sampleTime;
			}
			recordingInfo.drumStyle = style;
		}
	}

	/// <summary>
	/// Toggles a take. Starting broadcasts Record, plays the click track and schedules this method
	/// again after trackLength seconds so the take ends with the track. Stopping cancels that call,
	/// so a manual stop is not followed by a second toggle.
	/// </summary>
	void startStopRecording()
	{
		if (!isRecording)
		{
			isRecording = true;
			BroadcastMessage("Record");
			sliderHolder.audio.Play();

			practiceButton.gameObject.SetActive(false);
			recordButton.transform.Find("StopButton").gameObject.SetActive(true);
			if (isPracticing)
			{
				recordText.gameObject.SetActive(false);
			}
			else
			{
				recordText.gameObject.SetActive(true);
				recordText.StartFlashing();
			}
			HideConfirmScreen();
			Invoke("startStopRecording", recorderEngine.trackLength);
			// The score scrolls over the middle 70% of the track: for a 100 s track, from 15 s to
			// 85 s after the start.
			var startOffset = 0.15f;
			recordingStartTime = Time.time + recorderEngine.trackLength * startOffset;
			recordingEndTime = Time.time + recorderEngine.trackLength * (1f - startOffset);
		}
		else
		{
			isRecording = false;
			var recordedAudio = recorderEngine.FinishRecord();
			// A practice take is finished but is not loaded for playback, and no RecordDone panel
			// appears.
			if (!isPracticing)
			{
				recorderEngine.ShowPlayback(recordedAudio);
				ShowConfirmScreen(ConfirmScreenType.RecordDone);
			}

			BroadcastMessage("Stop");
			practiceButton.gameObject.SetActive(true);
			recordButton.transform.Find("StopButton").gameObject.SetActive(false);
			// Practice hid the record text, so it is shown again; a real take only stops the
			// flashing.
			if (isPracticing)
				recordText.gameObject.SetActive(true);
			else
				recordText.StopFlashing();

			CancelInvoke("startStopRecording");
			score_holder.horizontalNormalizedPosition = 0;
			sliderHolder.audio.Stop();
		}
	}

	/// <summary>
	/// Scrolls only when the score is wider than the viewport. Position is the time since the
	/// window start divided by the window length minus 4: with a 15 to 85 window the divisor is 66,
	/// so 48 s in gives 33/66 = 0.5, and the clamp holds the end from 81 s on, 4 s before the
	/// window closes.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (isRecording || isPlaying)
		{
			if (score_width > score_holder_width)
			{
				score_holder.horizontalNormalizedPosition = Mathf.Clamp((Time.time - recordingStartTime) / (recordingEndTime - recordingStartTime - 4), 0, 1);
			}
		}
	}

	void CloseRecorder()
	{
		MenuMaster.LoadMenuScene();
	}
	/// <summary>
	/// Instruments with no case here log an error and fall back to Strings.
	/// </summary>
	static RecordingPart InstrumentToRecordingPart(Instrument instrument)
	{
		switch (instrument)
		{
			case Instrument.AltoSax: return RecordingPart.AltoSax;
			case Instrument.Cello: return RecordingPart.Cello;
			case Instrument.Clarinet: return RecordingPart.Clarinet;
			case Instrument.DB: return RecordingPart.DB;
			case Instrument.Flute: return RecordingPart.Flute;
			case Instrument.TenorSax: return RecordingPart.TenorSax;
			case Instrument.Trombone: return RecordingPart.Trombone;
			case Instrument.Trumpet: return RecordingPart.Trumpet;
			case Instrument.Viola: return RecordingPart.Viola;
			case Instrument.Violin: return RecordingPart.Violin;
			default:
				DebugExtras.LogError("No Recording part for instrument: " + instrument);
				return RecordingPart.Strings;
		}
	}

	/// <summary>
	/// Public lookup of drum style labels; unlisted styles log an error and show their enum name.
	/// </summary>
	public static string GetDisplayNameForDrumStyle(DrumStyle drumStyle)
	{
		switch (drumStyle)
		{
			case DrumStyle.Blues_Shuffle: return "Blues Shuffle";
			case DrumStyle.Bossa_Nova: return "Bossa Nova";
			case DrumStyle.Country: return "Country";
			case DrumStyle.Funk: return "Funk";
			case DrumStyle.Hip_Hop: return "Hip Hop";
			case DrumStyle.House: return "House";
			case DrumStyle.Jazz_Swing: return "Jazz Swing";
			case DrumStyle.Rock: return "Rock";
			default:
				DebugExtras.LogError("No display name for drum style: " + drumStyle);
				return drumStyle.ToString();
		}
	}

	/// <summary>
	/// Instrument parts take their name from instrumentInfo; Drums, Percussion and Strings have
	/// fixed labels; anything else logs an error and uses the enum name.
	/// </summary>
	string GetDisplayNameForRecordingPart(RecordingPart part)
	{
		Instrument instrument;
		if (RecordingPartToInstrument(part, out instrument))
			return instrumentInfo.GetInfo(instrument).displayName;

		switch (part)
		{
			case RecordingPart.Drums: return "Drums";
			case RecordingPart.Percussion: return "Percussion";
			case RecordingPart.Strings: return "Strings";
			default:
				DebugExtras.LogError("No display name for part: " + part);
				return part.ToString();
		}
	}

	/// <summary>
	/// Returns false for parts with no instrument; the out value is then Violin, which
	/// GetDisplayNameForRecordingPart does not use.
	/// </summary>
	static bool RecordingPartToInstrument(RecordingPart part, out Instrument instrument)
	{
		switch (part)
		{
			case RecordingPart.AltoSax:
				instrument = Instrument.AltoSax;
				return true;
			case RecordingPart.Cello:
				instrument = Instrument.Cello;
				return true;
			case RecordingPart.Clarinet:
				instrument = Instrument.Clarinet;
				return true;
			case RecordingPart.DB:
				instrument = Instrument.DB;
				return true;
			case RecordingPart.Flute:
				instrument = Instrument.Flute;
				return true;
			case RecordingPart.TenorSax:
				instrument = Instrument.TenorSax;
				return true;
			case RecordingPart.Trombone:
				instrument = Instrument.Trombone;
				return true;
			case RecordingPart.Trumpet:
				instrument = Instrument.Trumpet;
				return true;
			case RecordingPart.Viola:
				instrument = Instrument.Viola;
				return true;
			case RecordingPart.Violin:
				instrument = Instrument.Violin;
				return true;
			default:
				instrument = Instrument.Violin;
				return false;
		}
	}
}
