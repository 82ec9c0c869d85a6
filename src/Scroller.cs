/*
 * One scene-wide scroller that moves registered transforms along x, grouped by layer. Each frame
 * it adds baseSpeed × baseSpeedMultiplier × deltaTime to the base distance. Each layer then
 * multiplies that amount by its own factor, moves its objects by the result and adds it to that
 * layer's total distance, which spawners read. The static properties forward to fields on the
 * instance. scrollLayers and baseSpeedMultiplier are static and set up in Awake, so Awake must run
 * before AddScrollObject or GetLayerScrollDist is called. When useKillDist is set, objects that
 * move past killDist are removed and destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Scroller : StaticBehaviour<Scroller>
{
	public float _baseSpeed;
	/// <summary>
	/// The array length sets the number of layers, indexed from 0.
	/// </summary>
	public float[] layerSpeedMultipliers;
	public bool _useKillDist;
	public float _killDist = -20;

	public static float baseSpeed
	{
		get {return instance._baseSpeed;}
		set {instance._baseSpeed = value;}
	}

	/// <summary>
	/// Total base distance, before layer multipliers, since Awake; it includes jumps made by
	/// SetScrollDist.
	/// </summary>
	public static float baseScrollDist
	{
		get;
		private set;
	}

	public static bool useKillDist
	{
		get {return instance._useKillDist;}
		set {instance._useKillDist = value;}
	}

	public static float killDist
	{
		get {return instance._killDist;}
		set {instance._killDist = value;}
	}

	private static ScrollLayer[] scrollLayers;
	/// <summary>
	/// Reset to 1 in Awake; it scales Update motion and GetLayerScrollSpeed but not SetScrollDist
	/// jumps.
	/// </summary>
	private static float baseSpeedMultiplier;

	/// <summary>
	/// A struct held in an array, so it is changed through scrollLayers[i] in place; changing a
	/// local copy would leave the array untouched.
	/// </summary>
	private struct ScrollLayer
	{
		public List<Transform> scrollObjects;
		public float scrollDist;
	}

	protected override void Awake()
	{
		base.Awake();

		baseSpeedMultiplier = 1;
		baseScrollDist = 0;

		scrollLayers = new ScrollLayer[layerSpeedMultipliers.Length];

		for(int scr = 0; scr < scrollLayers.Length; scr++)
		{
			scrollLayers[scr].scrollObjects = new List<Transform>();
		}
	}

	protected override void Update()
	{
		base.Update();

		// baseSpeed 2, multiplier 1 and deltaTime 0.5 give 1 unit; a layer with a factor of 0.5
		// then moves 0.5.
		float deltaPosition = baseSpeed*baseSpeedMultiplier*Time.deltaTime;
		ScrollObjectDistance(deltaPosition);

		baseScrollDist += deltaPosition;
	}

	public static void SetScrollDist(float newScrollDist)
	{
		// The jump is applied as a difference so objects and layer totals stay consistent: going
		// from 10 to 4 moves each layer by -6 times its factor.
		float deltaLoc = newScrollDist-baseScrollDist;
		ScrollObjectDistance(deltaLoc);

		baseScrollDist = newScrollDist;
	}

	public static float GetLayerScrollDist(int layer)
	{
		return scrollLayers[layer].scrollDist;
	}

	public static float GetLayerScrollSpeedMultiplier(int layer)
	{
		if(layer >= instance.layerSpeedMultipliers.Length)
		{
			DebugExtras.LogWarning("Can't get speed for layer: " + layer);
			// -1 marks an index that is too high; negative indices are not checked.
			return -1;
		}

		return instance.layerSpeedMultipliers[layer];
	}

	public static void SetScrollSpeedMultiplier(float speed)
	{
        baseSpeedMultiplier = speed;
	}

	public static float GetLayerScrollSpeed(int layer)
	{
        return instance.layerSpeedMultipliers[layer] * baseSpeed * baseSpeedMultiplier;
	}

	public static void Stop()
	{
		// Disabling stops Update, so automatic scrolling halts; SetScrollDist still moves objects.
		instance.enabled = false;
	}

	public static void AddScrollObject(Transform scrollObject, int toLayer)
	{
		if(toLayer >= instance.layerSpeedMultipliers.Length)
		{
			DebugExtras.LogError("Tried to put " + scrollObject.name + " on undefined scroll layer: " + toLayer);
			// After logging, an index that is too high is clamped to the last layer.
			toLayer = instance.layerSpeedMultipliers.Length - 1;
		}

		scrollLayers[toLayer].scrollObjects.Add(scrollObject);
	}

	private static void ScrollObjectDistance(float baseDistance)
	{
		// One list is reused for every layer and cleared each time.
		List<Transform> objectsToRemove = new List<Transform>();
		for(int layer = 0; layer < scrollLayers.Length; layer++)
		{
			objectsToRemove.Clear();

			float distance = baseDistance * instance.layerSpeedMultipliers[layer];
			scrollLayers[layer].scrollDist += distance;

			foreach(Transform scrollObject in scrollLayers[layer].scrollObjects)
			{
				// Destroyed transforms stay in the list and are skipped here.
				if(scrollObject != null)
				{
					scrollObject.Translate(distance, 0, 0);
					if(useKillDist)
					{
						// This runs after the move and tests only world x below killDist.
						if(scrollObject.position.x < killDist)
						{
							objectsToRemove.Add(scrollObject);
						}
					}
				}
			}

			// Removal waits for a second loop because changing a List during its foreach throws.
			foreach(Transform oldObject in objectsToRemove)
			{
				scrollLayers[layer].scrollObjects.Remove(oldObject);
				Destroy(oldObject.gameObject);
			}
		}
	}
}
