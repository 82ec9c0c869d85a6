/*
 * A note platform that adds two things to the shared setup: an end spike when another note follows
 * it, and a beam joining off-beat eighths to the eighth before them, using the spawner to find
 * that earlier object. Head sprites come from NoteConfig.
 */
using UnityEngine;

public class Note : MusicalObject {

    public SpriteRenderer endSpikeRenderer;
    public PlatformSprite[] endSpikeSprites;
    public Transform beam;

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
    }

    public override void SetNoteType(NoteType noteType, bool connectedFront, bool connectedBack, float length, float beatInBar) {
        base.SetNoteType(noteType, connectedFront, connectedBack, length, beatInBar);

        // The spike is sized to the last platform piece and centred over it; with a length of 4
        // and a last piece of 2, it sits at x = 3.
        if(connectedBack) {
            float lastSpriteLength = platformSprites[platformSprites.Length - 1].worldSize;
            PlatformSprite closestSprite = GetClosestSpriteToLength(endSpikeSprites, lastSpriteLength);
            endSpikeRenderer.sprite = closestSprite.sprites.RandomElement();
            endSpikeRenderer.transform.SetXPos(length - lastSpriteLength * 0.5f, Space.Self);
            endSpikeRenderer.enabled = true;
        }

        // Only eighths off the bar's start and middle are beamed. With 4 beats per bar, an eighth
        // at beat 0.5 joins the eighth before it. Both heads switch to the plain quarter sprite,
        // and the beam is stretched across the earlier note. The inner beam draws just above the
        // head and the shadow just below it.
        if(connectedFront && noteType == NoteType.Eighth && !Mathf.Approximately(beatInBar, 0) && !Mathf.Approximately(beatInBar, spawnedBy.beatsPerBar * 0.5f)) {
            Note lastNote = spawnedBy.GetLastMusicalObject(this) as Note;
            if(lastNote && lastNote.noteType == NoteType.Eighth) {
                lastNote.noteRenderer.sprite = noteRenderer.sprite = noteConfig.GetNoteDisplayInfo(new NoteInfo(NoteType.Quarter, false)).sprite;
                beam.SetXScale(lastNote.worldLength);
                beam.gameObject.SetActive(true);
                var innerBeam = beam.FindChild("Beam").GetComponent<Renderer>();
                innerBeam.sortingLayerName = noteRenderer.sortingLayerName;
                innerBeam.sortingOrder = noteRenderer.sortingOrder + 1;
                var beamShadow = beam.FindChild("Shadow").GetComponent<Renderer>();
                beamShadow.sortingLayerName = noteRenderer.sortingLayerName;
                beamShadow.sortingOrder = noteRenderer.sortingOrder - 1;
            }
        }
    }

    protected override void SetNoteSprite() {
        noteRenderer.sprite = noteConfig.GetNoteDisplayInfo(new NoteInfo(noteType, false)).sprite;
    }

}
