/*
 * Tests the recording studio: choosing a tune and speed, recording a take from the microphone,
 * playing it back with the band mix, saving it and getting it back after a restart, sharing a
 * mixed WAV, and the standalone recorder test scene. The second half checks the rules directly:
 * which parts a tune provides, how AudioMixer scales, resamples and normalises, how the reverb
 * tail grows with room size, how background music moves on between clips, and how RecordingInfo
 * clamps and saves its levels. The static constructor picks a free loopback port for the tune-data
 * URL before any test runs. The helpers read peaks, raw samples and slider volumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The recording studio, with the tune-data server stand-in on a free loopback port.</summary>
public class RecordingTests : GameTest
{
    /// <summary>
    /// Binding port 0 makes the system pick a free port. The listener is stopped right away so the
    /// port is free for the tune-data server named in TUNE_DATA_URL. A static constructor runs
    /// once, before the first test in this class.
    /// </summary>
    static RecordingTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Environment.SetEnvironmentVariable("TUNE_DATA_URL", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
        probe.Stop();
    }

    static RecordingScreen Studio { get { return Object.FindObjectOfType<RecordingScreen>(); } }
    /// <summary>
    /// An empty array gives 0, because Max would throw on it.
    /// </summary>
    static float Peak(float[] samples) { return samples.Length == 0 ? 0 : samples.Max(Math.Abs); }
    /// <summary>
    /// Reads samples × channels values, interleaved across channels.
    /// </summary>
    static float[] Data(AudioClip clip) { var d = new float[clip.samples * clip.channels]; clip.GetData(d, 0); return d; }
    /// <summary>
    /// Finds the part's slider by its label text. Single fails if no label, or more than one, has
    /// that text.
    /// </summary>
    static float Level(string part) { return Object.FindObjectsOfType<Insturment_Slider>().Single(s => s.GetComponentInChildren<Text>().text == part).volume; }

    [Fact]
    public void TunesAreListedByTitleAndKeyAndASpeedOpensTheRecorder()
    {
        NewProfile("Ada");
        Do("press TunesButton");
        // Two tunes are listed. The tick that marks a saved take appears only after a take is
        // kept.
        Assert.Equal(2, Screen.Split('\n').Count(l => l.Trim() == "[ListButton(Clone)]"));
        Do("press ListButton#2");
        Assert.Contains("Speed: FAsT", Screen);
        Assert.DoesNotContain("<Tick>", Screen);
        // The second speed choice loads the recorder scene for that tune.
        Do("press SpeedChoice#2", "wait 1");
        Assert.Equal("recorder", Engine.loadedScene);
        Assert.Contains("Title: Twinkle Twinkle", Screen);
        Assert.Equal(2, Studio.recorderEngine.trackLength);
        Assert.True(Studio.introBoxOK.interactable);
        Do("press Back", "press Leave");
        Assert.Contains("# Tunes", Screen);
        // The same recorder can also be reached from the curriculum, through the fourth unit
        // button.
        Do("press Back", "press CurriculumButton", "press MissionButton", "press UnitButton#4", "wait 1");
        Assert.Contains("Title: Hot Cross Buns", Screen);
    }

    [Fact]
    public void TakeIsRecordedPlayedBackAndKeptWithItsMixAfterARestart()
    {
        NewProfile("Bo");
        Do("press TunesButton", "press ListButton", "press SpeedChoice", "press IntroOK");
        // The band leaves out the profile's own instrument, Flute (the default in NewProfile).
        Assert.Contains("Name: Cello", Screen);
        Assert.DoesNotContain("Name: Flute", Screen);
        Assert.Equal(0, Level("Percussion"));
        Do("slide Cello 60", "press Mute", "press DrumStyle", "press Rock", "press DrumsDone", "slide Reverb 80");
        Do("press Record", "press RecordGo", "mic tone 440 0.4");
        // While recording, at least twelve sources play, including the chosen rock drum clip.
        Assert.True(Object.FindObjectsOfType<AudioSource>().Count(a => a.isPlaying) >= 12);
        Assert.Contains("Drums_Rock", Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name));
        Do("wait 2");
        Assert.Contains("Keep this take?", Screen);
        var take = Studio.recorderEngine.audio.clip;
        Assert.InRange(take.length, 1.85f, 1.95f);
        Do("press Keep", "slide PlayerVolume 1", "press PlayTake", "wait 0.6");
        Assert.InRange(Peak(AudioSource.heard), 0.45f, 0.6f); // the take alone (the parts have ended), boosted x2, 2/3 dry
        Do("press StopTake");
        Assert.InRange(Peak(AudioSource.heard), 0.005f, 0.1f); // nothing plays: the live reverb's tail
        Do("press Done", "press SaveAndQuit", "wait 1");
        Assert.Contains("# Tunes", Screen);
        var wav = File.ReadAllBytes(Path.Combine(dataPath, "recordings", "T1.wav"));
        // A 44-byte header plus two bytes per sample matches 16-bit mono PCM. For example, 80000
        // samples would give 160044 bytes.
        Assert.Equal(44 + take.samples * 2, wav.Length);
        Do("press ListButton");
        Assert.Contains("<Tick>", Screen);

        Engine.Quit();
        Restart();
        // After a restart the saved take, the player volume, the part levels, the reverb and the
        // drum clip are all restored. The Cello slider set to 60 comes back as a volume of 0.6.
        Do("press ProfileSlot", "press Continue", "press TunesButton", "press ListButton", "press SpeedChoice", "wait 1");
        Assert.Contains("[PlayTake]", Screen);
        Assert.Contains("PlayerVolume: 1", Screen);
        Assert.Equal(take.samples, Studio.recorderEngine.audio.clip.samples);
        Assert.Equal(0.6f, Level("Cello"), 3);
        Assert.Equal(0, Level("Alto Sax"));
        Assert.Equal(80, Object.FindObjectsOfType<Slider>().Single(s => s.name == "Reverb").value);
        Assert.Contains("Drums_Rock", Object.FindObjectsOfType<AudioSource>().Select(a => a.clip ? a.clip.name : ""));
    }

    [Fact]
    public void DownloadFailureShowsTheErrorScreen()
    {
        var url = Environment.GetEnvironmentVariable("TUNE_DATA_URL");
        NewProfile("Cy");
        // Points downloads at another loopback port so the tune cannot load. The finally block
        // puts the free-port URL back for later tests.
        Environment.SetEnvironmentVariable("TUNE_DATA_URL", "http://127.0.0.1:9/");
        try { Do("press TunesButton", "press ListButton", "press SpeedChoice", "wait 1"); }
        finally { Environment.SetEnvironmentVariable("TUNE_DATA_URL", url); }
        Assert.Contains("Sorry, the tune couldn't be loaded.", Screen);
        Do("press ErrorBack", "wait 1");
        Assert.Contains("# Tunes", Screen);
    }

    [Fact]
    public void ShareMixesTheTakeWithTheAudiblePartsAndSendsTheWav()
    {
        NewProfile("Di");
        Do("press TunesButton", "press ListButton", "press SpeedChoice", "press IntroOK", "press Record", "press RecordGo", "mic tone 440 0.4",
           "wait 0.4", "press Record", "press Keep");
        Assert.InRange(Studio.recorderEngine.audio.clip.length, 0.85f, 0.95f);
        int before = Parse.ParseAnalytics.events.Count(e => e.Key == "TuneShared");
        Do("press Done", "press ShareTake");
        Assert.Contains("Label: email", Screen);
        Do("press SendEmail");
        // Exactly one WAV lands in the outbox. At 1.0 to 1.2 s it is longer than the roughly 0.9 s
        // take, so the band parts are mixed in with it.
        var sent = Directory.GetFiles(Path.Combine(dataPath, "outbox"), "*.wav").Single();
        var mix = AudioDecoder.Decode(File.ReadAllBytes(sent), "mix", AudioType.WAV);
        Assert.Equal(32000, mix.frequency);
        Assert.InRange(mix.length, 1.0f, 1.2f);
        Assert.InRange(Peak(Data(mix)), 0.3f, 1f);
        Engine.Run(1f);
        // The share is counted in analytics only after the engine runs on for a second.
        Assert.Equal(before + 1, Parse.ParseAnalytics.events.Count(e => e.Key == "TuneShared"));
    }

    [Fact]
    public void AudioRecordTestRecordsTwoTakesMixesAndSavesThem()
    {
        Engine.LoadScene(RecorderScene.TestName);
        // Records two takes of about one and one and a half seconds, at different pitches. Mix and
        // Save then write mixed.wav into the data folder.
        Do("press Init", "mic tone 440 0.5", "press RecordClip", "wait 1", "press RecordClip", "mic tone 660 0.5", "press RecordClip", "wait 1.5", "press RecordClip");
        Assert.Equal(2, Object.FindObjectsOfType<Text>().Count(t => t.name == "Length"));
        Do("press Play");
        Assert.True(Object.FindObjectOfType<AudioRecordTest>().audio.isPlaying);
        Do("press Mix", "press Save");
        Assert.Contains("State: .wav saved at", Screen);
        var mixed = AudioDecoder.Decode(File.ReadAllBytes(Path.Combine(dataPath, "mixed.wav")), "mixed", AudioType.WAV);
        Assert.InRange(mixed.length, 2f, 2.2f);
    }

    [Fact]
    public void StreamTestAndWebServerTestPlayWhatTheyLoad()
    {
        Engine.LoadScene(RecorderScene.TestName);
        Engine.Run(0.5f);
        // Keys the playing sources by object name, so each test object's clip can be checked.
        var playing = Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).ToDictionary(a => a.name, a => a.clip);
        Assert.Equal("CMaj_1", playing["StreamTest"].name);
        Assert.Equal(32000, playing["WebServerTest"].frequency);
    }

    // ---- rules ----

    [Fact]
    public void PlayersPartGivesTheScoreAndTheOtherFilesNameTheBand()
    {
        NewProfile("Ed", "Cello");
        Do("press TunesButton", "press ListButton", "press SpeedChoice");
        var data = Studio.GetComponent<TuneRecordData>();
        // A Cello player gets the Cello score. The other parts exclude Cello and are expected in
        // alphabetical order of their names.
        Assert.Equal("Cello_Score", data.GetScores().Single().texture.name);
        Assert.Equal(new[] { RecordingPart.AltoSax, RecordingPart.Clarinet, RecordingPart.DB, RecordingPart.Flute, RecordingPart.Percussion,
            RecordingPart.TenorSax, RecordingPart.Trombone, RecordingPart.Trumpet, RecordingPart.Viola, RecordingPart.Violin }, data.GetParts());
        Assert.Equal(new[] { DrumStyle.Country, DrumStyle.Rock }, data.GetDrumParts());
        Assert.Equal("Click", data.clickTrack.name);
        Assert.Equal(2400, Studio.scoreImageBase.rectTransform.sizeDelta.x);
    }

    static AudioClip Tone(int rate, float seconds, float amplitude, float hz = 440)
    {
        // A mono sine clip holding rate × seconds samples.
        var clip = AudioClip.Create("tone", (int)(rate * seconds), 1, rate, false, false);
        clip.SetData(Enumerable.Range(0, clip.samples).Select(i => amplitude * Mathf.Sin(2 * Mathf.PI * hz * i / rate)).ToArray(), 0);
        return clip;
    }

    [Fact]
    public void MixingScalesEachClipResamplesToTheLowestRateAndNormalisesOnlyLoudMixes()
    {
        AudioClip mixed = null;
        // The first tone has gain 0.5 and the second gain 0. The result uses the lower rate, 22050
        // Hz, and the longer length, 1 s, or 22050 samples. Its peak is 0.5 × 0.5 = 0.25, and its
        // RMS is 0.25/√2 ≈ 0.177, both measured after the first 1000 samples.
        AudioMixer.Mix(new Dictionary<AudioClip, float> { { Tone(44100, 1f, 0.5f), 0.5f }, { Tone(22050, 0.5f, 0.5f, 220), 0f } }, c => mixed = c);
        Assert.Equal(22050, mixed.frequency);
        Assert.Equal(22050, mixed.samples);
        Assert.InRange(Peak(Data(mixed).Skip(1000).ToArray()), 0.24f, 0.26f);
        float rms = Mathf.Sqrt(Data(mixed).Skip(1000).Take(20000).Average(x => x * x));
        Assert.InRange(rms, 0.17f, 0.18f);

        // Two tones at 0.9 add up to 1.8, so the mix is normalised to a peak of 1. Two at 0.3 add
        // up to 0.6, which is left as it is.
        AudioMixer.Mix(new[] { Tone(22050, 1f, 0.9f), Tone(22050, 0.5f, 0.9f) }, c => mixed = c);
        Assert.Equal(1f, Peak(Data(mixed)), 3);
        AudioMixer.Mix(new[] { Tone(22050, 1f, 0.3f), Tone(22050, 0.5f, 0.3f) }, c => mixed = c);
        Assert.Equal(0.6f, Peak(Data(mixed)), 2);
    }

    [Fact]
    public void ReverbLeavesATailThatGrowsWithTheRoom()
    {
        // Puts 100 samples of 0.8 at the start of a one-second clip at 22050 Hz, adds reverb, and
        // sums the absolute values of the second half, from sample 11025 on.
        float Tail(float room)
        {
            var reverb = new GameObject("Reverb").AddComponent<FreeverbDelay>();
            reverb.roomSize = room;
            var clip = AudioClip.Create("click", 22050, 1, 22050, false, false);
            clip.SetData(Enumerable.Repeat(0.8f, 100).ToArray(), 0);
            reverb.AddReverb(clip);
            return Data(clip).Skip(11025).Sum(Math.Abs);
        }
        Assert.True(Tail(0.2f) > 0);
        // A full-size room must leave more than three times the tail of a room at 0.2.
        Assert.True(Tail(1f) > 3 * Tail(0.2f));
    }

    [Fact]
    public void BackgroundMusicWithoutACrossfadeGoesStraightOnToTheNextClip()
    {
        var assets = Path.Combine(dataPath, "assets");
        Directory.CreateDirectory(Path.Combine(assets, "Audio", "PitchMusic"));
        // Copies a shipped clip into a temporary assets folder as the only pad clip, under key
        // NONE.
        File.Copy(Path.Combine(Application.dataPath, "tunes", "Twinkle", "DMajor", "Fast", "Click.mp3"), Path.Combine(assets, "Audio", "PitchMusic", "Pad.mp3"));
        BackgroundAudio music = null;
        Engine.Build(() =>
        {
            music = new GameObject("Music").AddComponent<BackgroundAudio>();
            music._pads = new[] { new BackgroundAudio.Pad { key = BackgroundAudio.Key.NONE, clipFileNames = new[] { "Pad" } } };
        });
        var shipped = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
        // GAME_ASSETS_PATH only needs to point at the copy while PlayMusic loads. It is restored
        // right after.
        Environment.SetEnvironmentVariable("GAME_ASSETS_PATH", assets);
        try { music.PlayMusic(); }
        finally { Environment.SetEnvironmentVariable("GAME_ASSETS_PATH", shipped); }
        Engine.Run(3f);
        Assert.True(music.GetComponent<AudioSource>().isPlaying);
        // After 3 s the position is only about 0.8 to 1.1 s in at 32000 Hz. Playback therefore
        // went on to another clip instead of stopping.
        Assert.InRange(music.GetComponent<AudioSource>().timeSamples, 0.8f * 32000, 1.1f * 32000);
    }

    [Fact]
    public void RecordingInfoClampsItsLevelsAndRoundTripsWithTheProfile()
    {
        // The player level of 1.6 is clamped to 1.
        var info = new RecordingInfo("T2Fast", 1.6f, DrumStyle.Rock, 0.4f);
        info.AddRecordedPartInfo(RecordingPart.Flute, -0.5f);
        info.AddRecordedPartInfo(RecordingPart.Cello, 0.3f);
        // Levels are clamped to the range 0 to 1: Flute's -0.5 becomes 0. A second entry for Cello
        // replaces the first, so 1.5 becomes 1.
        info.AddRecordedPartInfo(RecordingPart.Cello, 1.5f);
        Assert.Equal(1f, info.playerLevel);
        Assert.Equal(0f, info.levels[RecordingPart.Flute]);
        Assert.Equal(1f, info.levels[RecordingPart.Cello]);

        PlayerControl.SetupNewPlayer("Fi", Instrument.Cello, AvatarName.Max, BlastAPhone.Pipes);
        // Gives the info a 100-sample clip so there is audio to write. After a restart the drum
        // style, reverb and levels are reloaded, and the take is saved as a WAV named after the
        // tune.
        info.clip = AudioClip.Create("take", 100, 1, 44100, false, false);
        PlayerControl.AddSongRecording(Assets.Get<TuneUnit>("T2Fast"), info);
        Restart();
        var saved = PlayerControl.GetLocalPlayers().Single().GetRecordingInfo("T2Fast");
        Assert.Equal(DrumStyle.Rock, saved.drumStyle);
        Assert.Equal(0.4f, saved.reverb);
        Assert.Equal(1f, saved.levels[RecordingPart.Cello]);
        Assert.True(File.Exists(Path.Combine(dataPath, "recordings", "T2Fast.wav")));
    }
}
