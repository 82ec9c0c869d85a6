using UnityEngine;
using UnityEngine.UI;

public class PhraseScore : BehaviourBase
{
	public Text phraseTitle;
	public Text score;
	public Text livesLeftText;

	public RectTransform livesRect;
	public Sprite remainingLifeSprite;
	public Sprite usedLifeSprite;

	public void ShowPhraseScore(int phraseNum, int livesLeft, int scoreBonus = 0)
	{
		phraseTitle.text = "phrase " + phraseNum;

		// A negative lives count marks a phrase that was never finished, so it shows as incomplete
		// with no lives or score.
		if (livesLeft < 0)
		{
			livesLeftText.text = "INCOMPLETE";

			score.text = string.Empty;

			livesRect.gameObject.SetActive(false);

			// fade the object so the player knows it's a no-go
			GetComponent<Image>().color = Color.white * 0.8f;
		}
		else
		{
			// show how many are left, using red/blue lives
			for (int i = 0; i < livesRect.childCount; ++i)
			{
				// Children up to livesLeft show remaining lives and the rest show used ones, e.g.
				// 2 left of 3 gives two remaining and one used.
				livesRect.GetChild(i).GetComponent<Image>().sprite = i < livesLeft ? remainingLifeSprite : usedLifeSprite;
			}
			
			score.text = "+" + scoreBonus;
		}

		// only show score if it actually contributes any
		if (scoreBonus == 0)
		{
			score.gameObject.SetActive(false);
		}	
	}
}
