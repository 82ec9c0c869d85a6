// Stand-in for the UniWebView native web-view plug-in: keeps the HTML it is given, reports the load
// as complete when shown, and closes when the user does (CloseByUser) if OnWebViewShouldClose allows.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    public event LoadCompleteDelegate OnLoadComplete;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    public string html { get; private set; }
    public string currentUrl { get; private set; }

    bool loadReported;

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        html = htmlString;
        currentUrl = baseUrl;
        loadReported = false;
    }

    public void Show()
    {
        if (html != null && !loadReported)
        {
            loadReported = true;
            if (OnLoadComplete != null)
                OnLoadComplete(this, true, null);
        }
    }

    /// <summary>
    /// The user's close (the back button or close control of the real view).
    /// </summary>
    public void CloseByUser()
    {
        if (OnWebViewShouldClose == null || OnWebViewShouldClose(this))
            Destroy(this);
    }
}
