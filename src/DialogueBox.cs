/*
 * A dialogue that activates on Show. Hide deactivates it and then raises Hiding, and the confirm
 * button is hooked to Hide in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogueBox : BehaviourBase
{
	public Button confirmButton;

	public event Action Hiding;

	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
		confirmButton.onClick.AddListener(Hide);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		if(Hiding != null) Hiding();
	}
}
