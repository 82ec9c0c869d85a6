/*
 * Wires the credits, privacy and contact buttons in Awake, after the base setup, to show their
 * matching dialogue boxes. It also logs when the screen is enabled or disabled. Closing each
 * dialogue is left to the dialogue itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class AboutScreen : MenuScreen
{
	public Button creditsButton;
	public Button privacyButton;
	public Button contactButton;

	public DialogueBox creditsDialogue;
	public DialogueBox privacyDialogue;
	public DialogueBox contactDialogue;

	protected override void Awake()
	{
		base.Awake();
		creditsButton.onClick.AddListener(creditsDialogue.Show);
		privacyButton.onClick.AddListener(privacyDialogue.Show);
		contactButton.onClick.AddListener(contactDialogue.Show);
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void Update()
	{
		base.Update();
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		Debug.Log("Credits/contacts screen started");
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		Debug.Log("Credits/contacts screen completed");
	}
}
