/*
 * Base for the notes and rests that scroll past the player. SetNoteType records the type and world
 * length, moves the end marker, asks the subclass for its head sprite, then tiles the platform
 * with sprites whose widths fit the length. Highlight and Flash change the head colour.
 * NoteTypeToBeats converts a type to quarter-note beats, which the spawner uses for timing and
 * spacing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class MusicalObject : BehaviourBase {

    public SpriteRenderer noteRenderer;
    public Color highlightNoteColour;

    public SpriteRenderer worldRenderer;
    [System.Serializable]
    public struct PlatformSprite {
        public float worldSize;
        public Sprite[] sprites;
    }
    public PlatformSprite[] worldSprites;
    public Transform noteEndMarker;

    public NoteConfig noteConfig;

    public NoteType noteType { get; private set; }

    protected ObstacleSpawner spawnedBy;

    protected PlatformSprite[] platformSprites;
    private Color normalNoteColour;

    protected float worldLength;

    protected override void Awake() {
        base.Awake();
        // The first ObstacleSpawner in the scene; subclasses ask it for neighbouring objects.
        spawnedBy = FindObjectOfType<ObstacleSpawner>();
        // The prefab's colour is kept so Highlight(false) and the flash can restore it.
        normalNoteColour = noteRenderer.color;
    }

    public virtual void SetNoteType(NoteType noteType, bool connectedFront, bool connectedBack, float length, float beatInBar) {
        this.noteType = noteType;
        worldLength = length;

        noteEndMarker.SetXPos(length, Space.Self);
        noteRenderer.transform.SetXPos(0, Space.Self);

        SetNoteSprite();

        // The chosen pieces are kept because Note sizes its end spike from the last one.
        platformSprites = SetSpriteOfLength(worldRenderer, worldSprites, length);
    }

    protected abstract void SetNoteSprite();

    /// <summary>
    /// Fills the length greedily with the widest piece that still fits, cloning the first renderer
    /// for each extra piece under the same parent. With widths 1, 2 and 4 and a length of 7, a 4 is
    /// centred at 2, a 2 at 5 and a 1 at 6.5. The 0.001 tolerance absorbs float error so a
    /// near-exact remainder doesn't spawn another piece.
    /// </summary>
    private static PlatformSprite[] SetSpriteOfLength(SpriteRenderer firstRenderer, PlatformSprite[] possSprites, float length) {
        PlatformSprite closestSprite = GetClosestSpriteToLength(possSprites, length);
        firstRenderer.sprite = closestSprite.sprites.RandomElement();
        firstRenderer.transform.SetXPos(closestSprite.worldSize * 0.5f, Space.Self);
        if(length <= closestSprite.worldSize + 0.001f)
            return new PlatformSprite[] { closestSprite };
        List<PlatformSprite> pieces = new List<PlatformSprite>();
        pieces.Add(closestSprite);
        float rendererPos = closestSprite.worldSize;
        length -= closestSprite.worldSize;
        while(length > 0.001f) {
            closestSprite = GetClosestSpriteToLength(possSprites, length);
            SpriteRenderer newRenderer = Instantiate(firstRenderer);
            newRenderer.transform.parent = firstRenderer.transform.parent;
            newRenderer.sprite = closestSprite.sprites.RandomElement();
            newRenderer.transform.SetXPos(rendererPos + closestSprite.worldSize * 0.5f, Space.Self);
            pieces.Add(closestSprite);
            rendererPos += closestSprite.worldSize;
            length -= closestSprite.worldSize;
        }
        return pieces.ToArray();
    }

    /// <summary>
    /// Returns the widest sprite not longer than length (allowing 0.001), since length - size &lt;
    /// length - best reduces to size &gt; best. The assert checks that at least one sprite fits.
    /// </summary>
    protected static PlatformSprite GetClosestSpriteToLength(PlatformSprite[] possSprites, float length) {
        PlatformSprite bestPosSprite = new PlatformSprite();
        float bestLength = -1;
        foreach(PlatformSprite posSprite in possSprites) {
            if(length + 0.001f >= posSprite.worldSize && length - posSprite.worldSize < length - bestLength) {
                bestLength = posSprite.worldSize;
                bestPosSprite = posSprite;
            }
        }
        DebugExtras.Assert(bestLength >= 0);
        return bestPosSprite;
    }

    // override this for after pass events
    public virtual void SetPassed() { }
    // override this for before pass events
    public virtual void SetPrePass() { Highlight(false); }

    public void Highlight(bool highlight) {
        // The running flash is stopped first so it can't overwrite the colour set here.
        StopCoroutine("_Flash");
        noteRenderer.color = highlight ? highlightNoteColour : normalNoteColour;
    }

    public float flashTime = 0.2f;
    public void Flash() {
        StartCoroutine("_Flash");
    }

    IEnumerator _Flash() {
        // Each cycle lasts flashTime * 2, so the default 0.2 gives five on/off cycles in about two
        // seconds.
        float flashTimeLeft = 2f;
        while(flashTimeLeft > 0) {
            noteRenderer.color = highlightNoteColour;
            yield return new WaitForSeconds(flashTime);
            noteRenderer.color = normalNoteColour;
            yield return new WaitForSeconds(flashTime);
            flashTimeLeft -= flashTime * 2;
        }
    }

    /// <summary>
    /// Durations are in quarter-note beats. Unsupported types log and return 0, so they add no
    /// beats to the spawner's count.
    /// </summary>
    public static float NoteTypeToBeats(NoteType noteType) {
        switch(noteType) {
            case NoteType.Whole:
                return 4;
            case NoteType.DottedHalf:
                return 3;
            case NoteType.Half:
                return 2;
            case NoteType.DottedQuarter:
                return 1.5f;
            case NoteType.Quarter:
                return 1f;
            case NoteType.Eighth:
                return 0.5f;
            default:
                DebugExtras.Log("Unsupported notetype " + noteType);
                return 0;
        }
    }

}
