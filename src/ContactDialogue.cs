/*
 * Adds handlers to the site and email buttons that open fixed web and mailto links through
 * Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContactDialogue : DialogueBox
{
	public Button siteButton;
	public Button emailButton;

	protected override void Awake()
	{
		base.Awake();
		siteButton.onClick.AddListener(()=> Application.OpenURL("http://www.studio.example/index.php#sec_about"));
		emailButton.onClick.AddListener(()=> Application.OpenURL("mailto:info@studio.example"));
	}
}
