/*
 * Shows a carousel of profile slots: one button per local player, padded with empty buttons up to
 * maxProfileSlots. Button events come back here to keep a single selection, continue as a player
 * into MainMenu, open profile setup, or confirm and delete a player. Init rebuilds every button
 * each time the screen is shown. PlayerProfile is a small immutable record of name, instrument and
 * stars.
 */
using UnityEngine;


public struct PlayerProfile
{
    public readonly string playerName;
    public readonly Instrument instrument;
    public readonly int stars;
    public PlayerProfile(string playerName, Instrument instrument, int stars) { this.playerName = playerName; this.instrument = instrument; this.stars = stars; }
}


public class ProfileLoader : MenuScreen
{
    public ProfileButton profielButtonPrefab;
    public Carousel profileCarousel;
    public DeleteModal deletePopup;
    public SignInHelper signInHelper;

    public int maxProfileSlots = 6;

    ProfileButton[] buttons;

    protected override void Start()
    {
        base.Start();
    }

    public override void Init()
    {
        Debug.Log("Profile Loader slots:" + maxProfileSlots);
        // Old buttons are taken out of the carousel and destroyed first, since Init runs on every
        // visit.
        if (buttons != null) foreach (var old in buttons) { profileCarousel.RemoveItem((RectTransform)old.transform); Destroy(old.gameObject); }
        buttons = new ProfileButton[maxProfileSlots];

        var curIndex = 0;
        foreach (PlayerInfo player in PlayerControl.GetLocalPlayers()) {
            DebugExtras.Log("existing player " + player.name);
            var button = AddProfileButton();
            button.ShowPlayer(player);
            buttons[curIndex] = button;
            Debug.Log("slot " + curIndex);
            curIndex++;
        }
        // Fills the remaining slots: 2 players and 6 slots give player buttons in 0 and 1 and
        // empty ones in 2 to 5.
        for(var ind = curIndex; ind < maxProfileSlots; ind++) {
            Debug.Log("Add empty slots");
            buttons[curIndex] = AddProfileButton();
            buttons[curIndex].ShowEmpty();
            Debug.Log("slot " + curIndex);
            curIndex++;
        }
    }

    protected override void Update()
    {
        base.Update();
    }


    ProfileButton AddProfileButton()
    {
        Debug.Log("AddProfileButton");
        var button = (ProfileButton)Instantiate(profielButtonPrefab, profileCarousel.transform.position, Quaternion.identity);

        // The lambdas capture this button, so their handlers know which slot fired.
        button.ButtonToggled += delegate(bool b) { OnProfileClicked(button, b); };
        button.NewPlayer += OnNewPlayer;
        button.LoginPlayer += OnLoginPlayer;
        button.PlayerContinue += OnPlayerContinue;
        button.PlayerDelete += delegate(string s) { OnPlayerDelete(button, s); };

        profileCarousel.AddItem((RectTransform)button.transform);

        return button;
    }

    void OnProfileClicked(ProfileButton button, bool isSelected)
    {
        if(isSelected) {
            // Selecting one button deselects all the others; deselect events are not acted on.
            foreach(ProfileButton otherButton in buttons) {
                if(otherButton != button) otherButton.Deselect();
            }
        }
    }

    void OnPlayerContinue(string playerID)
    {
        PlayerControl.LoadCurPlayer(playerID);
        MenuMaster.LoadMenuScreen("MainMenu", false);
    }

    void OnPlayerDelete(ProfileButton button, string playerID)
    {
        // Confirming deletes the player, empties this slot in place and closes the popup; cancel
        // only closes it.
        deletePopup.Show(PlayerControl.IsPlayerOnline(playerID), () => { PlayerControl.DeleteLocalPlayer(playerID); button.ShowEmpty(); deletePopup.Hide(); }, deletePopup.Hide);
    }

    void OnNewPlayer()
    {
        MenuMaster.LoadMenuScreen("ProfileSetup", false);
    }

    void OnLoginPlayer()
    {
        Debug.Log("OnLoginPlayer");

    }

}
