using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Show preview of each note in the level with a stave and a "new" label if the note is new to the player. Allow user to press a button to show fingering.
/// </summary>
public class NoteValuePreview : BehaviourBase
{
    public Button infobutton;
    public Text newLabel;
    public UINoteLetter noteName;
    public StaveUI stave;

    protected override void Awake()
    {
        base.Awake();
        infobutton.onClick.AddListener(MenuMaster.PlayClick);
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Either the stave or the letter name is activated, never both. Neither is deactivated here,
    /// so this assumes a freshly instantiated preview.
    /// </summary>
    public void ShowNoteType(OctavedNote note, bool isNew, bool showStave)
    {
        if (showStave)
        {
            stave.gameObject.SetActive(true);
            stave.ShowNote(note);
        }
        else
        {
            noteName.gameObject.SetActive(true);
            noteName.ShowNote(note.value);
        }
        newLabel.enabled = isNew;
    }
}
