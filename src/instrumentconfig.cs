/*
 * Builds a lookup from each instrument to its display name, transposition and clef: OnEnable
 * copies the serialized array into a dictionary, and GetInfo reads it, throwing if the instrument
 * has no entry or if the array repeats one.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstrumentConfig : ScriptableObject {

    public InstrumentInfo[] _instruments;

    Dictionary<Instrument, InstrumentInfo> instruments;

    void OnEnable() {
        instruments = new Dictionary<Instrument, InstrumentInfo>();
        if(_instruments != null)
            foreach(InstrumentInfo instrumentInfo in _instruments)
                instruments.Add(instrumentInfo.instrument, instrumentInfo);
    }

    public InstrumentInfo GetInfo(Instrument forInstrument) {
        return instruments[forInstrument];
    }

    [System.Serializable]
    public struct InstrumentInfo {
        public Instrument instrument;
        public string displayName;
        public int transposeSemitones;
        public Clef clef;
    }

}
