/*
 * Fills one mission list entry with a name, a star count and a tick when complete. The background
 * colour is chosen with completed taking priority over available, and available over locked.
 */
using UnityEngine.UI;
using UnityEngine;

public class MissionButton : BehaviourBase
{
    public Text nameLabel;
    public Text starsLabel;
    public Image tick;
    public Image bg;

    public Color completedMissionColour;
    public Color curMissionColour;
    public Color lockedMissionColour;

    public void ShowMission(string name, int starsEarned, int totalStars, bool isComplete, bool isAvailable = true)
    {
        nameLabel.text = name;
        starsLabel.text = starsEarned.ToString();
        // The star count turns the completed colour once starsEarned reaches totalStars, for
        // example 3 of 3.
        starsLabel.color = starsEarned < totalStars ? curMissionColour : completedMissionColour;

        tick.enabled = isComplete;

        if(isComplete)
        {
            bg.color = completedMissionColour;
        }
        else if(isAvailable)
        {
            bg.color = curMissionColour;
        }
        else
        {
            bg.color = lockedMissionColour;
        }
    }
}
