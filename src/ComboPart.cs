/*
 * Shows one step of the combo sequence: the note on a stave, its bobble colour, a fill drawn as
 * the outline's fill amount, and a tick once complete.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComboPart : BehaviourBase {
    public Image bobbleColour;
    public Image tick;
    public Image outline;
    public StaveUI stave;
    public Bobble.Colour colour {get; private set;}

    protected override void Awake () {
        base.Awake();
    }

    protected override void Start () {
        base.Start();
    }
    
    protected override void Update () {
        base.Update();
    }

    public void ShowColour(ColourControl.NoteColour noteColour) {
        stave.ShowNote(noteColour.note);
        colour = noteColour.colour;
        bobbleColour.color = ColourControl.GetColourInfo(noteColour.colour).colourValue;
    }

    public void SetFill(float fillValue) {
        // fillValue runs from 0 (empty) to 1 (full), as ComboControl keeps it.
        outline.fillAmount = fillValue;
    }
    
    public void ToggleTick(bool show) {
        tick.enabled = show;
    }
}
