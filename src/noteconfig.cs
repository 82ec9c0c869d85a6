/*
 * Holds two lookups built in OnEnable from serialized arrays. One maps a note type plus rest flag
 * to a name and sprite. The other maps a NoteValue to a display string and letter sprites. The
 * getters throw for keys that are absent, and repeated keys in an array make OnEnable throw.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct NoteInfo {
    public NoteType noteType;
    public bool isRest;

    public NoteInfo(NoteType noteType, bool isRest) {
        this.noteType = noteType;
        this.isRest = isRest;
    }
}

public class NoteConfig : ScriptableObject {

    public NoteDisplayInfo[] _noteValueSprites;

    [System.Serializable]
    public struct NoteDisplayInfo {
        public NoteInfo note;
        public string displayName;
        public Sprite sprite;
    }

    Dictionary<NoteInfo, NoteDisplayInfo> noteValueSprites;

    void OnEnable() {
        noteValueSprites = new Dictionary<NoteInfo, NoteDisplayInfo>();
        if(_noteValueSprites != null)
            foreach(NoteDisplayInfo displayInfo in _noteValueSprites)
                noteValueSprites.Add(displayInfo.note, displayInfo);
        noteValueDisplayInfo = new Dictionary<NoteValue, NoteValueDisplayInfo>();
        if(_noteValueDisplayInfo != null)
            foreach(NoteValueDisplayInfo valueDisplayInfo in _noteValueDisplayInfo)
                noteValueDisplayInfo.Add(valueDisplayInfo.noteValue, valueDisplayInfo);
    }

    public NoteDisplayInfo GetNoteDisplayInfo(NoteInfo forNote) {
        return noteValueSprites[forNote];
    }

    public NoteValueDisplayInfo[] _noteValueDisplayInfo;

    [System.Serializable]
    public struct NoteValueDisplayInfo {
        public NoteValue noteValue;
        public string displayString;
        public Sprite[] letterSprites;
    }

    Dictionary<NoteValue, NoteValueDisplayInfo> noteValueDisplayInfo;

    public NoteValueDisplayInfo GetNoteValueDisplayInfo(NoteValue forNoteValue) {
        return noteValueDisplayInfo[forNoteValue];
    }

}
