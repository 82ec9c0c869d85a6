using UnityEngine;
using UnityEngine.UI;

#if DEBUG
using UnityEngine.Assertions;
#endif

public class UnitButton : BehaviourBase
{
    public Text titleLabel;
    public Text typeLabel;
    public Image tick;
    public RectTransform starList;
    public Image starPrefab;

    public Color unEarnedStar;
    public Color earnedStar;

    public void ShowUnit(string title, string type, int starsEarned, int totalStars, bool isComplete)
    {
        typeLabel.text = type.GetDisplayString();
        titleLabel.text = title.GetDisplayString();
        for (int i = 0; i < totalStars; i++)
        {
            Image star = (Image)Instantiate(starPrefab, starList.position, starList.rotation);
            star.transform.SetParent(starList, false);
            if (i < starsEarned)
            {
                star.color = earnedStar;
            }
            else
            {
                star.color = unEarnedStar;
            }
        }
        tick.enabled = isComplete;
    }

}
