/*
 * Show sets the text, passed through GetDisplayString and defaulting to a loading message, and
 * activates the screen. Hide deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : BehaviourBase
{
	public Text loadingText;
	
	public void Show()
	{
		Show("loading...");
	}

	public void Show(string loadText)
	{
		loadingText.text = loadText.GetDisplayString();
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
