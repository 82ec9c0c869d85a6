/*
 * Links a UI slider running from 0 to 100 to the volume of the AudioSource on the parent object,
 * with mute and unmute buttons of which only one is active at a time. Moving the slider sets the
 * audio volume to value/100 and raises VolumeChanged. Muting stores the slider value in lastVolume
 * and drops the slider to 0.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class Insturment_Slider : MonoBehaviour {
    public Button muteButton;
    public Button unMuteButton;
    private bool isMuted;
    private float lastVolume;

    private Slider slider;

    public float volume {
        get { 
             // While muted this reports 0 whatever the slider shows; otherwise a slider value of
             // 50 gives 0.5.
             return isMuted ? 0 : slider.value/100f;
        }
        set { 
        
            if (isMuted) {
                lastVolume = value*100;
            } else {
                slider.value = value*100;
            }

        }
    }

    public event Action<float> VolumeChanged;

    void Awake() {
        slider = this.GetComponent<Slider>();
        slider.onValueChanged.AddListener(SliderMoved);

        muteButton.onClick.AddListener(muteOrUnmuteTrack);
        unMuteButton.onClick.AddListener(muteOrUnmuteTrack);
    }

    void Start() {
        switchMute();
    }

    private void SliderMoved(float _value) {

        if (isMuted) {
            isMuted = false;
            switchMute();
        }
        // Any value below 1, including a drag to 0, counts as muted and swaps the buttons.
        if (_value < 1) {
            isMuted = true;
            switchMute();
        }

        transform.parent.audio.volume = (_value / 100f);
    
        if ( VolumeChanged != null )
            VolumeChanged(_value/100f);

    }

    private void muteOrUnmuteTrack() {
        if (isMuted) { 
            isMuted = false;
            slider.value = lastVolume;
    
            // Restoring a remembered value of 1 or less would leave the track effectively silent,
            // so full volume is used instead.
            if (slider.value <= 1)
                slider.value = 100;
 
            transform.parent.audio.volume = slider.value/100f;

            if ( VolumeChanged != null )
                VolumeChanged(slider.value/100f);
    
        } else {
            lastVolume = slider.value;

            transform.parent.audio.volume = 0;
    
            slider.value = 0;
            isMuted = true;

            if ( VolumeChanged != null )
                VolumeChanged(0f);
        }

        switchMute();
    }

    private void switchMute() {
        muteButton.gameObject.SetActive(!isMuted);
        unMuteButton.gameObject.SetActive(isMuted);
    }


    void Record() {
        Play();
    }

    void Play() {
        // Rewinds to the first sample so each play starts from the beginning.
        this.transform.parent.audio.timeSamples = 0;
        this.transform.parent.audio.Play();
    }

    void Stop() {
        this.transform.parent.audio.Stop();
    }
    
}
