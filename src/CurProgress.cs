/*
 * Fills a progress panel: the score with digit grouping, star images coloured by how many are
 * earned (or the star row hidden), and optionally each star's target score.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurProgress : BehaviourBase
{
	public Text scoreText;
	public RectTransform starRoot;

	public Color earnedColour;
	public Color unEarnedColour;

	public GameObject starTargetsRoot;
	public Text[] starTargetScores;

	public void ShowProgress(	int curScore, 
	                         	bool showStars, int earnedStars,
	                       		bool showStarTargets = false, int[] starScoreTargets = null
	                         	)
	{
		scoreText.text = curScore.ToString("N0");

		if (showStars)
		{
			int i = 0;
			// Children are coloured in order: with three star images and earnedStars 2, the first
			// two get earnedColour and the third unEarnedColour.
			foreach (var star in starRoot)
			{
				((Transform)star).GetComponent<Image>().color = i < earnedStars ? earnedColour : unEarnedColour;
				i++;
			}
		}
		else
		{
			starRoot.gameObject.SetActive(false);
		}

		starTargetsRoot.SetActive(showStarTargets);
		if (showStarTargets)
		{
			for (int i = 0; i < starScoreTargets.Length; ++i)
			{
				starTargetScores[i].text = starScoreTargets[i].ToString();
			}
		}
	}
}
