using System;

/// <summary>
/// One pitch game level. A class, so practice settings written to a unit's level stay on it.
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
}
