/*
 * Runs new-player setup as four side-by-side panels: name and instrument, avatar, BlastAPhone
 * choice, then a confirmation page, whose OK hands the choices to PlayerControl.SetupNewPlayer and
 * moves the menu to MainMenu. Panels are placed by horizontal anchors and moved between with
 * MenuScroller, with curScreen as the panel index that every OK and back handler checks. Init
 * resets the flow and rebuilds the instrument toggles, and OnDisable destroys them, so each
 * showing starts with one fresh set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PlayerSetup : MenuScreen
{
    [Serializable]
    public struct AviButton
    {
        public AvatarName name;
        public Button button;
    }

    [Serializable]
    public struct BapButton
    {
        public BlastAPhone bap;
        public Button button;
    }

    public InstrumentConfig instrumentInfo;
    public RectTransform[] screens;

    public InputField nameField;
    public Button clearNameField;


    public ToggleGroup instrumentToggleGroup;
    public Toggle instrumentTogglePrefab;
    public Button instrumentNameOK;

    public DialogueBox noNamePopup;


    public AviButton[] aviButtons;
    public Button aviOK;

    public BapButton[] bapButtons;
    public Button bapHelpButton;
    public DialogueBox bapHelpDialogue;

    public Button bapOK;

    public AvatarUI confirmAvi;
    public Text confirmName, confirmInstrument;
    public Button confirmOK;

    string playerName = string.Empty;
    bool nameFieldFocussed;
    Instrument instrument;
    AvatarName curAvi;
    BlastAPhone curBap;

    bool nameChosen;

    int curScreen;

    MenuScroller menuScroller;


    protected override void Start()
    {
        base.Start();

        menuScroller = FindObjectOfType<MenuScroller>();

        nameField.onEndEdit.AddListener(OnEnteredName);
        // Clearing goes through OnEnteredName so nameChosen drops back to false as well.
        clearNameField.onClick.AddListener(delegate() { nameField.text = string.Empty; OnEnteredName(string.Empty); });

        instrumentNameOK.onClick.AddListener(OnNameInstrumentOK);


        foreach(var avi in aviButtons) {
            // Copied into a per-iteration local so each listener keeps its own avatar; in the next
            // loop the local curBap hides the field of that name.
            var curName = avi.name;
            avi.button.onClick.AddListener(delegate () { SetAvi(curName); });            
        }
        aviOK.onClick.AddListener(OnAviOK);

        foreach (var bap in bapButtons) {
            var curBap = bap.bap;
            bap.button.onClick.AddListener(delegate() { SetBap(curBap); });            
        }
        bapHelpButton.onClick.AddListener(bapHelpDialogue.Show);
        bapOK.onClick.AddListener(OnBapOK);
        confirmOK.onClick.AddListener(OnConfirmOK);
    }

    public override void Init()
    {
        SetScreen(0);

        nameChosen = false;
        instrument = Instrument.Violin;
        // Violin is the starting choice, and its toggle below starts switched on to match.
        confirmInstrument.text = instrumentInfo.GetInfo(instrument).displayName.GetDisplayString();

        // instrument select
        var allInstruments = (Instrument[])Enum.GetValues(typeof(Instrument));

        // Orders instruments by the groups 0, 1 and 2 from GetInstrumentSorting; subtracting such
        // small values cannot overflow.
        Array.Sort(allInstruments, delegate(Instrument a, Instrument b) { return GetInstrumentSorting(a) - GetInstrumentSorting(b); });

        foreach (var thisInstrumentType in allInstruments) {

            var newInstrumentToggle = (Toggle)Instantiate(instrumentTogglePrefab, instrumentToggleGroup.transform.position, Quaternion.identity);
            newInstrumentToggle.GetComponentInChildren<Text>().text = instrumentInfo.GetInfo(thisInstrumentType).displayName.GetDisplayString();
            newInstrumentToggle.group = instrumentToggleGroup;
            newInstrumentToggle.transform.SetParent(instrumentToggleGroup.transform, false);
            newInstrumentToggle.transform.SetZPos(0.0f);

            if(thisInstrumentType == instrument) newInstrumentToggle.isOn = true;

            // Only a toggle turning on (b true) changes the choice; the false sent when the group
            // turns the old one off is ignored.
            newInstrumentToggle.onValueChanged.AddListener(
                delegate(bool b) {
                    if(b) {
                        instrument = thisInstrumentType;
                        confirmInstrument.text = instrumentInfo.GetInfo(instrument).displayName.GetDisplayString();
                    }
                }
            );

        }

        // avatar select

        SetAvi(((AvatarName[])Enum.GetValues(typeof(AvatarName))).RandomElement());

        // blast a phone select

        SetBap(((BlastAPhone[])Enum.GetValues(typeof(BlastAPhone))).RandomElement());
    }

    protected override void Update()
    {
        base.Update();
        // On the frame the field gains focus the name is reset and nameChosen goes false until a
        // name is entered; nameFieldFocussed holds the previous frame's focus for this edge test.
        if(!nameFieldFocussed && nameField.isFocused) OnEnteredName(string.Empty);
        nameFieldFocussed = nameField.isFocused;
    }


    protected override void OnDisable()
    {
        base.OnDisable();

        // Toggles made in Init are destroyed here, so showing the screen again doesn't stack
        // duplicates.
        foreach(Transform child in instrumentToggleGroup.transform) Destroy(child.gameObject);
    }

    void SetScreen(int screenInd)
    {
        curScreen = screenInd;
        for(var ind = 0; ind < screens.Length; ind++) {
            // Anchors are offset by each panel's distance from the current one: with curScreen 1,
            // panel 0 spans x -1..0, panel 1 fills 0..1 and panel 2 sits at 1..2.
            screens[ind].anchorMin = new Vector2((ind - curScreen), 0f);
            screens[ind].anchorMax = new Vector2((ind - curScreen + 1), 1f);
        }
    }

    void SetAvi(AvatarName avi)
    {
        foreach (var button in aviButtons) {
            // Only the chosen button shows its Arrow child, and the confirmation avatar is redrawn
            // with both current choices.
            button.button.transform.FindChild("Arrow").GetComponent<Image>().enabled = (button.name == avi);
        }
        curAvi = avi;
        confirmAvi.SetAvatar(curAvi, curBap);
    }

    void SetBap(BlastAPhone bap)
    {
        foreach(var button in bapButtons) {
            button.button.transform.FindChild("Arrow").GetComponent<Image>().enabled = (button.bap == bap);
        }
        curBap = bap;
        confirmAvi.SetAvatar(curAvi, curBap);
    }

    void TransitionToScreen(int screenInd)
    {
        if(curScreen != screenInd) {
            // Scrolls forward when moving to a higher index; curScreen changes at once, before the
            // animation ends.
            menuScroller.DoScroll(new RectTransform[] { screens[curScreen] }, new RectTransform[] { screens[screenInd] }, (screenInd > curScreen));
            curScreen = screenInd;
        }
    }

    void OnEnteredName(string newName)
    {
        playerName = newName;
        // need to update the field to show hidden characters when we are not being edited
        nameField.text = confirmName.text = playerName.GetDisplayString();
        // nameChosen gates leaving panel 0 in OnNameInstrumentOK.
        nameChosen = newName != string.Empty;
    }

    protected override void OnBackButton()
    {
        // Back presses are ignored while a scroll runs; on panel 0 back leaves the whole setup
        // through backScreen.
        if(!menuScroller.isScrolling) {
            if(curScreen > 0) {
                TransitionToScreen(curScreen - 1);
            }
            else {
                base.OnBackButton();
            }
        }
    }

    void OnNameInstrumentOK()
    {
        if(curScreen == 0) {
            // Without a name the popup is shown instead of moving on.
            if(nameChosen) TransitionToScreen(curScreen + 1);
            else noNamePopup.Show();
        }
        else DebugExtras.LogWarning("Cur on screen " + curScreen, null);
    }

    void OnAviOK()
    {
        if(curScreen == 1) {
            TransitionToScreen(curScreen + 1);
        }
        else DebugExtras.LogWarning("Cur on screen " + curScreen, null);
    }

    void OnBapOK()
    {
        if(curScreen == 2) nameField.text = string.Empty;
        if(curScreen == 2) {
            TransitionToScreen(curScreen + 1);
        }
        else DebugExtras.LogWarning("Cur on screen " + curScreen, null);
    }

    void OnConfirmOK()
    {
        if(curScreen == 3) {
            // Only from the confirmation panel: the player is created first, then MainMenu is
            // shown as a forward move.
            PlayerControl.SetupNewPlayer(playerName, instrument, curAvi, curBap);
            MenuMaster.LoadMenuScreen("MainMenu", false);
        }
    }

    static int GetInstrumentSorting(Instrument instrument)
    {
        // Groups set the order in the instrument selector; any unlisted value logs an error and
        // sorts first with -1.
        switch(instrument) {
            case Instrument.Flute:
            case Instrument.Clarinet:
            case Instrument.AltoSax:
            case Instrument.TenorSax:
            return 0;
        
            case Instrument.Violin:
            case Instrument.Viola:
            case Instrument.Cello:
            case Instrument.DB:
            return 1;

            case Instrument.Trumpet:
            case Instrument.Trombone:
            return 2;
        }

        DebugExtras.LogError("Unrecognised instrument type " + instrument);
        return -1;
    }

}
