/*
 * Shows pitch accuracy: Awake subscribes to the note detector, and each detected note's cents
 * error sets the VU meter.
 */
using UnityEngine;

public class Tuner : BehaviourBase
{
    public VUMeter vuMeter;

    public NoteDetector noteDetector;

    protected override void Awake()
    {
        base.Awake();
        noteDetector.NoteDetected += OnNoteDetected;
    }


    void OnNoteDetected(OctavedNote note, float centsError)
    {
        vuMeter.SetValue(centsError);
    }
}
