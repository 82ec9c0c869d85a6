/*
 * Keeps an ordered list of child transforms spaced evenly along one local axis and centred on the
 * parent. Each insert or removal reparents the item where needed and recomputes every position.
 */
using UnityEngine;
using System.Collections.Generic;

public class CentredMenu : BehaviourBase
{
	public enum Axis
	{
		X,
		Y,
		Z
	}

	public float spacing;
	public Axis axis;
	
	private List<Transform> items = new List<Transform>();

	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
		
	}
	
	protected override void Update()
	{
		base.Update();
	}

	public Transform[] GetItems()
	{
		return items.ToArray();
	}

	public void AddItem(Transform item)
	{
		InsertItem(items.Count, item);
	}

	public void InsertItem(int index, Transform item)
	{
		items.Insert(index, item);
		item.parent = transform;
		item.localRotation = Quaternion.identity;
		RefreshList();
	}

	public void RemoveItem(Transform item)
	{
		items.Remove(item);
		item.parent = null;
		RefreshList();
	}

	public void RemoveItem(int atIndex)
	{
		items[atIndex].parent = null;
		items.RemoveAt(atIndex);
		RefreshList();
	}

	/// <summary>
	/// Unlike RemoveItem, this leaves the returned item's parent as it was.
	/// </summary>
	public Transform RemoveLastItem()
	{
		var item = items[items.Count - 1];
		items.RemoveAt(items.Count - 1);
		RefreshList();
		return item;
	}

	private void RefreshList()
	{
		for(int i = 0; i < items.Count; i++)
		{
			var pos = Vector3.zero;
			// The axis value indexes the Vector3 component, and the items are centred on zero:
			// three items with spacing 2 land at -2, 0 and 2.
			pos[(int)axis] = spacing * (i - 0.5f * (items.Count - 1));
			items[i].localPosition = pos;
		}
	}
}
