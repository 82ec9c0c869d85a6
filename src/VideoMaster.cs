/*
 * Persistent singleton that plays a Vimeo video in a UniWebView overlay and runs a callback when
 * the view closes. The static isPlaying flag allows one request at a time, and debugMode runs the
 * callback at once with no video. Otherwise the callback is stored, a web view is added with load
 * and close handlers, and an HTML page embedding the player is loaded. Close requests and failed
 * loads both lead to OnVideoClosed, which clears the flag and runs the callback.
 */
using UnityEngine;
using System.Collections;
using iPhone.Utils;

public class VideoMaster : StaticBehaviour<VideoMaster>
{
	public bool debugMode = false;

	private static bool isPlaying = false;
	/// <summary>
	/// Set in PlayVideo and used up in OnVideoClosed; it stays null in debug mode.
	/// </summary>
	private static System.Action curCallback = null;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(this.gameObject);
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// Only one video plays at a time: a second request is dropped, its callback never runs, and
	/// false tells the caller so.
	/// </summary>
	public static bool PlayVideo(VideoUnit vid, System.Action onCloseCallback)
	{
		if(isPlaying)
		{
			DebugExtras.LogWarning("Already playing video");
			return false;
		}

		if(instance.debugMode)
		{
			// Debug mode never sets isPlaying, so each call runs its callback straight away.
			onCloseCallback();
		}
		else
		{
			curCallback = onCloseCallback;
			LoadMobVideo(vid);
		}
		return true;
	}

	private void OnVideoClosed(string arg)
	{
		if(!isPlaying)
		{
			DebugExtras.LogWarning("Video closed event received, but we're not playing anything...");
		}

		isPlaying = false;

		// The callback belongs to this video only, so it is cleared before it runs.
		var callback = curCallback;
		curCallback = null;
		if(callback != null) callback();
	}

	private static void LoadMobVideo(VideoUnit vid)
	{
		LoadWebViewVideo(vid);
		// The flag is set after the web view is set up and shown.
		isPlaying = true;
	}

	/// <summary>
	/// Waits ten frames, one per yield, then acts as if the video had closed.
	/// </summary>
	IEnumerator EndVidCheck()
	{
		for(int i = 0; i < 10; i++)
		{
			DebugExtras.Log("Frames since vid start " + i);
			yield return 0;
		}
		OnVideoClosed(string.Empty);
	}

	static void LoadWebViewVideo(VideoUnit vid)
	{
		// Each call adds a new UniWebView component to the persistent object and hooks its
		// handlers.
		UniWebView webView = instance.gameObject.AddComponent<UniWebView>();

		webView.OnLoadComplete += OnWebViewLoaded;
		webView.OnWebViewShouldClose += OnWebViewClosing;

		DebugExtras.Log("Loading video " + vid.vimeoID + " in webview");
		DebugExtras.Log("On obejct " + webView.gameObject);
		// Zero margins, hidden overflow and an iframe pinned to all four edges make the player
		// fill the view.
		string html = 
			"\r\n"+
			"<!DOCTYPE HTML> \r\n" +
			"<html> \r\n" +
			"    <head>\r\n" +
				"        <style type='text/css'>\r\n" +
				"            body, html\r\n" +
				"            {\r\n" +
				"                margin:   0;\r\n" +
				"                padding: 0; \r\n" +
				"                height: 100%;\r\n" +
				"                overflow: hidden;\r\n" +
				"            }\r\n" +
				"\r\n" +
				"            #vimeoFrame\r\n" +
				"            {\r\n" +
				"                position:absolute; left: 0; right: 0; bottom: 0; top: 0px;\r\n" +
				"            }\r\n" +
				"        </style>\r\n" +
			"    </head> \r\n" +
			"    <body>\r\n" +
				"        <iframe id='vimeoFrame' src='//player.vimeo.com/video/" + vid.vimeoID + "/' width='100%' height='100%' webkitAllowFullScreen mozallowfullscreen allowFullScreen frameborder='0'></iframe>\r\n" +
			"    </body>\r\n" +
  			"</html>";

		DebugExtras.Log("Loading html: " + html);
		// The https base URL resolves the protocol-relative iframe src to https.
		webView.LoadHTMLString(html, "https://vimeo.com/");
		webView.Show();
	}

	private static void OnWebViewLoaded(UniWebView view, bool success, string error)
	{
		if (success)
		{
			DebugExtras.Log("Webview loaded");
		}
		else
		{
			DebugExtras.LogWarning(error);

			// A failed load counts as a close, so the flag is cleared and the callback still runs.
			OnWebViewClosing(view);
		}
		
		DebugExtras.Log(view.currentUrl);
	}
	
	private static bool OnWebViewClosing(UniWebView webView)
	{
		DebugExtras.Log("Webview closing...");
		instance.OnVideoClosed(string.Empty);
		// The return value answers the should-close event; true lets the close go ahead.
		return true;
	}


}
