using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays layered note sounds at a tempo. Each sound gets its own AudioSource, which is destroyed
/// after the note's duration.
/// </summary>
public class SuessAPhone : BehaviourBase {

    //Use two structs instead of dictionaries so that it's viewable
    //in the Unity inspector

    [System.Serializable]
    public struct NoteClips
    {
        public NoteType noteType;
        public AudioClip[] clips;
    }

    [System.Serializable]
    public struct TempoClips
    {
        public int tempo;
        public NoteClips[] notes;
    }

    public TempoClips[] _clipsPerTempo;

    private Dictionary<int, TempoClips> clipsPerTempo = new Dictionary<int, TempoClips>();
    
    public bool shuffleSounds;
	
    protected override void Awake()
    {
        base.Awake();
        //Populate our dictionary
        foreach (TempoClips tempoClips in _clipsPerTempo)
        {
            // Add throws on a duplicate tempo, so each tempo may appear only once in
            // _clipsPerTempo.
            clipsPerTempo.Add(tempoClips.tempo, tempoClips);
        }
	}
	
    protected override void Start() {
        base.Start();
	}

    AudioSource[] curPlaying = null;

    protected override void Update()
    {
        base.Update();

        //Slightly hacky way to avoid putting this on every destroy call
        //We can check for null clips since we were destroying as soon as
        //the clip length elapsed
        if (curPlaying != null && curPlaying.Length > 0 && curPlaying[0] == null)
        {
            curPlaying = null;
        }

        //Fade out our notes
        if (curPlaying != null && Time.time > startFadeout)
        {
            float fadeProp = Mathf.Clamp01((Time.time - startFadeout)/earlyFadeoutTime);

            foreach (AudioSource note in curPlaying)
            {
                // Volumes are split evenly across the layers, matching the level set in PlayNote,
                // and fade to silence over earlyFadeoutTime.
                note.volume = (1f - fadeProp)/curPlaying.Length;
            }
        }
    }

    public float earlyFadeoutTime = 0.2f;
    float startFadeout;

    public void PlayNote(NoteType noteType, int bpm, int numClips)
    {
        TempoClips tempoClips;
        if (!clipsPerTempo.TryGetValue(bpm, out tempoClips))
        {
            DebugExtras.LogError("No sounds for bpm " + bpm);
            return;
        }

        float numBeats = MusicalObject.NoteTypeToBeats(noteType);

        AudioClip[] clips = null;

        //Find the clips for this note, avoiding magic numbers >.<
        //Technically this means you could have multiple clip lists for
        //Whole notes etc., but we never need that
        float bestHit = 100f;
        foreach (NoteClips ns in tempoClips.notes)
        {
            float noteBeats = MusicalObject.NoteTypeToBeats(ns.noteType);

            if (Mathf.Abs(numBeats - noteBeats)
                < Mathf.Abs(numBeats - bestHit))
            {
                bestHit = noteBeats;
                clips = ns.clips;
            }
        }

        DebugExtras.Assert(clips != null, "No sounds for note type " + noteType);

        //Play clips
        int numClipsToPlay = Mathf.Min(numClips, clips.Length);
        List<int> chosenIndices = new List<int>();

        if(shuffleSounds)
        {
            while(chosenIndices.Count < numClipsToPlay)
            {
                int nextIndex;
                for(;;)
                {
                    nextIndex = Random.Range(0, clips.Length);
                    if (!chosenIndices.Contains(nextIndex))
                    {
                        break;
                    }
                }
                chosenIndices.Add(nextIndex);
            }
        }
        else
        {
            for (int i = 0; i < numClipsToPlay; i++)
            {
                chosenIndices.Add(i);
            }
        }

        curPlaying = new AudioSource[numClipsToPlay];

        // Stays at MaxValue until StopEarly is called, so no fade happens for a new note.
        startFadeout = float.MaxValue;

        for (int i = 0; i < curPlaying.Length; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();

            source.loop = false;
            source.clip = clips[chosenIndices[i]];

            source.volume = 1f / numClipsToPlay;
            source.Play();

            curPlaying[i] = source;

            // Lifetime is beats × 60 / bpm. For example, 2 beats at 120 bpm gives 1 second.
            Destroy(source, MusicalObject.NoteTypeToBeats(noteType) * 60f/bpm);
        }
    }

    public void StopEarly()
    {
        startFadeout = Time.time;
    }
}
