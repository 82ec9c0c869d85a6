using UnityEngine;
using UnityEngine.UI;
using System;

#if DEBUG
    using UnityEngine.Assertions;
#endif

public class ProfileButton : BehaviourBase
{
    public GameObject existingPlayerInfo;
    public GameObject noPlayerInfo;

    public GameObject existingPlayerOptions;
    public GameObject noPlayerOptions;

    public Button continueButton;
    public Button deleteButton;
    public Button newPlayerButton;
    public Button loginButton;

    public RectTransform infoPanel;

    public Text nameLabel;
    public Text instrumentLabel;
    public Text starsLabel;
    
    public InstrumentConfig instrumentInfo;

    public event Action<bool> ButtonToggled;

    public event Action<string> PlayerContinue;
    public event Action<string> PlayerDelete;
    public event Action NewPlayer;
    public event Action LoginPlayer;

    public float optionSlideTime = 0.4f;


    private bool selected;
    private PlayerInfo? curPlayer;
    private Coroutine curScroll;

    protected override void Start()
    {
        base.Start();
        GetComponent<Button>().onClick.AddListener(OnClicked);
        GetComponent<Button>().onClick.AddListener(MenuMaster.PlayClick);
        continueButton.onClick.AddListener(OnContinue);
        continueButton.onClick.AddListener(MenuMaster.PlayClick);
        deleteButton.onClick.AddListener(OnDelete);
        deleteButton.onClick.AddListener(MenuMaster.PlayClick);
        newPlayerButton.onClick.AddListener(OnNewPlayer);
        newPlayerButton.onClick.AddListener(MenuMaster.PlayClick);
    }

    public void ShowEmpty()
    {
        curPlayer = null;
        existingPlayerInfo.SetActive(false);
        existingPlayerOptions.SetActive(false);
        noPlayerInfo.SetActive(true);
        noPlayerOptions.SetActive(true);

        loginButton.gameObject.transform.position = new Vector3(100f, 100f, 100f);

        GetComponentInChildren<AvatarUI>().ClearAvatar();
    }

    public void ShowPlayer(PlayerInfo player)
    {
        curPlayer = player;
        existingPlayerInfo.SetActive(true);
        existingPlayerOptions.SetActive(true);
        noPlayerInfo.SetActive(false);
        noPlayerOptions.SetActive(false);
        nameLabel.text = player.name.GetDisplayString();

        instrumentLabel.text = instrumentInfo.GetInfo(player.instrument).displayName.GetDisplayString();
        
        int starCount = 0;
        foreach(var mission in CurriculumControl.GetMissions(player.instrument))
        {
            foreach (var unit in mission.units)
            {
                if (unit && player.IsUnitComplete(unit.id))
                {
                    starCount += unit.GetStarsEarned(player.GetUnitScore(unit.id));
                }
            }
        }

        starsLabel.text = starCount.ToString();

        GetComponentInChildren<AvatarUI>().SetAvatar(player.avatar, player.blastAPhone);
        
    }

    void OnClicked()
    {
        if (selected)
        {
            Deselect();
        }
        else
        {
            Select();
        }
        if (ButtonToggled != null)
        {
            ButtonToggled(selected);
        }
    }

    public void Select()
    {
        if (!selected)
        {
            selected = true;

            

            if (curScroll != null) { StopCoroutine(curScroll); }
            float curValue = infoPanel.anchorMin.x;
            float time = (1f - curValue) * optionSlideTime;
            curScroll = StartCoroutine(LerpValue(curValue, 0.99f, time, v => SlideOptionsTo(v), () => curScroll = null, false, MathUtils.Easer.Equations.CubicEaseOut));
        }
    }

    public void Deselect()
    {
        if (selected)
        {
            selected = false;

            if (curScroll != null) { StopCoroutine(curScroll); }
            float curValue = infoPanel.anchorMin.x;
            float time = optionSlideTime;
            curScroll = StartCoroutine(LerpValue(curValue, 0f, time, v => SlideOptionsTo(v), () => curScroll = null, false, MathUtils.Easer.Equations.CubicEaseOut));

        }
            
    }

    void SlideOptionsTo(float xPos)
    {
        infoPanel.anchorMin = new Vector2(xPos, 0f);
        infoPanel.anchorMax = new Vector2(xPos + 1f, 1f);
    }

    void OnContinue()
    {
        if (selected && PlayerContinue != null)
        {
            PlayerContinue(curPlayer.Value.ID);
        }
    }

    void OnDelete()
    {
        if (selected && PlayerDelete != null)
        {
            PlayerDelete(curPlayer.Value.ID);
        }
    }

    void OnNewPlayer()
    {
        if (selected && NewPlayer != null)
        {
            NewPlayer();
        }
    }

    void OnLogin()
    {
        if (selected && LoginPlayer != null)
        {
            LoginPlayer();
        }
    }



}
