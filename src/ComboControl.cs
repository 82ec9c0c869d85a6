/*
 * Runs the powerup combo. Each launched note is counted, and once every level note has been fired
 * numOfEachToTrigger times, ActivateCombo waits for an idle launcher. It then picks a powerup and
 * a random sequence of distinct notes and disables the launcher. Update fills each combo note
 * while its colour is held in order and drains it otherwise. This runs until the timer expires or
 * the last note fills, which hands a powerup ball to the launcher. SetNotes must run before
 * NoteFired so every note has a counter.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ComboControl : BehaviourBase {
    public int numOfEachToTrigger = 3;
    public float noteFillTime = 0.5f;
    public float noteTimeout = 3f;
    public float baseTotalTimeout = 10f;

    public ColourControl colourControl;
    public Bobble[] powerupPrefabs;
    public ComboPart[] comboColourDisplays;
    public Image bgRenderer;
    public Sprite normalBG;
    public Sprite longBG;
    public Transform comboTimeoutBar;
    public PowerupPreview powerupPreview;
    public GameObject panel;
    public BobbleLauncher launcher;
    public MessagePrompt messager;

    /// <summary>
    /// Launch count per level note, reset to zero by SetNotes and when a combo starts.
    /// </summary>
    Dictionary<OctavedNote, int> launchesPerNote = new Dictionary<OctavedNote, int>();

    public bool comboActivated {get; private set;}
    /// <summary>
    /// Set for the length of ActivateCombo's wait before the combo is built.
    /// </summary>
    bool waitingToActivate;

    /// <summary>
    /// Parallel arrays with one entry per combo note: the note, its fill from 0 to 1, and whether
    /// it has reached full.
    /// </summary>
    ColourControl.NoteColour[] comboNotes;
    float[] comboFills;
    bool[] comboNotesCompleted;
    float remainingComboTime;
    float totalComboTime;

    Bobble curPowerupPrefab;

    protected override void Update() {
        base.Update();
        if (comboActivated) {
            remainingComboTime -= Time.deltaTime;
            // When time runs out the combo just ends and the launcher is re-enabled; no powerup is
            // given.
            if (remainingComboTime <= 0) {
                comboActivated = false;
                launcher.enabled = true;
                powerupPreview.Hide();
                panel.SetActive(false);

            } else {
                // The bar shrinks with the time left: 8 of 16 seconds gives half width.
                comboTimeoutBar.SetXScale(remainingComboTime/totalComboTime);

                for (var i = 0; i < comboFills.Length; i ++) {
                    var fill = comboFills[i];
                    // A note fills only while its colour is held and the note before it is
                    // completed, so the sequence must be played in order.
                    if (ColourControl.curColour == comboNotes[i].colour && (i == 0 || comboNotesCompleted[i - 1])) {
                        if (fill < 1f) {
                            // At the default 0.5 s noteFillTime, holding the note fills it from
                            // empty in half a second.
                            fill += Time.deltaTime/noteFillTime;
                            if (fill >= 1f) {
                                fill = 1f;
                                comboNotesCompleted[i] = true;
                                comboColourDisplays[i].ToggleTick(true);
                                // Filling the last note completes the combo.
                                if (i == comboFills.Length - 1) {
                                    ComboSucceeded();
                                }
                            }
                            comboFills[i] = fill;
                        }
                    } else {
                        if (fill > 0f) {
                            // A full note drains over noteTimeout, and its completed flag and tick
                            // stay until the fill reaches zero. So after finishing a note, the
                            // player has up to 3 seconds by default to start the next.
                            fill -= Time.deltaTime/noteTimeout;
                            if (fill <= 0f) {
                                fill = 0f;
                                comboNotesCompleted[i] = false;
                                comboColourDisplays[i].ToggleTick(false);
                            }
                        }
                        comboFills[i] = fill;
                    }

                    comboColourDisplays[i].SetFill(fill);
                }
            }
        }
    }

    public void SetNotes(IEnumerable<ColourControl.NoteColour> notes) {
        launchesPerNote.Clear();
        foreach (var note in notes) {
            launchesPerNote.Add(note.note, 0);
        }
    }

    public void NoteFired(ColourControl.NoteColour note) {
        var curLevel = BobbleMaster.curLevel;
        // Launches count only on levels that offer powerups.
        if (curLevel.powerupBobbles.Length > 0) {
            launchesPerNote[note.note] ++;
            CheckCanCombo();
            // Marks this colour's display as played toward the combo.
            colourControl.GetColourDisplay(note.colour).playedImage.enabled = true;
        }
    }

    void CheckCanCombo() {
        DebugExtras.Log("Checking");
        foreach (var launches in launchesPerNote) {
            DebugExtras.Log(launches.Value);
            // Every note must reach the threshold: with 3 required, one note at 2 blocks the combo
            // however often the others were played.
            if (launches.Value < numOfEachToTrigger) {
                // either way, don't trigger
                return;
            }
        }
        // A note fired while the combo waits to start doesn't start a second one.
        if (!waitingToActivate) StartCoroutine(ActivateCombo());
    }

    IEnumerator ActivateCombo() {
        DebugExtras.Assert(!waitingToActivate, "Already waiting to activate");
        waitingToActivate = true;
        // Waits frame by frame while the launcher is disabled or still firing, then waits a
        // further 0.6 s.
        while (!launcher.enabled || launcher.isFiring) {
            yield return 0;
        }
        yield return new WaitForSeconds(0.6f);
        waitingToActivate = false;

        // Counters and played markers are reset before the new combo is built.
        foreach (var k in ColourControl.notes) {
            launchesPerNote[k] = 0;
            colourControl.GetColourDisplay(ColourControl.GetNoteColour(k).colour).playedImage.enabled = false;
        }

        var curLevel = BobbleMaster.curLevel;
        var curPowerupColour = curLevel.powerupBobbles.RandomElement();

        // The first prefab whose colour matches the randomly chosen powerup colour is used.
        foreach (var pu in powerupPrefabs) {
            if (pu.colour == curPowerupColour) {
                curPowerupPrefab = pu;
                break;
            }
        }
        DebugExtras.Assert(curPowerupPrefab);
        powerupPreview.ShowPowerup(curPowerupPrefab.colour);

        // Combo length is notes minus one with a minimum of 2, so 5 notes give 4, but never more
        // than the level's notes, since no note is in the combo twice.
        var numComboNotes = Mathf.Min(curLevel.notes.Length, Mathf.Max(2, curLevel.notes.Length - 1));
        comboFills = new float[numComboNotes];
        comboNotesCompleted = new bool[numComboNotes];
        var comboNoteList = new List<ColourControl.NoteColour>();
        for (var i = 0; i < numComboNotes; i ++) {
            ColourControl.NoteColour nextComboNote; 
            // Random picks are retried until a note not yet in the list comes up.
            do {
                nextComboNote = ColourControl.GetNoteColour(curLevel.notes.RandomElement());
            } while (comboNoteList.Contains(nextComboNote)); // we don't want the same note to be in the combo twice (yet)
            comboNoteList.Add(nextComboNote);
        }
        comboNotes = comboNoteList.ToArray();

        for (var i = 0; i < comboColourDisplays.Length; i ++) {
            if (i < numComboNotes) {
                comboColourDisplays[i].gameObject.SetActive(true);
                comboColourDisplays[i].ToggleTick(false);
                comboColourDisplays[i].ShowColour(comboNotes[i]);
            } else {
                comboColourDisplays[i].gameObject.SetActive(false);
            }
        }

        // Allows 4 seconds per note with a baseTotalTimeout minimum: at 10s, 4 notes gives 16s, 2 gives 10s.
        totalComboTime = remainingComboTime = Mathf.Max(baseTotalTimeout, numComboNotes * 4);
        comboTimeoutBar.SetXScale(1);
        panel.SetActive(true);

        // The launcher stays off during the combo, so played notes only fill combo slots.
        launcher.enabled = false;
        comboActivated = true;
    }

    void ComboSucceeded() {
        DebugExtras.Assert(comboActivated);
        // Tell the launcher to queue a bobble after
        var bobble = (Bobble)Instantiate(curPowerupPrefab, launcher.transform.position, Quaternion.identity);

        launcher.SetBobbleWaitingToFire(bobble);
        messager.ShowMessage("play any note to fire", -1);

        // Restart level
        launcher.enabled = true;
        comboActivated = false;
        powerupPreview.Hide();
        panel.SetActive(false);

        // One analytics event is sent per powerup type.
        if (bobble is RainbowBobble) {
            StatTracker.SubmitEvent("RainbowBobbleEarned");
        } else if (bobble is ExplodeyBobble) {
            StatTracker.SubmitEvent("BombBobbleEarned");
        } else if (bobble is CannonBobble) {
            StatTracker.SubmitEvent("DrillBobbleEarned");
        }
    }
}
