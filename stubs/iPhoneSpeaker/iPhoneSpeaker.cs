// Stand-in for the iOS plug-in that routes audio to the loudspeaker: there is no device, so it does
// nothing.
public static class iPhoneSpeaker
{
    public static void ForceToSpeaker()
    {
    }
}
