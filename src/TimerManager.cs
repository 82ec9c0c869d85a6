/*
 * Keeps three shared static Timers and reports sessions to analytics. The session timer restarts
 * on Start and whenever the app resumes, sending a platform-prefixed Sessions:Start event each
 * time. When the app pauses, every timer is paused and the session length is sent.
 */
using UnityEngine;

public class TimerManager : MonoBehaviour
{

	public static Timer rhythmTimer = new Timer();
	public static Timer bobbleTimer = new Timer(); 
	public static Timer sessionTimer = new Timer();

	// Use this for initialization
	void Start ()
	{
		// stop keeps the total, and start from stopped then resets it to 0, so the pair begins a
		// fresh session count.
		sessionTimer.stop();
		sessionTimer.start();
		Utils.createDesignEvent(Utils.getPlatformString() + ":Sessions:Start");
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	static void pauseAllTimers()
	{
		rhythmTimer.pause();
		bobbleTimer.pause();
		sessionTimer.pause();
	}
	
	static void resumeAllTimers() 
	{
		// The session timer is not resumed here; OnApplicationPause restarts it instead.
		rhythmTimer.resume();
		bobbleTimer.resume();
	}
		
	void OnApplicationPause (bool pauseStatus)
	{
		if(pauseStatus)
		{
			pauseAllTimers();
			
			// The timer is already paused, so this returns the value frozen at the pause.
			float sessionTime = sessionTimer.getTime();
			
			Utils.createDesignEvent(Utils.getPlatformString() + ":Sessions:Time", sessionTime);
			
		}else{
			resumeAllTimers();
			
			sessionTimer.stop();
			sessionTimer.start();
			Utils.createDesignEvent(Utils.getPlatformString() + ":Sessions:Start");
		}
	}
}
