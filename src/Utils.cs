using UnityEngine;

public class Utils
{
	/// <summary>
	/// Platform label used as a prefix for analytics events.
	/// </summary>
	public static string getPlatformString()
	{
		RuntimePlatform platform = Application.platform;
		switch(platform)
		{
			case RuntimePlatform.Android:
				return "Android";
			case RuntimePlatform.IPhonePlayer:
				return "iOS";
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				return "Web";
			default:
				// Other platforms use the enum name.
				return Application.platform.ToString();
		}
	}

    public static void createDesignEvent(string eventString, float value = -1)
    {
		// -1 means no value, so a real value of -1 is sent as an event with no value.
		if(value == -1)
		{
			GA.API.Design.NewEvent(eventString);
		}
		else
		{
	        GA.API.Design.NewEvent(eventString, value);
		}
    }
}
