/*
 * Gives the attached SpriteRenderer a random sprite from the array at Start and whenever Shuffle
 * is called.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class ShuffleSprite : BehaviourBase
{
	public Sprite[] sprites;

	protected override void Start()
	{
		base.Start();
		Shuffle();
	}

	public void Shuffle()
	{
		GetComponent<SpriteRenderer>().sprite = sprites.RandomElement();
	}
}
