using UnityEngine;

public class BobbleLauncher : BehaviourBase 
{
	public float force;
	public Bobble bobblePrefab;
	public Transform arrow;
	public Transform centreArrowPos;
	public float[] tickAngles;	public float tickTime = 2.0f;	private bool tickUp = true;
	public ColourControl colourControl;
	public ComboControl comboControl;
	public NoteFiller noteFiller;

	public bool preview = false;	public Transform previewLineT;	private Renderer previewLine;	public float comboMinNoiseToLaunch = 50f;
	public ParticleSystem bapParticles;

	private Bobble lastLaunched;
	private Bobble waitingToFire = null;

	private float bobbleWidth;	
	private int curTick;	private float nextTick;
	private Vector3 previewObjPos;

	public bool isFiring {
		get { return lastLaunched && lastLaunched.coord == null; }
	}

	protected override void Awake()
	{
		base.Awake();

		previewObjPos = arrow.WorldToLocalPosition(noteFiller.transform.position);

		previewLine = previewLineT.GetComponentInChildren<Renderer>();
		previewLine.sortingLayerName = "GUI";
		previewLine.sortingOrder = -5;

		bapParticles.renderer.sortingLayerName = "Gameplay";
		bapParticles.renderer.sortingOrder = -1;

		noteFiller.NoteFilled += Fire;
	}

	protected override void Start()
	{
		base.Start();

		bobbleWidth = FindObjectOfType<BobbleGrid>().bobbleWidth;

		foreach (var angle in tickAngles)
		{
			if (Mathf.Abs(angle) > 0.1f)
			{
				var t = (Transform)Instantiate(centreArrowPos);
				t.parent = centreArrowPos.parent;
				t.position = centreArrowPos.position;
				t.Rotate(Vector3.forward, angle);
			}
		}

		if (colourControl.useMic)
		{
			colourControl.noteDetector.NoiseDetected += OnNoiseDetected;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		noteFiller.enabled = true;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		noteFiller.enabled = false;
	}

	protected override void Update()
	{
		base.Update();

		if (waitingToFire
#if DEBUG
			&& Input.GetKeyDown(KeyCode.Space)
#endif
		)
		{
			FireWaitingBobble();
		}
		
		if (!comboControl.comboActivated)
		{
			if (!lastLaunched || lastLaunched.coord != null)
			{
				noteFiller.gameObject.SetActive(true);

				if (noteFiller.filling) 
				{
					nextTick = Time.time + tickTime * 0.5f;
					var ps = new ParticleSystem.Particle[bapParticles.particleCount];
					bapParticles.GetParticles(ps);
					for (int i = 0; i < ps.Length; ++i)
					{
						var p = ps[i];

						var rel = (noteFiller.transform.position - p.position);
						if (rel.sqrMagnitude < 0.1f)
						{
							p.lifetime = -1;
						}
						else
						{
							p.position = Vector3.Lerp(p.position,
								noteFiller.transform.position, Time.deltaTime * 1.5f);
						}
						ps[i] = p;
					}
					bapParticles.SetParticles(ps, ps.Length);
				}
			}
		}
		
		if (Time.time > nextTick)
		{
			if (tickUp)
			{
				if (++curTick == tickAngles.Length)
				{
					curTick -= 2;
					tickUp = false;
				}
			}
			else 
			{
				if (--curTick == -1)
				{
					curTick = 1;
					tickUp = true;
				}
			}

			PointAtTick(curTick);
			nextTick = Time.time + tickTime;
		}

		if (preview)
		{
			float dist;
			var hit = Physics2D.CircleCast(previewLineT.position, bobbleWidth * 0.5f, previewLineT.right);
			if (hit)
			{
				var toPoint = hit.point - (Vector2)previewLineT.position;
				Debug.DrawLine(previewLineT.position, hit.point);
				
				dist = Vector2.Dot(toPoint, previewLineT.right);
			}
			else dist = 4;
			
			previewLineT.SetXScale(dist);
			previewLine.material.SetTextureScale("_MainTex", new Vector2(dist * 4, 1));
		}
		
	}

	public void ColourDown(Bobble.Colour colour)
	{
		DebugExtras.Log("Launcher colour down");
		bapParticles.enableEmission = true;
		noteFiller.ColourDown(colour);
	}

	public void ColourUp(Bobble.Colour colour)
	{
		DebugExtras.Log("Launcher colour up");
		bapParticles.enableEmission = false;
		noteFiller.ColourUp(colour);
	}

	public void SetBobbleWaitingToFire(Bobble toFire)
	{
		DebugExtras.Assert(!waitingToFire);
		toFire.transform.position = noteFiller.transform.position;
		toFire.transform.parent = noteFiller.transform;
		toFire.transform.localRotation = Quaternion.identity;
		waitingToFire = toFire;
	}

	public void FireWaitingBobble()
	{
		DebugExtras.Assert(waitingToFire);
		Fire(waitingToFire);
		waitingToFire.transform.parent = null;
		waitingToFire = null;
	}

	private void Fire(Bobble.Colour colour)
	{
		if (waitingToFire)
		{
			FireWaitingBobble();
		}
		else if (!comboControl.comboActivated)
		{
			DebugExtras.Log("Firing "+colour);
			noteFiller.gameObject.SetActive(false);

			var bobble = (Bobble)Instantiate(bobblePrefab, noteFiller.transform.position, transform.rotation);
			bobble.colour = colour;
			Fire(bobble);
		}
	}

	private void Fire(Bobble bobble)
	{
		float angle = tickAngles[curTick] * Mathf.Deg2Rad;
		Vector2 v = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
		bobble.rigidbody2D.AddForce(force * v, ForceMode2D.Impulse);
		lastLaunched = bobble;
		
		colourControl.ColourLaunched(bobble.colour);
	}

	private void PointAtTick(int tick)
	{
		arrow.localEulerAngles = new Vector3(0, 0, 90 - tickAngles[tick]);
		noteFiller.transform.position = arrow.LocalToWorldPosition(previewObjPos);
	}	

	private void OnNoiseDetected(float volume)
	{
	}
}
