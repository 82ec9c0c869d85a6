/*
 * Mixes a set of clips, adds reverb when asked, then shows a dialogue whose share button sends the
 * mix as WAV bytes to an Android Java class. OnEnable hides the dialogue and shows the loading
 * label. Update animates that label while mixing is set. The mix callback stores the result in
 * mixedClip through ShareClip, and DoShareAction reads it on each button press. The Java objects
 * are created on the first press and reused after that.
 */
using System.Collections.Generic;
using TB;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class ShareDialogue : BehaviourBase {
	private const string shareSubject = " BandBlast Recording";
	private const string shareBody = " would like to share their performance with you!";
    public Text loadingText;
    public GameObject dialogueRoot;
    public FreeverbDelay reverber;
    public Button shareButton;
    public Button backButton;
    public Text shareButtonText;

    public AudioClip testClip;

    private bool mixing;
    private float nextDot;
    private int numDots;

    private TuneUnit tune;

    private AudioClip mixedClip;

    private AndroidJavaObject sendMessage;
    private AndroidJavaObject activityContext;

    protected override void Awake () {
        base.Awake();
        backButton.onClick.AddListener(() => { gameObject.SetActive(false); } );
        shareButton.onClick.AddListener(DoShareAction);
    }

    protected override void OnEnable () {
        base.OnEnable();
        loadingText.enabled = true;
        dialogueRoot.SetActive(false);
    }

    protected override void Start () {
		base.Start ();

        if(testClip) ShareClip(testClip);
    }
	
	protected override void Update () {
		base.Update ();
        if (mixing && Time.time > nextDot) {
            // numDots runs 0, 1, 2, 3, 0, so the label grows from "please wait" to three dots and
            // back, one step every 0.3 seconds.
            numDots = (numDots + 1) % 4;
            string dots = "please wait";
            for (int i = 0; i < numDots; i++) dots += '.';
            loadingText.text = dots;
            nextDot = Time.time + 0.3f;
        }
	}

    /// <summary>
    /// Setting mixing starts the dot animation, which runs until the mix callback reaches
    /// ShareClip. Reverb is applied only when reverbAmount is positive, and that amount is used
    /// directly as the room size.
    /// </summary>
    public void ShareRecording(TuneUnit tune, IDictionary<AudioClip, float> clips, float reverbAmount) {
        mixing = true;
        this.tune = tune;
        AudioMixer.Mix(clips,
                       (AudioClip mixedClip) => {
                           if (reverbAmount > 0) {
                               reverber.roomSize = reverbAmount;
                               reverber.AddReverb(mixedClip);
                           }
                           ShareClip(mixedClip);
                       });
    }

    private void ShareClip(AudioClip mixedClip) {
		this.mixedClip = mixedClip;
        // Clearing the flag stops Update from rewriting the label text.
        mixing = false;
        loadingText.enabled = false;
        shareButtonText.text = "email";
        dialogueRoot.SetActive(true);

		StatTracker.SubmitEvent ("TuneShared");
    }

    private byte[] GetAudioFile(AudioClip clip) {
        return SavWav.ConvertToBytes(clip);
    }

    /// <summary>
    /// The WAV bytes are rebuilt from mixedClip on every press, so repeated shares send the clip
    /// current at press time.
    /// </summary>
    private void DoShareAction() {
		byte[] wavAsBytes = GetAudioFile (mixedClip);

		if (sendMessage == null) {
			DebugExtras.Log ("Getting message obj & context");
			sendMessage = new AndroidJavaObject ("com.bandBlast.SendMessage");
			// Only the activity object read from the static currentActivity field is kept; the
			// class wrapper is disposed once the field has been read.
			using (var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				activityContext = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
		}
		DebugExtras.Log("Calling prepare message");
		// Arguments go in this order: context, subject, body, file bytes, MIME type and attachment
		// file name. Both subject and body start with the player's name.
		sendMessage.Call ("PrepareMessage", activityContext, 
		                  PlayerControl.playerName + "'s BandBlast Recording", PlayerControl.playerName + shareBody,
		                  wavAsBytes, "audio/wav", "BandBlast.wav");
	}
}
