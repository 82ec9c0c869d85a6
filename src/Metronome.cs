/*
 * Runs a beat clock off the frame loop. StartMetronome sets tempo, start time and the first beat,
 * and picks a music clip for the tempo if music is used. Update then advances time by frame delta.
 * For each beat crossed it counts the beat, optionally beeps, keeps looping music aligned, and
 * re-shows the flash renderer, which is hidden for the last flashTime before each beat. Pause and
 * UnPause freeze the clock, and Stop resets it.
 */
using UnityEngine;
using System.Collections;


public class Metronome : BehaviourBase
{

    public Renderer toFlash;
    public float flashTime = 0.1f;

    public bool beep;

    public bool useMusic;

    public AudioSource music;

    [System.Serializable]
    public struct TempoAudioClip
    {
        public int bpm;
        public AudioClip[] clips;
    }

    public TempoAudioClip[] clipsPerTempo;

    private bool timing;

    /// <summary>
    /// MaxValue keeps Update from firing any beat before StartMetronome sets a real time.
    /// </summary>
    private float nextBeat = float.MaxValue;

    private bool isPaused;

    private int beatsPerBar;

    private int musicLoopBeats;

    private TempoAudioClip curClip;

    public int bpm
    {
        get;
        private set;
    }

    public int beat
    {
        get;
        private set;
    }

    public float time
    {
        get;
        private set;
    }

    public float beatTime
    {
        get;
        private set;
    }

    protected override void Update()
    {
        base.Update();

        if (timing && !isPaused)
        {
            if (time > nextBeat - flashTime)
            {
                toFlash.enabled = false;
            }
            // A while loop lets one long frame fire every beat it skipped, and adding beatTime
            // rather than resetting from time avoids drift.
            while (time >= nextBeat)
            {
                beat++;


                if (useMusic)
                {
                    if (beat % musicLoopBeats == 0)
                    {
                        DebugExtras.Log("Resetting music to start of loop");
                        music.timeSamples = 0;
                    }
                }
                if (useMusic)
                {
                    if (!music.isPlaying)
                    {
                        music.Play();
                    }
                }
                if (beep)
                {
                    // With 4 beats per bar, beats 0, 4 and 8 play at pitch 1.5 and the rest at 1.
                    audio.pitch = beat % beatsPerBar == 0 ? 1.5f : 1f;
                    audio.Play();
                }
                toFlash.enabled = true;
                nextBeat += beatTime;

            }
            // Time advances after the beat check, so with startTime 0 beat 0 fires on the first
            // frame.
            time += Time.deltaTime;
        }
    }

    public void StartMetronome(int withBpm, int withBeatsPerBar, float startTime = 0)
    {
        if (timing)
        {
            DebugExtras.LogWarning("Already started");
            return;
        }
        timing = true;
        beatsPerBar = withBeatsPerBar;
        bpm = withBpm;
        beatTime = 60f / bpm;

        time = startTime;

        // At 120 bpm (beatTime 0.5), startTime 0 gives beat -1 and nextBeat 0. A negative
        // startTime such as -1 gives beat -3 and nextBeat -1, counting in before zero.
        beat = (int)(startTime / beatTime) - 1;

        nextBeat = (beat + 1) * beatTime;

        if (useMusic)
        {
            StopCoroutine("DoPauseEffect");
            // The clip is only re-chosen when the tempo changes, taking a random clip from the
            // first entry whose bpm matches.
            if (curClip.bpm != bpm)
            {
                foreach (var clip in clipsPerTempo)
                {
                    if (clip.bpm == bpm)
                    {
                        curClip = clip;
                        music.clip = clip.clips.RandomElement();
                        break;
                    }
                }
                DebugExtras.Assert(music.clip, "No clips with BPM " + bpm);
            }
            // Samples per bar with each beat rounded to whole samples, e.g. 44100 Hz at 0.5 s is
            // 22050 per beat and 88200 per 4-beat bar; a 352800-sample clip then gives 4 bars, so
            // musicLoopBeats is 16.
            float sampsPerLoop = beatsPerBar * Mathf.RoundToInt(music.clip.frequency * beatTime);
            this.musicLoopBeats = Mathf.RoundToInt(music.clip.samples / sampsPerLoop) * beatsPerBar;
            DebugExtras.Log(music.clip.samples / sampsPerLoop);
            DebugExtras.Log(musicLoopBeats);

            float musicTime = Mathf.Repeat(startTime, musicLoopBeats * beatTime);

            music.timeSamples = Mathf.RoundToInt(music.clip.frequency * musicTime) % music.clip.samples;
        }
    }

    public void Pause()
    {
        isPaused = true;
        if (useMusic)
        {
            music.Pause();
        }
    }

    IEnumerator DoPauseEffect()
    {
        float pauseTime = 0.6f;
        float amount = 1f;
        do
        {
            music.pitch = amount;
            yield return 0;
            amount -= Time.deltaTime / pauseTime;
        } while (amount > 0);
        music.pitch = 1f;
        music.Pause();
    }

    public void UnPause()
    {
        isPaused = false;
        if (useMusic)
        {
            StopCoroutine("DoPauseEffect");
            music.pitch = 1f;
            // During a negative-time count-in the music stays silent until Update starts it on a
            // beat.
            if (timing && time >= 0f)
            {
                music.Play();
            }
        }
    }

    public void Stop(bool doSlowDownEffect)
    {
        timing = false;
        time = 0f;
        beat = 0;
        nextBeat = 0f;
        if (useMusic)
        {
            if (doSlowDownEffect)
            {
                // The slow-down coroutine ramps pitch from 1 to 0 over 0.6 seconds, then pauses;
                // StartMetronome and UnPause stop it by name.
                StartCoroutine("DoPauseEffect");
            }
            else
            {
                music.Stop();
            }
        }
        toFlash.enabled = true;
    }
}
