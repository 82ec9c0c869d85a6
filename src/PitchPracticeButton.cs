/*
 * List entry for a pitch practice unit. ShowLevel stores the unit, shows its index and writes the
 * notes from all of its levels as comma-separated text. Each note's text comes from noteConfig, so
 * the result reads like "C, E, G".
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PitchPracticeButton : BehaviourBase
{
    public Text indexText;
    public Text notesText;
    public NoteConfig noteConfig;

    [HideInInspector]
    public PitchUnit pitchUnit;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    public void ShowLevel(PitchUnit unit, int index)
    {
        pitchUnit = unit;
        indexText.text = index.ToString();

        // Collate all the notes
        List<OctavedNote> notes = new List<OctavedNote>();
        foreach(PitchLevel level in unit.pitchLevels)
        {
            foreach(OctavedNote note in level.notes)
            {
                // Notes are gathered across all levels in first-seen order through AddUnique.
                notes.AddUnique(note);
            }
        }

        string displayStr = string.Empty;
        for(int i = 0; i < notes.Count; i++)
        {
            if(i > 0)
            {
                displayStr += ", ";
            }

            // Only the note value's display string is used; the octave isn't part of the text.
            displayStr += noteConfig.GetNoteValueDisplayInfo(notes[i].value).displayString;
        }

        notesText.text = displayStr;
    }
}
