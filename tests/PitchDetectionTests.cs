/*
 * Plays tones and silence into the microphone and checks what the pitch detector, the note letter,
 * the tuner and the calibration panel do with them. Scene builds these parts in a registered scene
 * and hooks the detector's events into two lists. Hear sets the input, runs the engine for a given
 * time and returns the events heard as text, clearing them so that each call reports only its own.
 * Another class tests the note arithmetic itself: semitone wrapping, transposition, equality of
 * enharmonic notes, parsing note names and counting staff steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Tones fed to the microphone stand-in, heard through MicCapture, DaTunerTalker and the tuner plug-in.</summary>
public class PitchDetectionTests : GameTest
{
    NoteDetector detector;
    UINoteLetter letter;
    Tuner tuner;
    SensitivityAdjuster calibration;
    /// <summary>
    /// Holds detector events as text, in the forms "A4 0" (note and rounded cents) and "up A4"
    /// (release). Hear drains it after each call.
    /// </summary>
    readonly List<string> heard = new List<string>();
    /// <summary>
    /// Every noise level the detector reports, in order, kept across Hear calls so the tests can
    /// check the range and the last value.
    /// </summary>
    readonly List<float> levels = new List<float>();

    /// <summary>The pitch parts as the bobble scene holds them, with the ColourControl whose colours the cups show.</summary>
    void Scene()
    {
        // The scene is built from a factory when it loads. Its fields are only set once LoadScene
        // has run, so the event hooks below have to come after it.
        Engine.RegisterScene("pitchtest", () =>
        {
            detector = PitchParts.Detector(null);
            var ui = new GameObject("Canvas", typeof(RectTransform)).transform;
            letter = PitchParts.NoteDisplay(ui, detector).GetComponent<UINoteLetter>();
            tuner = PitchParts.Tuner(ui, detector);
            calibration = PitchParts.Calibration(ui, detector);
            new GameObject("ColourControl").AddComponent<ColourControl>()._colourInfo =
                new[] { Bobble.Colour.Red, Bobble.Colour.Blue }.Select(c => new ColourControl.ColourInfo { colour = c }).ToArray();
        });
        Engine.LoadScene("pitchtest");
        detector.NoteDetected += (note, cents) => heard.Add(note + " " + Mathf.RoundToInt(cents));
        detector.NoteUndetected += note => heard.Add("up " + note);
        detector.NoiseDetected += levels.Add;
        // Half a second lets the new scene start before any tone is played.
        Engine.Run(0.5f);
    }

    string Hear(float hz, float seconds = 1f, float amplitude = 0.5f)
    {
        // A frequency of zero or less means silence.
        if (hz > 0) Microphone.SetTone(hz, amplitude); else Microphone.SetSilence();
        Engine.Run(seconds);
        var said = string.Join(", ", heard);
        heard.Clear();
        return said;
    }

    [Fact]
    public void TonesAreHeardAsTheNearestNoteAndReleasedAfterTheTimeOut()
    {
        Scene();
        Assert.Equal("", Hear(0));
        Assert.Equal("A4 0", Hear(440));
        // Changing note releases the old note before the new one is reported. At 261.6 Hz, C4 is
        // about 0.2 cents below 261.63 Hz, which rounds to 0.
        Assert.Equal("up A4, C4 0", Hear(261.6f));
        // 1200·log2(452/440) ≈ 46.6, so 452 Hz is heard as A4 at 47 cents sharp.
        Assert.Equal("up C4, A4 47", Hear(452));
        // Silence shorter than the timeout, by 0.05 s, releases nothing. A further 0.3 s pushes
        // the total past the timeout, and the release follows.
        Assert.Equal("", Hear(0, detector.detectionTimeOut - 0.05f));
        Assert.Equal("up A4", Hear(0, 0.3f));
        Assert.All(levels, l => Assert.InRange(l, 0f, 1f));
        // The last level reported is zero once the input is silent.
        Assert.Equal(0f, levels.Last());
        Assert.InRange(levels.Max(), 0.9f, 0.92f);
        // As BobbleMaster sets it for the player's instrument: a B-flat clarinet's written note.
        detector.curTransposition = -Assets.Get<InstrumentConfig>("InstrumentConfig").GetInfo(Instrument.Clarinet).transposeSemitones;
        // With this transposition a sounding A4 is reported as B4, two semitones higher.
        Assert.Equal("B4 0", Hear(440));
    }

    [Fact]
    public void TheLetterShowsAndFadesAndTheTunerShowsTheCentsOff()
    {
        Scene();
        // 466.16 Hz is raised by 20 cents: 2^(20/1200) ≈ 1.0116, which gives about 471.6 Hz.
        Hear(466.16f * Mathf.Pow(2, 20 / 1200f), 1.5f);
        // B-flat, +20 cents on a -50..50 meter sweeping -60..60 degrees, turned clockwise: -24.
        Assert.Contains("<Letter_B>\n<Accidental_Flat>\nTunerMeter: 19.", Screen);
        // A turn of -24 degrees appears in localEulerAngles as 360 - 24 = 336, hence the 335 to
        // 337 range.
        Assert.InRange(tuner.vuMeter.indicator.rectTransform.localEulerAngles.z, 335f, 337f);
        Hear(0, detector.detectionTimeOut);
        // Just after the timeout the letter is still fully opaque. It is gone within another 0.8
        // s.
        Assert.Equal(1f, letter.noteSprite.color.a);
        Hear(0, 0.8f);
        Assert.DoesNotContain("<Letter_B>", Screen);
        Assert.DoesNotContain("<Accidental_Flat>", Screen);
    }

    [Fact]
    public void CalibrationSavesTheChosenSensitivityWhichTheDetectorThenHearsBy()
    {
        Scene();
        calibration.gameObject.SetActive(true); // as the start screen's calibration button does
        Assert.Contains("Step1Label: 100%", Screen);
        // Two and a half seconds of silence takes the panel on to its second step.
        Hear(0, 2.5f);
        Assert.Contains("Step2Text", Screen);
        Assert.Equal("E4 0", Hear(329.63f, 1.5f, 0.01f)); // a quiet note (-43 dB) is heard and fills the cup
        Assert.Contains("[CalibrationOK]", Screen);
        // Picking 0.3 by hand closes the panel and saves the value under
        // "general"/"pitchSensitivity".
        Do("press Manual", "slide SensitivitySlider 0.3", "press ManualGo");
        Assert.False(calibration.gameObject.activeSelf);
        float saved;
        Assert.True(Saver.currentSaver.Load("general", "pitchSensitivity", out saved));
        Assert.Equal(0.3f, saved);
        // Drops any events heard while the manual steps ran.
        heard.Clear();
        Assert.Equal("", Hear(329.63f, 1f, 0.01f)); // below the plug-in's new -29.5 dB threshold
        Assert.Equal("E4 0", Hear(329.63f, 1f, 0.5f));
        // The value is read again after a quit and restart, which shows it was saved to disk and
        // not only held in memory.
        Engine.Quit();
        Restart();
        Assert.True(Saver.currentSaver.Load("general", "pitchSensitivity", out saved));
        Assert.Equal(0.3f, saved);
    }

    [Fact]
    public void VolumeReadFromTextGivesTheSameLevelAsFromNumbers()
    {
        Scene();
        // The text form "-49,-98" and the same two numbers passed as floats must each give a level
        // of 0.5. Skip keeps only the last two levels, which these calls produced.
        detector.OnVolumeEvent("-49,-98");
        detector.OnVolumeEvent(-49f, -98f);
        Assert.Equal(new[] { 0.5f, 0.5f }, levels.Skip(levels.Count - 2));
    }
}

public class NoteRuleTests
{
    static OctavedNote N(int octave, NoteValue value) { return new OctavedNote(octave, value); }

    [Fact]
    public void SemitonesWrapIntoOctavesAndNoNoteStaysNone()
    {
        // DFlat is 1 semitone above C. Going below 0 or above 11 wraps: -1 gives B, and 14 - 12 =
        // 2 gives D.
        Assert.Equal(1, NoteUtil.GetSemitonesFromC(NoteValue.DFlat));
        Assert.Equal(NoteValue.B, NoteUtil.GetNoteValueFromSemiTones(-1));
        Assert.Equal(NoteValue.D, NoteUtil.GetNoteValueFromSemiTones(14));
        // BFlat is semitone 10, and 10 + 3 = 13 crosses into the next octave as semitone 1, giving
        // CSharp in octave 5. C4 moved down by 1 wraps to B in octave 3.
        Assert.Equal(N(5, NoteValue.CSharp), OctavedNote.TransposeBySemitones(N(4, NoteValue.BFlat), 3));
        Assert.Equal(N(3, NoteValue.B), OctavedNote.TransposeBySemitones(N(4, NoteValue.C), -1));
        // A note without an octave (octave -1, as parsing "G" shows below) keeps -1 when
        // transposed, even when the letter wraps from D down to B. NONE stays NONE.
        var wild = OctavedNote.TransposeBySemitones(new OctavedNote(NoteValue.D), -3);
        Assert.Equal((-1, NoteValue.B), (wild.octave, wild.value));
        Assert.Equal(NoteValue.NONE, OctavedNote.TransposeBySemitones(new OctavedNote(NoteValue.NONE), 2).value);
    }

    [Fact]
    public void EnharmonicNotesAreEqualAndANoteWithoutOctaveMatchesAnyOctave()
    {
        // Equality compares pitch, not spelling, so sharps and their enharmonic flats are equal.
        // The same pitch in different octaves is not equal, except that a note without an octave
        // matches any octave.
        Assert.True(N(4, NoteValue.CSharp) == N(4, NoteValue.DFlat));
        Assert.True(N(4, NoteValue.GSharp) == N(4, NoteValue.AFlat));
        Assert.False(N(4, NoteValue.C) == N(4, NoteValue.CSharp));
        Assert.False(N(4, NoteValue.CSharp) == N(5, NoteValue.CSharp));
        Assert.True(N(5, NoteValue.EFlat) == new OctavedNote(NoteValue.DSharp));
    }

    [Fact]
    public void NoteStringsParseLetterAccidentalAndOctave()
    {
        // Surrounding spaces are ignored and the letter may be lower case. "f" after the letter
        // means flat and "s" means sharp.
        Assert.Equal(NoteValue.CSharp, NoteUtil.StringToNoteValue(" c# "));
        Assert.Equal(NoteValue.EFlat, NoteUtil.StringToNoteValue("Ef"));
        Assert.Equal(NoteValue.GSharp, NoteUtil.StringToNoteValue("Gs"));
        // An unknown letter, a letter with an accidental outside the enum, an empty string, or a
        // name that includes an octave all give NONE.
        foreach (var bad in new[] { "Bs", "H", "Cx", "", "C#4" }) Assert.Equal(NoteValue.NONE, NoteUtil.StringToNoteValue(bad));
        OctavedNote parsed;
        Assert.True(NoteUtil.StringToOctavedNote("Bb3", out parsed));
        Assert.Equal((3, NoteValue.BFlat), (parsed.octave, parsed.value));
        Assert.True(NoteUtil.StringToOctavedNote("G", out parsed));
        Assert.Equal(-1, parsed.octave);
        // Octave 10 is refused, and so is an unknown letter.
        Assert.False(NoteUtil.StringToOctavedNote("C#10", out parsed));
        Assert.False(NoteUtil.StringToOctavedNote("X4", out parsed));
    }

    [Fact]
    public void StaffStepsCountLettersFromMiddleC()
    {
        // Each clef's middle line: treble B4 (-6 offset), alto C4 (0), bass D3 (+6).
        Assert.Equal(6, NoteUtil.GetWholeTonesFromMiddleC(N(4, NoteValue.B)));
        // Steps count letters only: D3 up to C4 passes D, E, F, G, A and B, so it is -6. E5 is 7 +
        // 2 = 9. CSharp counts as C and DFlat as D. An E without an octave gives the same 2 as E4.
        Assert.Equal(0, NoteUtil.GetWholeTonesFromMiddleC(N(4, NoteValue.C)));
        Assert.Equal(-6, NoteUtil.GetWholeTonesFromMiddleC(N(3, NoteValue.D)));
        Assert.Equal(9, NoteUtil.GetWholeTonesFromMiddleC(N(5, NoteValue.E)));
        Assert.Equal(0, NoteUtil.GetWholeTonesFromMiddleC(N(4, NoteValue.CSharp)));
        Assert.Equal(1, NoteUtil.GetWholeTonesFromMiddleC(N(4, NoteValue.DFlat)));
        Assert.Equal(2, NoteUtil.GetWholeTonesFromMiddleC(new OctavedNote(NoteValue.E)));
    }
}
