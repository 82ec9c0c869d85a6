/*
 * A stopwatch built on Time.time with stopped, running and paused states. time holds the seconds
 * counted so far, and startTimeStamp marks the start of the current running stretch. Each read or
 * pause adds the elapsed time and moves the stamp forward, so no interval is counted twice.
 */
using UnityEngine;

public class Timer
{
	private enum TimerState
	{
		STOPPED,
		RUNNING,
		PAUSED
	}
	
	private float time;
	private float startTimeStamp;
	
	private TimerState state = TimerState.STOPPED;
	
	public void start()
	{
		// Starting from stopped resets the count to 0; starting from paused works like resume.
		if(state == TimerState.STOPPED)
		{
			this.time = 0;
			this.startTimeStamp = Time.time;
			state = TimerState.RUNNING;
		}
		else if(state == TimerState.PAUSED)
		{
			this.startTimeStamp = Time.time;
			state = TimerState.RUNNING;
		}
	}
	
	public void pause()
	{
		if(state == TimerState.RUNNING)
		{
			// Running from 10 and paused at 13 gives 3; resumed at 20 and read at 22, it gives 5.
			this.time+=(Time.time-startTimeStamp);
			this.startTimeStamp = Time.time;
			state = TimerState.PAUSED;
		}
	}
	
	public void resume()
	{
		if(state == TimerState.PAUSED)
		{
			this.startTimeStamp = Time.time;
			state = TimerState.RUNNING;
		}
	}
	
	public void stop()
	{
		if(state == TimerState.RUNNING)
		{
			this.time+=(Time.time-startTimeStamp);
			this.startTimeStamp = Time.time;
			state = TimerState.STOPPED;
		}
		else if(state == TimerState.PAUSED)
		{
			// The paused time was already added in pause, so nothing more is added.
			state = TimerState.STOPPED;
		}
	}
	
	public float getTime()
	{
		if(state == TimerState.RUNNING)
		{
			// Reading while running updates the stored total, and moving the stamp keeps later
			// reads correct.
			this.time+=(Time.time-startTimeStamp);
			this.startTimeStamp = Time.time;
		}
		return this.time;
	}
	
	public void reset()
	{
		this.time = 0;
		state = TimerState.STOPPED;
	}
}
