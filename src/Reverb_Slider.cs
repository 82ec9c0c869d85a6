/*
 * Maps a 0 to 100 UI slider onto the 0 to 1 room size of the FreeverbDelay on the main camera and
 * reports each move through ReverbChanged. Values under 1 count as muted and disable the filter,
 * and the mute buttons remember the last value so unmuting restores it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Reverb_Slider : MonoBehaviour {

	public event Action<float> ReverbChanged;
	/// <summary>
	/// Reads 0 while muted; a value set while muted is held in lastVolume until unmute.
	/// </summary>
	public float reverb
	{
		get
		{
			return 
			isMuted ? 
				0 : 
				slider.value / 100f;
		}
		set
		{
			if (isMuted)
				lastVolume = value * 100;
			else
				slider.value = value * 100;
		}
	}

	
	public Button muteButton;
	public Button unMuteButton;
	bool isMuted;
	
	float lastVolume;
	FreeverbDelay reverb_filter;
	Slider slider;

	void Awake()
	{	
		slider = GetComponent<Slider>();
		slider.onValueChanged.AddListener(SliderMoved);
		
		muteButton.onClick.AddListener(muteOrUnmuteTrack);
		unMuteButton.onClick.AddListener(muteOrUnmuteTrack);

		reverb_filter = Camera.main.GetComponent<FreeverbDelay>();
		reverb_filter.enabled = true;
		reverb_filter.roomSize = 0.5f;
	}

	/// <summary>
	/// Any move first unmutes, then a value below 1 mutes again: a value of 0.5 leaves the filter
	/// off, while ReverbChanged still reports 0.005.
	/// </summary>
	void SliderMoved(float _value)
	{
		if(isMuted)
		{
			isMuted = false;
			reverb_filter.enabled = true;
			switchMute();
		}

		if(_value < 1)
		{
			isMuted = true;
			reverb_filter.enabled = false;
			switchMute();
		}

		reverb_filter.roomSize = _value / 100f;
		if (ReverbChanged != null)
			ReverbChanged(_value /100f);
	}

	/// <summary>
	/// Setting slider.value here fires SliderMoved, which applies the mute rule again, so restoring
	/// a last value under 1 mutes once more.
	/// </summary>
	void muteOrUnmuteTrack()
	{
		if(isMuted)
		{
			isMuted = false;
			slider.value = lastVolume;
			reverb_filter.enabled = true;
		}
		else
		{
			isMuted = true;
			lastVolume = slider.value;
			reverb_filter.enabled = false;
			slider.value = 0;
		}
		switchMute();
	}

	void switchMute()
	{
		muteButton.gameObject.SetActive(!isMuted);
		unMuteButton.gameObject.SetActive(isMuted);
	}
}
