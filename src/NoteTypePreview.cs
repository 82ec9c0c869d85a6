/*
 * Shows one note type as a card: its sprite and name from NoteConfig, a new label when asked, and
 * its length in beats; the info button toggles the info card and plays the click.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoteTypePreview : BehaviourBase
{
	public Button infobutton;
	public GameObject newLabel;
	public Image noteSprite;
	public NoteConfig noteConfig;
	public GameObject infoCard;
	public Text noteName;

	protected override void Start()
	{
		base.Start();

		infobutton.onClick.AddListener(MenuMaster.PlayClick);
		infobutton.onClick.AddListener(()=> infoCard.SetActive(!infoCard.activeSelf));
	}

	protected override void Update()
	{
		base.Update();
	}

	public void ShowNoteType(NoteInfo note, bool isNew)
	{
		NoteConfig.NoteDisplayInfo info = noteConfig.GetNoteDisplayInfo(note);
		
		noteSprite.sprite = info.sprite;
		
		if (isNew)
		{
			newLabel.SetActive(true);
		}

		float beats = MusicalObject.NoteTypeToBeats(note.noteType);
		// Whole lengths print as a number; otherwise the whole part and a fraction are joined, so
		// 1.5 gives "1 1/2 beats" and 0.5 gives "1/2 beat".
		if (Mathf.Approximately(beats, (int)beats))
		{
			noteName.text = info.displayName + "\n\n" + beats.ToString("N0") + (beats > 1f ? " beats" : " beat");
		}
		else
		{
			int n = (int)beats;
			float f = beats - n;
			noteName.text = info.displayName + "\n\n" + (n > 0 ? n + " " : string.Empty) + FractionToString(f) + (beats > 1f ? " beats" : " beat");
		}
	}
	
	private string FractionToString(float fraction)
	{
		// Only halves have a name; other fractions are logged and printed as decimals.
		if (Mathf.Approximately(fraction, 0.5f))
		{
			return "1/2";
		}
		DebugExtras.LogWarning("No string repo of " + fraction);
		return fraction.ToString();
	}
}
