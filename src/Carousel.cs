/*
 * Lays out a row of UI items by anchor position, with showingAtOnce slots spread evenly across the
 * parent and one off-screen slot on each side. Adding, removing or clearing snaps every item to
 * its slot. The arrow buttons rotate the linked list by one and animate each item to its new slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Carousel : BehaviourBase
{
	public Button leftButton;
	public Button rightButton;
	public int showingAtOnce = 3;
	public float scrollTime = 0.5f;

	private LinkedList<RectTransform> items = new LinkedList<RectTransform>();

	protected override void Awake()
	{
		base.Awake();

		leftButton.onClick.AddListener(OnLeftButton);
		leftButton.gameObject.SetActive(false);
		rightButton.onClick.AddListener(OnRightButton);
		rightButton.gameObject.SetActive(false);
	}
	
	protected override void Start()
	{
		base.Start();
		
	}
	
	protected override void Update()
	{
		base.Update();
	}

	public IEnumerable<RectTransform> itemList
	{
		get { foreach(var item in items) yield return item;}
	}

	public void AddItem(RectTransform item)
	{
		// Nothing is reparented or moved unless AddUnique reports that the item was added.
		if(items.AddUnique(item))
		{
			item.SetParent(transform, false);
			item.localPosition = Vector3.zero;
			Reposition();
		}
	}

	public void RemoveItem(RectTransform item)
	{
		if(items.Remove(item))
		{
			Reposition();
		}
	}

	public void Clear()
	{
		items.Clear();
		Reposition();
	}

	private void Reposition()
	{
		// Scrolling needs at least one item beyond the visible slots, so the arrows are hidden
		// otherwise.
		if(items.Count <= showingAtOnce)
		{
			leftButton.gameObject.SetActive(false);
			rightButton.gameObject.SetActive(false);
		}
		else
		{
			leftButton.gameObject.SetActive(true);
			rightButton.gameObject.SetActive(true);


		}

		int showCounter = 0;
		foreach(var item in items)
		{
			SetPos(item, GetLocalPos(showCounter));
			showCounter++;
		}
	}

	private Vector2 GetLocalPos(int forIndex)
	{
		// Visible items sit at slot centres in anchor space. With showingAtOnce 3, index 1 gives x
		// = 1.5 / 3 = 0.5, index -1 gives -1/3, and index 3 or more gives 4/3.
		if(forIndex < 0) return new Vector2(-1f / showingAtOnce, 0f);
		if(forIndex < showingAtOnce) return new Vector2((forIndex + 0.5f) / showingAtOnce, 0f);	
		return new Vector2(1f + 1f / showingAtOnce, 0f);	
	}

	private void Reenable()
	{
		leftButton.enabled = rightButton.enabled = true;
	}

	private void OnLeftButton()
	{
		//pop out on right and enable anim to swing back into place
		var popTarget = items.First;
		for(int i = 0; i < showingAtOnce; i++) popTarget = popTarget.Next;
		{
			var popTransform = popTarget.Value;
			SetPos(popTransform, GetLocalPos(showingAtOnce));
		}

		// Each item is snapped to its current slot and eased one slot left, so the first item ends
		// off-screen left. The list is then rotated to match.
		int counter = -1;
		foreach(var item in items)
		{
			SetPos(item, GetLocalPos(counter + 1));
			var itemToMove = item;
			StartCoroutine(LerpVector(item.anchorMin, GetLocalPos(counter), scrollTime, (v) => SetPos(itemToMove, v), null, false, MathUtils.Easer.Equations.CubicEaseOut));
			counter++;
		}

		items.AddLast(items.First.Value);
		items.RemoveFirst();
		
		leftButton.enabled = rightButton.enabled = false;
		// The buttons stay inert until the animation ends. Reenable is called by name, so renaming
		// it breaks this.
		Invoke("Reenable", scrollTime);
	}

	private void OnRightButton()
	{
		// The last item becomes first and starts off-screen left. Every item then eases from where
		// it is to its new slot.
		items.AddFirst(items.Last.Value);
		items.RemoveLast();
		SetPos(items.First.Value, GetLocalPos(-1));

		int showCounter = 0;
		foreach(var item in items)
		{
			var targ = GetLocalPos(showCounter);
			var itemToMove = item;
			StartCoroutine(LerpVector(item.anchorMin, targ, scrollTime, (v) => SetPos(itemToMove, v), null, false, MathUtils.Easer.Equations.CubicEaseOut));
			showCounter++;
		}
		leftButton.enabled = rightButton.enabled = false;
		Invoke("Reenable", scrollTime);
	}

	private static void SetPos(RectTransform transform, Vector2 anchorPos)
	{
		transform.anchorMin = transform.anchorMax = anchorPos;
		transform.anchoredPosition = Vector2.zero;
	}
}
