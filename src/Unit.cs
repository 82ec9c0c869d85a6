/*
 * Abstract ScriptableObject base for content units; each unit has an id and maxStars and maps a
 * score to stars.
 */
using System;
using UnityEngine;
using FullSerializer;

[Serializable]
public abstract class Unit : ScriptableObject {
  [UniqueIdentifier]
  public String id;
  public int maxStars;

  public abstract int GetStarsEarned(int forScore);

  private void OnEnable() {
  }
}
