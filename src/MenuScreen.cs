/*
 * Base for menu screens: an optional back button returns, as a scrolled back action, to
 * backScreen, which MenuMaster sets on forward moves.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class MenuScreen : BehaviourBase
{
    public string backScreen;
    public Button backButton;
    public bool showAvatar;

    protected override void Awake()
    {
        base.Awake();
        if(backButton) backButton.onClick.AddListener(OnBackButton);
    }

    public virtual void Init() { }

    protected virtual void OnBackButton()
    {
        MenuMaster.LoadMenuScreen(backScreen, true, true);
    }
}
