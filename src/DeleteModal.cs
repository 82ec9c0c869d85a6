/*
 * Shows a delete confirmation and picks one of two messages by whether the data is backed up.
 * Confirm and cancel clicks are forwarded to the callbacks given to Show. Hide deactivates the
 * modal and drops both callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DeleteModal : BehaviourBase
{
	public GameObject backedUpText;
	public GameObject notBackedUpText;
	public Button cancelButton;
	public Button confirmButton;

	Action confirmCallback;
	Action cancelCallback;
	
	protected override void Awake()
	{
		base.Awake();
		confirmButton.onClick.AddListener(OnConfirm);
		cancelButton.onClick.AddListener(OnCancel);
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void Update()
	{
		base.Update();
	}
	
	public void Show(bool isBackedUp, Action confirmCallback, Action cancelCallback)
	{
		backedUpText.SetActive(isBackedUp);
		notBackedUpText.SetActive(!isBackedUp);
		gameObject.SetActive(true);
		this.confirmCallback = confirmCallback;
		this.cancelCallback = cancelCallback;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		confirmCallback = null;
		cancelCallback = null;
	}

	private void OnConfirm()
	{
		// Callbacks run only while the modal is active. Neither button hides it, so the callback
		// must call Hide itself.
		if(gameObject.activeSelf)
		{
			if(confirmCallback != null) confirmCallback();
		}
	}

	private void OnCancel()
	{
		if(gameObject.activeSelf)
		{
			if(cancelCallback != null) cancelCallback();
		}
	}
}
