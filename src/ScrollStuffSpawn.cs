/*
 * Scatters randomly chosen sprites along a Scroller layer. Start fills distanceToPreSpawn worth of
 * x-offset with sprites at random gaps. After that, Update spawns one at the spawner's position
 * each time the layer's scroll distance moves past the next random threshold. Every sprite is
 * parented to the spawner and registered with Scroller, which moves it and may destroy it.
 */
using UnityEngine;

public class ScrollStuffSpawn : BehaviourBase
{
	public int scrollLayer = 0;
	public Sprite[] sprites;
	public Color spriteColor = Color.white;
	public string spriteSortingLayer = "";
	public int spriteSortingOffset = 0;

	private float nextSpawn = 0;

	public float distanceToPreSpawn;
	[MinMaxRange(0.1f, 20)]
	public MinMaxRangeFloat spawnDistRange;
	[MinMaxRange(-5, 5)]
	public MinMaxRangeFloat spawnYPosRange;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		if(distanceToPreSpawn > 0)
		{
			// Steps from the pre-spawn distance toward zero: 10 with gaps of 3, 4 and 4 spawns at
			// offsets 10, 7 and 3, then stops at -1. A value of 0 spawns nothing in either branch.
			while(distanceToPreSpawn > 0)
			{
				SpawnThing(distanceToPreSpawn);
				distanceToPreSpawn -= spawnDistRange.GetRandomValue();
			}
		}
		else
		{
			// Mirror of the positive case for negative offsets; the loop stops once the value
			// reaches zero or more.
			while(distanceToPreSpawn < 0)
			{
				SpawnThing(distanceToPreSpawn);
				distanceToPreSpawn += spawnDistRange.GetRandomValue();
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		float scrollDist = Scroller.GetLayerScrollDist(scrollLayer);
		// The absolute value lets layers that scroll in either direction trigger spawns; since
		// nextSpawn starts at 0, the first spawn comes as soon as the layer moves.
		if(Mathf.Abs(scrollDist) > nextSpawn)
		{
			SpawnThing();
			// The next threshold is measured from the current distance, so the spacing follows
			// spawnDistRange whatever the frame timing.
			nextSpawn = Mathf.Abs(scrollDist) + spawnDistRange.GetRandomValue();
		}
	}

	public void SpawnThing(float distance = 0)
	{
		// distance shifts x relative to the spawner; the default 0 spawns right at it.
		Vector3 spawnPos = transform.position;
		spawnPos.x += distance;
		spawnPos.y += spawnYPosRange.GetRandomValue();
		
		SpriteRenderer newObject = new GameObject("Sprite").AddComponent<SpriteRenderer>();
		newObject.transform.position = spawnPos;
		newObject.transform.parent = transform;
		newObject.sortingLayerName = spriteSortingLayer;
		newObject.sortingOrder = spriteSortingOffset;
		newObject.color = spriteColor;
		
		// About half of the spawns get SetXScale(-1).
		if(Random.value > 0.5f)
		{
			newObject.transform.SetXScale(-1);
		}
		
		newObject.sprite = sprites.RandomElement();
		// From here on, Scroller moves the sprite with its layer.
		Scroller.AddScrollObject(newObject.transform, scrollLayer);
	}
}
