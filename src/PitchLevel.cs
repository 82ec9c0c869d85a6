using System;

/// <summary>
/// One pitch game level, shared by whatever loads it; practice settings go on a Copy.
/// </summary>
[Serializable]
public class PitchLevel
{
    public string intro;
    public OctavedNote[] notes;
    public OctavedNote[] newNotes;
    public bool careAboutOctaves;
    public bool showStaves;
    public Bobble.Colour[] powerupBobbles;
    public Bobble.Colour newPowerup;

    public PitchLevel Copy() { return (PitchLevel)MemberwiseClone(); }
}
