/*
 * Shows an overlay with the note letter, its stave and an instrument-specific fingering panel for
 * a chosen note. At wake-up it picks the player's instrument, or the debug instrument when no
 * player is loaded. It then creates a copy of the first matching panel as its child and hides
 * itself. Clicking the overlay hides it again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Temporary script - set to load fingering for an individual instrument when the fingering button is pressed.
/// </summary>
public class FingeringViewControl : BehaviourBase
{

    [Serializable]
    public struct InstrumentFingeringPanel
    {
        public Instrument instrument;
        public FingeringPanel panel;
    }

    public InstrumentFingeringPanel[] fingeringPanels;
    public UINoteLetter noteLetter;
    public StaveUI stave;
    public Instrument debugInstrument;
    FingeringPanel fingeringPanel;
    
    protected override void Awake()
    {
        base.Awake();
        Instrument instrument = debugInstrument;
        if (PlayerControl.playerLoaded)
        {
            instrument = PlayerControl.playerInstrument;
        }
        foreach(InstrumentFingeringPanel info in fingeringPanels)
        {
            if (info.instrument == instrument)
            {
                fingeringPanel = (FingeringPanel)Instantiate(info.panel, transform.position, transform.rotation);
                fingeringPanel.transform.SetParent(transform, false);
                break;
            }
        }
        GetComponent<Button>().onClick.AddListener(() => gameObject.SetActive(false));
        gameObject.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();
    }

    public void ToggleShowFingering(OctavedNote note)
    {
        // Works as a toggle: a visible overlay is hidden without changing its content, and a
        // hidden one is shown and filled with the given note.
        bool isActive = gameObject.activeInHierarchy;
        gameObject.SetActive(!isActive);
        if (!isActive)
        {
            noteLetter.ShowNote(note.value);
            stave.ShowNote(note);
            fingeringPanel.SetNote(note);
        }
    }
}
