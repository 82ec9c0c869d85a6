/*
 * Fills one video entry with its number, its title as given by GetDisplayString, and a tick shown
 * only when watched.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoButton : BehaviourBase
{
    public Text indexText;
    public Text titleText;
    public Image watchedTick;

    [HideInInspector]
    public VideoUnit videoUnit;

    public void ShowVideo(int index, string title, bool watched)
    {
        indexText.text = index.ToString();
        titleText.text = title.GetDisplayString();
        watchedTick.enabled = watched;
    }
}
