/*
 * Plays background music by playing a clip once and crossfading it into a fresh copy of itself
 * shortly before it ends. PlayMusic gets a clip through LoadClip and adds an empty AudioSource.
 * Update then assigns the clip once it can play, and drives each crossfade by swapping curSource
 * and nextSource. The volume field is the master level that Update writes into the sources every
 * frame, so FadeOut's lerp of volume is heard until Stop destroys both sources.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundAudio : BehaviourBase
{
	public enum Key
	{
		BbMaj,
		CMaj,
		EbMaj,
		FMaj,
		GMaj,
		CMin,
		DMin,
		EbMin,
		FMin,
		NONE
	}

	[System.Serializable]
	public struct Pad
	{
		public Key key;
		public string[] clipFileNames;
		[HideInInspector]
		public AudioClip[] gameClips;
	}
	
	public Pad[] _pads;
	public float crossfadeTime = 0f;

	/// <summary>
	/// Static, so all instances share it, and only the first Awake that finds it empty fills it.
	/// Adding a second pad with a key already present throws from Dictionary.Add. LoadClip writes
	/// loaded clips back here, so later plays reuse them.
	/// </summary>
	static Dictionary<Key, Pad> pads = new Dictionary<Key, Pad>();
	Key curKey;

	AudioClip pad;
	AudioSource curSource;
	AudioSource nextSource;
	float startCrossFade;
	public float volume = 1;


	protected override void Awake()
	{
		base.Awake();

		if (pads.Count == 0)
			foreach (Pad p in _pads)
				pads.Add(p.key, p);
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
	}
	
	// Update is called once per frame
	protected override void Update ()
	{
		base.Update();

		if (curSource)
		{
			if (curSource.clip)
			{
				if (Time.time > startCrossFade)
				{
					// With crossfadeTime 0 this divides a positive time by zero and gives
					// infinity, so the else branch swaps the sources at once with no fade.
					float crossFadeProgress = (Time.time - startCrossFade) / crossfadeTime;
					if (crossFadeProgress < 1)
					{
						if (!nextSource)
						{
							nextSource = gameObject.AddComponent<AudioSource>();
							nextSource.clip = pad;
							nextSource.volume = 0;
							nextSource.Play ();
						}

						curSource.volume = volume * (1-crossFadeProgress);
						nextSource.volume = volume * crossFadeProgress;

					}
					else
					{
						//Switch sources
						if (!nextSource) { nextSource = gameObject.AddComponent<AudioSource>(); nextSource.clip = pad; nextSource.Play(); }
						Destroy (curSource);
						curSource = nextSource;
						nextSource = null;

						// The new source started crossfadeTime ago, so subtracting crossfadeTime
						// twice puts the next fade crossfadeTime before this copy ends. With a 60
						// s clip and a 5 s fade, the first fade starts at 55 s, the swap happens
						// at 60 s and the next fade starts at 110 s.
						startCrossFade = Time.time + pad.length - crossfadeTime * 2f;

					}
				}
				else
					curSource.volume = volume;
			}
			else if (pad.isReadyToPlay)
			{
				curSource.clip = pad;
				curSource.loop = false;
				startCrossFade = Time.time + pad.length - crossfadeTime;

				curSource.Play();
				DebugExtras.Log("Streamed clip ");
			}
			else
				DebugExtras.Log("Still loading pad");
		}
	}

	public void PlayMusic()
	{
		Key key = Key.NONE;

		// Cancels any running FadeOut, so its completion callback cannot call Stop on the music
		// that is starting now.
		StopAllCoroutines();

		volume = 1;

		//Check if it's changing
		if (curSource == null || key != curKey)
		{
			pad = LoadClip(key);

			curSource = gameObject.AddComponent<AudioSource>();
			DebugExtras.Log("Added source");
			curKey = key;
		}
	}

	/// <summary>
	/// Fade out over 1 second
	/// </summary>
	public void FadeOut()
	{
		StartCoroutine(LerpValue(volume,0,1,(float v) => {volume = v;}, () => { Stop(); }, false, MathUtils.Easer.Equations.Linear)); 
	}

	public void Stop()
	{
		if (curSource)
			Destroy (curSource);
		if (nextSource)
			Destroy (nextSource);
	}

	static AudioClip LoadClip(Key inKey)
	{
		// Pad is a struct, so the edits below change a copy; the store back into pads after
		// loading keeps a newly created gameClips array.
		Pad pad = pads[inKey];
		if (pad.gameClips == null || pad.gameClips.Length == 0)
		{
			pad.gameClips = new AudioClip[pad.clipFileNames.Length];
		}

		//Choose random file
		int i = Random.Range(0,pad.gameClips.Length);
		AudioClip clip = pad.gameClips[i];
		string dataExt = ".mp3";

		//Load if not already
		if (!clip)
		{
			string fName = pad.clipFileNames[i];
			clip = Resources.Load<AudioClip>(fName);
			
			if (!clip)
			{
				//Check for download version
				string downloadFileName = Application.dataPath + "/Audio/PitchMusic/" + fName + dataExt;
				DebugExtras.Log(downloadFileName);

				WWW www = new WWW("file://" + downloadFileName);
				DebugExtras.Log(www.url);
				clip = www.GetAudioClip(false, false ); //has to be false to enable streaming
			}
			
			pad.gameClips[i] = clip;
			pads[inKey] = pad;
		}

		return clip;
	}

}
