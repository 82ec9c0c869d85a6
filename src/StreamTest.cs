/*
 * Start opens an Ogg file under the project's data folder through WWW as a streaming clip. Update
 * assigns and plays it once it is ready.
 */
using UnityEngine;

public class StreamTest : BehaviourBase
{
	AudioClip clip;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();


		WWW www = new WWW("file:///" + Application.dataPath + "/WebPlayerTemplates/Pitch/Audio/PitchMusic/CMaj_1.ogg");

		clip = www.GetAudioClip(false, true);
	}

	protected override void Update()
	{
		base.Update();

		// After the first assignment the clip is no longer null, so Play runs only once.
		if(audio.clip == null && clip.isReadyToPlay)
		{
			audio.clip = clip;
			audio.Play();
		}
	}
}
