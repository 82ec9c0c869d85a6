/*
 * Runs one persistent menu controller that maps screen names to MenuScreen objects, swaps screens
 * with MenuScroller animations and brings the shared avatar in or out alongside them. It also
 * drives the loading overlay and async scene loads, which wait for a streamed scene to become
 * loadable first. The current screen name, the screen dictionary and the scroller are static, so
 * they outlive any one scene; Awake must build them before LoadMenuScreen runs, and each switch
 * goes through LoadMenuScreen so curScreen and each screen's backScreen stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MenuMaster : StaticBehaviour<MenuMaster>
{
    const string menuScene = "menu_unigui";

    public LoadingScreen loadingScreen;
    public GameObject menuPanel;
    public MenuScreenInfo[] _menuScreens;
    public string startScreen;
    public AvatarUI avatar;

    /// <summary>
    /// Name of the visible screen; it is empty before the first LoadMenuScreen call, so that first
    /// call has nothing to scroll off.
    /// </summary>
    static string curScreen;
    static Dictionary<string, MenuScreen> menuScreens;

    static MenuScroller menuScroller;


    /// <summary>
    /// The object persists across loads, so its canvas may still point at a camera from the
    /// unloaded scene; a destroyed camera tests false, and the new scene's main camera replaces it.
    /// </summary>
    void OnLevelWasLoaded()
    {
        var canvas = GetComponentInChildren<Canvas>();
        if (canvas && !canvas.worldCamera) canvas.worldCamera = Camera.main;
    }

    protected override void Awake()
    {
        base.Awake();
        iPhoneSpeaker.ForceToSpeaker();
        if(this != instance) return;
        ShowLoader();
        DontDestroyOnLoad(gameObject);

        // Built once from the inspector list; Dictionary.Add throws if two entries share a name.
        if(menuScreens == null) {
            menuScreens = new Dictionary<string, MenuScreen>();
            foreach(var info in _menuScreens) menuScreens.Add(info.name, info.screenObject);
        }

        if(!menuScroller) menuScroller = GetComponent<MenuScroller>();
    }
    protected override void Start()
    {
        base.Start();
        iPhoneSpeaker.ForceToSpeaker();

        if(instance == this) {
            LoadMenuScreen(startScreen, false, true);
            HideLoader();
        }
    }
    protected override void Update()
    {
        base.Update();
    }

    static public void LoadMenuScreen(string newScreen, bool isBackAction = false, bool doScroll = true)
    {
        // Calls made mid-scroll are dropped, so two transitions never move the same screens at
        // once.
        if(menuScroller.isScrolling) { DebugExtras.LogWarning("Already scrolling", null); return; }

        if (!menuScreens.ContainsKey(newScreen)) DebugExtras.LogError("Screen doesn't exist " + newScreen, null);

        var updScreen = menuScreens[newScreen];

        List<RectTransform> toScrollOff = new List<RectTransform>();

        bool showAvi = false;
        // deactivate current screen
        if(!string.IsNullOrEmpty(curScreen) && newScreen != curScreen) {
            var curScreenObj = menuScreens[curScreen];
            showAvi = curScreenObj.showAvatar;
            // A forward move makes the screen we came from the back target; going back keeps the
            // earlier screen's own.
            if (!isBackAction) updScreen.backScreen = curScreen;

            if (doScroll) toScrollOff.Add((RectTransform)curScreenObj.transform);
            else curScreenObj.gameObject.SetActive(false);
        }

        var toScrollOn = new List<RectTransform>();

        // Avatar cases: if the old screen shows it and the new one doesn't, it leaves with the old
        // screen; if only the new one shows it, it is switched on and scrolls in; if both show it,
        // it is left where it is.
        if(showAvi) {
            if(!updScreen.showAvatar) {
                if (doScroll) toScrollOff.Add((RectTransform)instance.avatar.transform);
                else instance.avatar.gameObject.SetActive(false);
            }
        }
        else if(updScreen.showAvatar) {
            var aviTransform = (RectTransform)instance.avatar.transform;
            aviTransform.gameObject.SetActive(true);
            toScrollOn.Add(aviTransform);
        }

        // When newScreen equals curScreen, as on the reload in _LoadMenuScene, nothing is
        // deactivated; the same screen is re-shown and Init runs again.
        toScrollOn.Add((RectTransform)updScreen.transform);
        updScreen.gameObject.SetActive(true);
        updScreen.Init();
        curScreen = newScreen;
        DebugExtras.Log(newScreen + " inited", null);

        // Forward moves scroll one way and back actions the other; screens that scrolled off are
        // switched off only after the animation ends.
        if (doScroll) menuScroller.DoScroll(toScrollOff, toScrollOn, !isBackAction, delegate() {
            foreach(var toOff in toScrollOff) {
                toOff.gameObject.SetActive(false);
                Debug.Log("remove" + toOff.gameObject.name);
            }
        });
    }

    [Serializable]
    public struct MenuScreenInfo
    {
        public string name;
        public MenuScreen screenObject;
    }

    static public void ShowLoader() { instance.loadingScreen.Show(); }
    static public void ShowLoader(string loadText) { instance.loadingScreen.Show(loadText); }
    static public void HideLoader() { instance.loadingScreen.Hide(); }


    static public void PlayClick() { if(inScene) instance.audio.Play(); }
	
	public void PlayInstanceClick() { this.audio.Play(); }

    static public void LoadMenuScene() { instance.StartCoroutine(instance._LoadMenuScene()); }

    IEnumerator _LoadMenuScene()
    {
        menuPanel.SetActive(true);
        // Waits for the load coroutine and then one more frame before re-showing the remembered
        // screen without scrolling.
        yield return LoadScene(menuScene);
        DebugExtras.Log("Menu loaded", null);
        yield return 0;
        LoadMenuScreen(curScreen, false, false);
        HideLoader();
    }

    static public Coroutine LoadScene(string sceneName) { return instance.StartCoroutine(instance._LoadScene(sceneName)); }

    IEnumerator _LoadScene(string sceneName)
    {
        DebugExtras.Log("Loading scene " + sceneName, null);
        ShowLoader();
        // Polls once per frame until the scene is streamed in; the cast truncates, so progress
        // 0.427 shows 42%.
        while (!Application.CanStreamedLevelBeLoaded(sceneName)) {
            ShowLoader("downloading\n" + (int)(Application.GetStreamProgressForLevel(sceneName) * 100.0f) + "%");
            yield return 0;
        }
        DebugExtras.Log("streamed...", null);
        ShowLoader();
        var loadOp = Application.LoadLevelAsync(sceneName);
        yield return loadOp;
        // After the load the current menu screen is hidden, and the menu panel too unless the
        // loaded scene is the menu scene.
        menuScreens[curScreen].gameObject.SetActive(false);
        if(sceneName != menuScene) menuPanel.SetActive(false);
    }
}
