/*
 * Places child transforms in a grid of targSize items per row or per column, filling rightwards or
 * downwards. Each insert or removal recomputes every local position from the item's index.
 */
using UnityEngine;
using System.Collections.Generic;

public class Grid : BehaviourBase
{
	public enum Direction
	{
		Right,
		Down
	}

	public int targSize = 3;
	public float rightSpacing;
	public float downSpacing;
	public Direction fillDirection;
	
	private List<Transform> items = new List<Transform>();
	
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
	
	public Transform RemoveItem(int atIndex)
	{
		var item = items[atIndex];
		items.RemoveAt(atIndex);
		RefreshList();
		item.parent = null;
		return item;
	}
	
	public Transform RemoveLastItem()
	{
		return RemoveItem(items.Count - 1);
	}

	public void Clear()
	{
		// Only empties the list; the transforms stay parented and where they were.
		items.Clear();
	}
	
	private void RefreshList()
	{
		for(int i = 0; i < items.Count; i++)
		{
			// With targSize 3, index 4 gives target 1 and other 1, so either direction places it
			// one rightSpacing right and one downSpacing down.
			var target = i % targSize;
			var other = i / targSize;
			items[i].localPosition = new Vector3((fillDirection == Direction.Right ? target : other) * rightSpacing, (fillDirection == Direction.Down ? target : other) * -downSpacing, 0f);
		}
	}
}
