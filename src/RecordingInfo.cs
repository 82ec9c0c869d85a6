using System;
using System.Collections.Generic;
using UnityEngine;

public class RecordingInfo {
  private const string RecordClipRoot = "recordings/";

  [NonSerialized]
  public AudioClip clip;
  public readonly String tuneID;
  // split the sounds like this (to record at different levels) because:
  // 1) they can be adjusted by players level relative to music,
  // 2) we can do something like... 'record harmon' at some later point
  // 3) also means I don't need to create a new sound! The SampleSound is already there to record from.
  public readonly Dictionary<RecordingPart, float> levels;
  // Extra detail used to make the most of live playback capabilities:
  public float playerLevel;
  public DrumStyle drumStyle;
  public float reverb;

  public RecordingInfo(String tuneUnitID, float playerLevel, DrumStyle style, float reverb) {
    this.tuneID = tuneUnitID;
    // The player level is clamped to 0..1. Reverb is stored as given.
    this.playerLevel = Mathf.Clamp01(playerLevel);
    this.drumStyle = style;
    this.reverb = reverb;

    levels = new Dictionary<RecordingPart, float>();
  }

  public void AddRecordedPartInfo(RecordingPart part, float level) {
    level = Mathf.Clamp01(level);
    // Recording a part again overwrites its earlier level instead of throwing.
    if (!levels.TryAdd(part, level)) {
      levels[part] = level;
    }
  }

  public void Save() {
    // The relative path must match the one Load builds under persistentDataPath, or saved
    // recordings can't be found.
    bool success = SavWav.Save(RecordClipRoot + tuneID + ".wav", this.clip);
    if (!success)
      DebugExtras.LogError("Couldn't save recording " + tuneID);
  }

  // Recordings are now saved in:
  //  - editor: ~/Library/ApplicationSupport
  //  - device: /var/mobile/Containers/Data/Application/<app-guid>/Library/NoCloud
  //  - (all of which are going to change, *so don't change this value!*)
  public WWW Load() {
    String filePath = "file://" + Application.persistentDataPath + "/" + RecordClipRoot + tuneID + ".wav";
    // encode spaces, hashes, etc -- or we won't be able to use these URLs in a WWW object
    filePath = Uri.EscapeUriString(filePath);
    WWW www = new WWW(filePath);
    Debug.Log("CHFO: Memory leak fix: WWW Load()");
    // Destroys the previous clip first so repeated loads don't pile up AudioClips in memory.
    if (clip)
      UnityEngine.Object.Destroy(clip);
    clip = www.GetAudioClip(false, false);
    // The WWW is returned so the caller can track the download that feeds this clip.
    return www;
  }
}
