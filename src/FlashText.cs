/*
 * Makes a UI Text flash: each cycle fades its colour from flashColour back to the colour it had in
 * Awake, eased over timePerFlash seconds. StartFlashing and StopFlashing run the loop on one
 * coroutine, and the flag keeps it from starting twice.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FlashText : BehaviourBase
{
	public float timePerFlash = 0.8f;
	public Color flashColour;

	Text text;
	Color startColour;

	bool flashing = false;

	Coroutine flashCoroutine;

	protected override void Awake()
	{
		base.Awake();

		text = GetComponent<Text>();
		// The colour captured here is where every fade ends.
		startColour = text.color;
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
	}

	public void StartFlashing()
	{
		if(!flashing)
		{
			flashing = true;
			flashCoroutine = StartCoroutine(Flash());
		}
	}

	public void StopFlashing()
	{
		if(flashing)
		{
			flashing = false;
			// The colour is not reset here, so the text may keep a colour partway through a fade.
			StopCoroutine(flashCoroutine);
		}
	}

	IEnumerator Flash()
	{
		while(flashing)
		{
			yield return StartCoroutine(LerpFunctionRealTime(timePerFlash, lerp => {
				text.color = Color.Lerp(flashColour, startColour, lerp);
			}, MathUtils.Easer.Equations.QuadEaseOut));
		}
	}
}
