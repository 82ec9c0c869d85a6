// The host's builder for the menu scene "menu_unigui": the objects and inspector values a scene file would hold.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

public static class MenuScene
{
    public const string Name = "menu_unigui";
    /// <summary>
    /// Set once by PlaceServices and kept across Build calls because it is static. A non-null value
    /// makes Build skip placing the services again, and ProfileSelect copies it into the profile
    /// screen.
    /// </summary>
    static SignInHelper signInHelper;

    /// <summary>
    /// Builds the menu in a fixed order: services when needed, the camera, the MenuMaster object
    /// with its scroller, panel, loading screen and avatar, then every screen under the panel, and
    /// finally the name-to-screen table handed to MenuMaster.
    /// </summary>
    public static void Build()
    {
        // Both configs are fetched once here and passed down to the screen builders that need
        // them.
        var instruments = Assets.Get<InstrumentConfig>("InstrumentConfig");
        var noteConfig = Assets.Get<NoteConfig>("NoteConfig");

        // Persistent services: they outlive scene loads, so they are placed on the first load only.
        if (signInHelper == null) PlaceServices();
        // The camera sits at the scene root, outside the MenuMaster tree, and the MainCamera tag
        // is what Camera.main searches for.
        Obj("Main Camera", null, true, false).AddComponent<Camera>().tag = "MainCamera";

        // The menu itself.
        var masterObj = Obj("MenuMaster", null);
        // playOnAwake is off, so this AudioSource stays silent until something plays it.
        masterObj.AddComponent<AudioSource>().playOnAwake = false;
        var scroller = masterObj.AddComponent<MenuScroller>();
        // The scroller eases over a scrollTime of 0.5 with a cubic ease-out, and bgRuins gets an
        // empty array rather than null, so no background groups are wired.
        scroller.scrollTime = 0.5f;
        scroller.easeType = MathUtils.Easer.Equations.CubicEaseOut;
        scroller.bgRuins = new MenuScroller.ScrollGroup[0];
        var master = masterObj.AddComponent<MenuMaster>();
        // MenuPanel holds the Canvas, and every screen below is parented to it, so they all sit
        // under this one canvas.
        var panel = Obj("MenuPanel", masterObj.transform);
        panel.AddComponent<Canvas>();
        master.menuPanel = panel;
        // The loading screen is a sibling of the panel rather than a child, and it is added
        // inactive through the false argument.
        var loader = Add<LoadingScreen>("LoadingScreen", masterObj.transform, false);
        loader.loadingText = Label("LoadingText", loader.transform);
        master.loadingScreen = loader;
        // The shared avatar widget starts inactive under the panel. MainMenu, Curriculum, Games
        // and About are the screens that pass showAvatar true to Screen.
        master.avatar = AvatarUi("Avatar", panel.transform, false);
        // This must equal one of the names given below, and here it is the first entry.
        master.startScreen = "ProfileSelect";

        // PlaceServices must have run before this array is built, because ProfileSelect reads the
        // static signInHelper. Each builder adds its screen inactive under the panel through
        // Screen.
        var screens = new MenuScreen[]
        {
            ProfileSelect(panel.transform, instruments), ProfileSetup(panel.transform, instruments), MainMenu(panel.transform),
            CurriculumScreen(panel.transform), Games(panel.transform), Tunes(panel.transform), Video(panel.transform),
            About(panel.transform), PitchPractice(panel.transform, noteConfig), RhythmPractice(panel.transform, noteConfig)
        };
        // names pairs with screens by position, so names[3] labels the CurriculumScreen result as
        // "Curriculum". Both arrays must keep the same order, and names must be at least as long
        // as screens, or the Select below throws IndexOutOfRangeException.
        string[] names = { "ProfileSelect", "ProfileSetup", "MainMenu", "Curriculum", "Games", "Tunes", "Video", "About", "PitchPractice", "RhythmPractice" };
        // The index overload of Select supplies i, so each screen is wrapped with the name at the
        // same position.
        master._menuScreens = screens.Select((s, i) => new MenuMaster.MenuScreenInfo { name = names[i], screenObject = s }).ToArray();
    }

    /// <summary>
    /// Places the objects that persist between menu loads: the save, player, sign-in, curriculum,
    /// video, avatar and Parse components on one Services object, plus a separate StatTracker root.
    /// It must assign signInHelper, because Build tests that field to know the services exist.
    /// </summary>
    static void PlaceServices()
    {
        var services = Obj("Services", null, true, false);
        services.AddComponent<PlayerPrefsSaver>();
        services.AddComponent<PlayerControl>();
        // Kept in the static field so that later Build calls skip PlaceServices and ProfileSelect
        // can hand this same component to its screen.
        signInHelper = services.AddComponent<SignInHelper>();
        var curriculum = services.AddComponent<CurriculumControl>();
        // The curriculum refers to scenes by the Name constants of the other builders, so each
        // scene name string is written in one place only.
        curriculum.pitchScene = BobbleScene.Name;
        curriculum.rhythmScene = RhythmScene.Name;
        curriculum.recorderScene = RecorderScene.Name;
        // One CurriculumInfo is made per Instrument value, in Enum.GetValues order, and each entry
        // loads the Curriculum, EndlessPitch and EndlessRhythm assets by those names.
        curriculum.curriculums = Enum.GetValues(typeof(Instrument)).Cast<Instrument>().Select(i => new CurriculumControl.CurriculumInfo {
            instrument = i, curriculum = Assets.Get<Curriculum>("Curriculum"),
            endlessPitchInfo = Assets.Get<EndlessPitchInfo>("EndlessPitch"), endlessRhythmInfo = Assets.Get<EndlessRhythmInfo>("EndlessRhythm") }).ToArray();
        services.AddComponent<VideoMaster>();
        services.AddComponent<ParseSaver>();
        services.AddComponent<ParseSignIn>();
        // The stat tracker is its own root object rather than a child of Services.
        var stats = Obj("StatTracker", null, true, false).AddComponent<ParseStatTracker>();
        // Each (event, count) pair becomes one EventStat with a single achievement whose ID, in
        // both ID fields, is "ach_" plus the event name. For example, ("StarEarned", 50) gives
        // achievementID "ach_StarEarned" with atOccurances 50.
        stats._eventStats = new[] { ("RainbowBobbleEarned", 1), ("BombBobbleEarned", 1), ("DrillBobbleEarned", 1), ("StarEarned", 50),
            ("AllStarsEarned", 1), ("AllTunesRecorded", 1), ("SpikeJumped", 100), ("NoteJumped", 500), ("TuneShared", 1) }
            .Select(e => new StatTracker.EventStat { eventName = e.Item1, achievements = new[] { new StatTracker.EventStat.EventAchievementThresholdInfo {
                achievementID = "ach_" + e.Item1, androidAchievementID = "ach_" + e.Item1, atOccurances = e.Item2 } } }).ToArray();
        // Value stats follow the same pattern with a float threshold. For example,
        // ("EasyPitchScore", 5000f) gives achievementID "ach_EasyPitchScore" at atStatValue 5000.
        stats._valueStats = new[] { ("StarsEarned", 3f), ("EasyPitchScore", 5000f), ("HardPitchScore", 5000f),
            ("EasyRhythmScore", 5000f), ("MediumRhythmScore", 5000f), ("HardRhythmScore", 5000f) }
            .Select(v => new StatTracker.ValueStat { eventName = v.Item1, achievements = new[] { new StatTracker.ValueStat.ValueAchievementThresholdInfo {
                achievementID = "ach_" + v.Item1, androidAchievementID = "ach_" + v.Item1, atStatValue = v.Item2 } } }).ToArray();
        // Each AvatarName and BlastAPhone value gets its sprites through Part, looked up by the
        // value's ToString name.
        var avatars = services.AddComponent<AvatarControl>();
        avatars.characters = Enum.GetValues(typeof(AvatarName)).Cast<AvatarName>()
            .Select(a => new AvatarSpriteInfo { avatar = a, spriteInfo = Part(a.ToString()) }).ToArray();
        avatars.instruments = Enum.GetValues(typeof(BlastAPhone)).Cast<BlastAPhone>()
            .Select(b => new BlastAPhoneSpriteInfo { blastAPhone = b, spriteInfo = Part(b.ToString()) }).ToArray();
    }

    /// <summary>
    /// Loads the two sprites for one character or instrument by adding a suffix. For a value named
    /// X it loads "XPlay" as the playing sprite and "XStand" as the standing one.
    /// </summary>
    static AvatarPartInfo Part(string name)
    {
        return new AvatarPartInfo { standPlaySprite = Assets.Sprite(name + "Play"), standNoPlaySprite = Assets.Sprite(name + "Stand") };
    }

    /// <summary>
    /// Common setup for every menu screen. The component is added inactive under the panel, takes
    /// the showAvatar flag, gets a Back button unless back is false, and has its anchors stretched
    /// from (0,0) to (1,1) so it spans its parent.
    /// </summary>
    static T Screen<T>(string name, Transform parent, bool showAvatar = false, bool back = true) where T : MenuScreen
    {
        var s = Add<T>(name, parent, false);
        s.showAvatar = showAvatar;
        // Only ProfileSelect passes back as false. Every other screen gets a Back button as its
        // first child.
        if (back) s.backButton = Btn("Back", s.transform);
        ((RectTransform)s.transform).anchorMin = Vector2.zero;
        ((RectTransform)s.transform).anchorMax = Vector2.one;
        return s;
    }

    /// <summary>
    /// Adds an inactive dialogue of type T with its text label and an OK confirm button. The return
    /// type is DialogueBox, so callers that need T's own fields must cast the result back, as About
    /// does.
    /// </summary>
    static DialogueBox Dialogue<T>(string name, Transform parent, string text) where T : DialogueBox
    {
        var d = Add<T>(name, parent, false);
        Label("Text", d.transform, text);
        d.confirmButton = Btn("OK", d.transform);
        return d;
    }

    /// <summary>
    /// Builds an avatar widget: a NoAvatar image, an AvatarParts group holding the head and
    /// instrument images, and sprite tables keyed by enum value. For a value named X the sprites
    /// loaded are "XHead" and "XIcon".
    /// </summary>
    static AvatarUI AvatarUi(string name, Transform parent, bool active = true)
    {
        var ui = Add<AvatarUI>(name, parent, active);
        ui.noAvi = Img("NoAvatar", ui.transform).gameObject;
        ui.aviParts = Obj("AvatarParts", ui.transform);
        ui.headImage = Img("Head", ui.aviParts.transform);
        ui.instrumentImage = Img("Instrument", ui.aviParts.transform);
        ui.heads = Enum.GetValues(typeof(AvatarName)).Cast<AvatarName>()
            .Select(a => new AvatarUI.HeadSpriteInfo { name = a, spriteInfo = new AvatarUI.SpriteInfo { sprite = Assets.Sprite(a + "Head") } }).ToArray();
        ui.instruments = Enum.GetValues(typeof(BlastAPhone)).Cast<BlastAPhone>()
            .Select(b => new AvatarUI.InstrumentSpriteInfo { instrument = b, spriteInfo = new AvatarUI.SpriteInfo { sprite = Assets.Sprite(b + "Icon") } }).ToArray();
        return ui;
    }

    /// <summary>
    /// Builds the start screen without a Back button. It wires a profile carousel whose arrow
    /// buttons sit on the screen rather than inside the carousel, an inactive delete confirmation,
    /// and a ProfileButton template handed over through Prefab.
    /// </summary>
    static MenuScreen ProfileSelect(Transform parent, InstrumentConfig instruments)
    {
        var s = Screen<ProfileLoader>("ProfileSelect", parent, false, false);
        s.signInHelper = signInHelper;
        var carousel = Add<Carousel>("Carousel", s.transform);
        carousel.leftButton = Btn("Left", s.transform);
        carousel.rightButton = Btn("Right", s.transform);
        s.profileCarousel = carousel;
        // The modal carries two texts, one for a profile backed up online and one for a local-only
        // profile. Both are built here.
        var modal = Add<DeleteModal>("DeletePopup", s.transform, false);
        modal.backedUpText = Label("BackedUpText", modal.transform, "Delete this profile? It is backed up online.").gameObject;
        modal.notBackedUpText = Label("NotBackedUpText", modal.transform, "Delete this profile? It can't be brought back.").gameObject;
        modal.cancelButton = Btn("Cancel", modal.transform);
        modal.confirmButton = Btn("Confirm", modal.transform);
        s.deletePopup = modal;

        // The slot template is built with a null parent, outside the menu tree, and reaches the
        // screen only through Prefab below.
        var slot = Obj("ProfileSlot", null).AddComponent<ProfileButton>();
        slot.gameObject.AddComponent<Image>();
        slot.gameObject.AddComponent<Button>();
        slot.instrumentInfo = instruments;
        // InfoPanel stretches to fill the slot. Its children PlayerInfo and EmptySlot hold the
        // filled and empty views of a slot.
        slot.infoPanel = (RectTransform)Obj("InfoPanel", slot.transform).transform;
        slot.infoPanel.anchorMin = Vector2.zero;
        slot.infoPanel.anchorMax = Vector2.one;
        slot.existingPlayerInfo = Obj("PlayerInfo", slot.infoPanel);
        slot.nameLabel = Label("Name", slot.existingPlayerInfo.transform);
        slot.instrumentLabel = Label("Instrument", slot.existingPlayerInfo.transform);
        slot.starsLabel = Label("Stars", slot.existingPlayerInfo.transform);
        slot.noPlayerInfo = Label("EmptySlot", slot.infoPanel, "EMPTY").gameObject;
        // This avatar widget is not stored in any slot field. It stays in the template as a child
        // of InfoPanel.
        AvatarUi("Avatar", slot.infoPanel);
        // The options split the same way as the info: Continue and Delete for a filled slot,
        // NewPlayer and Login for an empty one.
        slot.existingPlayerOptions = Obj("PlayerOptions", slot.transform);
        slot.continueButton = Btn("Continue", slot.existingPlayerOptions.transform);
        slot.deleteButton = Btn("Delete", slot.existingPlayerOptions.transform);
        slot.noPlayerOptions = Obj("NewOptions", slot.transform);
        slot.newPlayerButton = Btn("NewPlayer", slot.noPlayerOptions.transform);
        slot.loginButton = Btn("Login", slot.noPlayerOptions.transform);
        s.profielButtonPrefab = Prefab(slot);
        s.maxProfileSlots = 3;
        return s;
    }

    /// <summary>
    /// Builds the four-page profile setup screen. Every control below is placed by page index: 0 is
    /// name and instrument, 1 is avatar, 2 is buddy and 3 is confirmation. Reordering the page
    /// names would put controls on the wrong page.
    /// </summary>
    static MenuScreen ProfileSetup(Transform parent, InstrumentConfig instruments)
    {
        var s = Screen<PlayerSetup>("ProfileSetup", parent);
        s.instrumentInfo = instruments;
        var pages = new[] { "NamePage", "AvatarPage", "BuddyPage", "ConfirmPage" }.Select(n => (RectTransform)Obj(n, s.transform).transform).ToArray();
        s.screens = pages;
        // The InputField shows typed text through its textComponent, so it needs the Text child
        // assigned here.
        s.nameField = Add<InputField>("NameField", pages[0]);
        s.nameField.textComponent = Label("Text", s.nameField.transform);
        s.clearNameField = Btn("ClearName", pages[0]);
        s.instrumentToggleGroup = Add<ToggleGroup>("Instruments", pages[0]);
        // The instrument toggle is a template built at the root and handed over as a prefab. The
        // Instruments toggle group itself starts with no children.
        var toggle = Obj("InstrumentToggle", null).AddComponent<Toggle>();
        Label("Label", toggle.transform);
        s.instrumentTogglePrefab = Prefab(toggle);
        s.instrumentNameOK = Btn("NameOK", pages[0]);
        s.noNamePopup = Dialogue<DialogueBox>("NoNamePopup", pages[0], "Please type your name first!");
        // One chooser is made per AvatarName value and named after it. The bap buttons below do
        // the same for BlastAPhone values on the buddy page.
        s.aviButtons = Enum.GetValues(typeof(AvatarName)).Cast<AvatarName>().Select(a => new PlayerSetup.AviButton { name = a, button = Chooser(a.ToString(), pages[1]) }).ToArray();
        s.aviOK = Btn("AvatarOK", pages[1]);
        s.bapButtons = Enum.GetValues(typeof(BlastAPhone)).Cast<BlastAPhone>().Select(b => new PlayerSetup.BapButton { bap = b, button = Chooser(b.ToString(), pages[2]) }).ToArray();
        s.bapHelpButton = Btn("BuddyHelp", pages[2]);
        s.bapHelpDialogue = Dialogue<DialogueBox>("BuddyHelpDialogue", pages[2], "Your buddy plays along with you in the games.");
        s.bapOK = Btn("BuddyOK", pages[2]);
        s.confirmAvi = AvatarUi("ConfirmAvatar", pages[3]);
        s.confirmName = Label("ConfirmName", pages[3]);
        s.confirmInstrument = Label("ConfirmInstrument", pages[3]);
        s.confirmOK = Btn("ConfirmOK", pages[3]);
        return s;
    }

    /// <summary>
    /// A button named after the choice, with an Arrow image as its child. It is shared by the
    /// avatar and buddy pages.
    /// </summary>
    static Button Chooser(string name, Transform parent)
    {
        var b = Btn(name, parent);
        Img("Arrow", b.transform);
        return b;
    }

    /// <summary>
    /// Builds the hub screen, which shows the avatar. Apart from Back it holds a title and five
    /// buttons, each named after a screen in Build's names table, such as GamesButton for Games.
    /// </summary>
    static MenuScreen MainMenu(Transform parent)
    {
        var s = Screen<MainMenuScreen>("MainMenu", parent, true);
        s.title = Label("Title", s.transform);
        s.curriculumButton = Btn("CurriculumButton", s.transform);
        s.endlessButton = Btn("GamesButton", s.transform);
        s.recordingButton = Btn("TunesButton", s.transform);
        s.videoButton = Btn("VideoButton", s.transform);
        s.aboutButton = Btn("AboutButton", s.transform);
        return s;
    }

    /// <summary>
    /// Builds the mission grid. Its MissionButton template uses green for a completed mission,
    /// white for the current one and grey (0.5, 0.5, 0.5) for a locked one. The inactive
    /// MissionPopup lists units through a UnitButton template and holds an inactive VideoQuiz.
    /// </summary>
    static MenuScreen CurriculumScreen(Transform parent)
    {
        var s = Screen<CurriculumScreen>("Curriculum", parent, true);
        s.missionGrid = (RectTransform)Obj("MissionGrid", s.transform).transform;
        s.earnedStarsText = Label("EarnedStars", s.transform);
        s.totalStarsText = Label("TotalStars", s.transform);
        var mb = Obj("MissionButton", null).AddComponent<MissionButton>();
        mb.gameObject.AddComponent<Button>();
        mb.bg = mb.gameObject.AddComponent<Image>();
        mb.nameLabel = Label("Name", mb.transform);
        mb.starsLabel = Label("Stars", mb.transform);
        mb.tick = Img("Tick", mb.transform);
        mb.completedMissionColour = Color.green;
        mb.curMissionColour = Color.white;
        mb.lockedMissionColour = new Color(0.5f, 0.5f, 0.5f);
        s.missionButtonPrefab = Prefab(mb);

        var popup = Add<MissionPopup>("MissionPopup", s.transform, false);
        popup.missionTitle = Label("MissionTitle", popup.transform);
        // The popup's back button is placed inside the Units list owner, not on the popup root.
        popup.listOwner = (RectTransform)Obj("Units", popup.transform).transform;
        popup.backButton = Btn("PopupBack", popup.listOwner);
        var ub = Obj("UnitButton", null).AddComponent<UnitButton>();
        ub.gameObject.AddComponent<Image>();
        ub.gameObject.AddComponent<Button>();
        ub.titleLabel = Label("Title", ub.transform);
        ub.typeLabel = Label("Type", ub.transform);
        ub.tick = Img("Tick", ub.transform);
        ub.starList = (RectTransform)Obj("Stars", ub.transform).transform;
        // Each unit's stars come from a Star image template. Earned stars are white and unearned
        // ones are grey (0.3, 0.3, 0.3).
        ub.starPrefab = Prefab(Img("Star", null));
        ub.earnedStar = Color.white;
        ub.unEarnedStar = new Color(0.3f, 0.3f, 0.3f);
        popup.unitButtonprefab = Prefab(ub);
        // The quiz is a child of the popup, so it can only be active in the hierarchy while the
        // popup is too.
        var quiz = Add<VideoQuiz>("VideoQuiz", popup.transform, false);
        quiz.questionText = Label("Question", quiz.transform);
        quiz.resultText = Label("Result", quiz.transform);
        quiz.answerListRoot = (RectTransform)Obj("Answers", quiz.transform).transform;
        quiz.okButton = Btn("QuizOK", quiz.transform);
        var answer = Obj("Answer", null).AddComponent<QuizAnswer>();
        answer.gameObject.AddComponent<Image>();
        answer.gameObject.AddComponent<Button>();
        answer.answerText = Label("Text", answer.transform);
        answer.rightMark = Img("RightMark", answer.transform);
        answer.wrongMark = Img("WrongMark", answer.transform);
        quiz.quizAnswerPrefab = Prefab(answer);
        popup.videoQuiz = quiz;
        s.missionPopup = popup;
        return s;
    }

    /// <summary>
    /// Builds endless and practice buttons for pitch and rhythm, plus a difficulty popup with all
    /// four buttons. Difficulties fills the screen's four button fields through its out parameters.
    /// </summary>
    static MenuScreen Games(Transform parent)
    {
        var s = Screen<GamesScreen>("Games", parent, true);
        s.pitchButton = Btn("EndlessPitch", s.transform);
        s.pitchPracticeButton = Btn("PitchPracticeButton", s.transform);
        s.rhythmButton = Btn("EndlessRhythm", s.transform);
        s.rhythmPracticeButton = Btn("RhythmPracticeButton", s.transform);
        s.rhythmDifficultyPopup = Difficulties(s.transform, out s.difficultyBack, out s.difficultyEasy, out s.difficultyMed, out s.difficultyHard);
        return s;
    }

    /// <summary>The hidden popup of difficulty buttons that a game or practice list opens.</summary>
    static GameObject Difficulties(Transform parent, out Button back, out Button easy, out Button medium, out Button hard, bool withMedium = true)
    {
        // The popup is added inactive. When withMedium is false, no Medium button is made and
        // medium comes back null.
        var popup = Obj("DifficultyPopup", parent, false);
        back = Btn("DifficultyBack", popup.transform);
        easy = Btn("Easy", popup.transform);
        medium = withMedium ? Btn("Medium", popup.transform) : null;
        hard = Btn("Hard", popup.transform);
        return popup;
    }

    /// <summary>
    /// Shared builder for list screens: a ScrollRect whose content is a VerticalLayoutGroup, Up and
    /// Down buttons, and a ListButton template. listButton runs on the template before Prefab, so
    /// whatever it adds is already in place when the template is handed over.
    /// </summary>
    static T List<T>(string name, Transform parent, Action<Button> listButton) where T : ListScreen
    {
        var s = Screen<T>(name, parent);
        s.listScrollRect = Add<ScrollRect>("Scroll", s.transform);
        s.buttonList = Add<VerticalLayoutGroup>("List", s.listScrollRect.transform);
        // Setting content makes the list the part that the ScrollRect moves.
        s.listScrollRect.content = (RectTransform)s.buttonList.transform;
        s.upButton = Btn("Up", s.transform);
        s.downButton = Btn("Down", s.transform);
        var button = Btn("ListButton", null);
        listButton(button);
        s.menuButtonPrefab = Prefab(button);
        return s;
    }

    /// <summary>
    /// Each tune entry gets a TuneButton with name and key labels and a Speeds row whose SpeedInfo
    /// child holds a speed label and a tick. The inactive TuneChooser has its own Speeds root and a
    /// SpeedChoice template of the same label-and-tick shape.
    /// </summary>
    static MenuScreen Tunes(Transform parent)
    {
        TunesScreen s = List<TunesScreen>("Tunes", parent, b =>
        {
            var tb = b.gameObject.AddComponent<TuneButton>();
            tb.nameText = Label("Name", b.transform);
            tb.keyText = Label("Key", b.transform);
            var speeds = Obj("Speeds", b.transform);
            tb.baseTuneChoiceInfo = Obj("SpeedInfo", speeds.transform);
            Label("Speed", tb.baseTuneChoiceInfo.transform);
            Img("Tick", tb.baseTuneChoiceInfo.transform);
        });
        var chooser = Add<TuneChooser>("TuneChooser", s.transform, false);
        chooser.tuneChoiceRoot = (RectTransform)Obj("Speeds", chooser.transform).transform;
        chooser.backButton = Btn("ChooserBack", chooser.transform);
        var choice = Btn("SpeedChoice", null);
        Label("Speed", choice.transform);
        Img("Tick", choice.transform);
        chooser.tuneChoicePrefab = Prefab(choice);
        s.tuneChooser = chooser;
        return s;
    }

    /// <summary>
    /// Each video entry gets a VideoButton with an index label, a title label and a Watched tick
    /// image.
    /// </summary>
    static MenuScreen Video(Transform parent)
    {
        return List<VideoScreen>("Video", parent, b =>
        {
            var vb = b.gameObject.AddComponent<VideoButton>();
            vb.indexText = Label("Index", b.transform);
            vb.titleText = Label("Title", b.transform);
            vb.watchedTick = Img("Watched", b.transform);
        });
    }

    /// <summary>
    /// Builds Credits, Privacy and Contact buttons, each paired with its own inactive dialogue.
    /// </summary>
    static MenuScreen About(Transform parent)
    {
        var s = Screen<AboutScreen>("About", parent, true);
        s.creditsButton = Btn("CreditsButton", s.transform);
        s.privacyButton = Btn("PrivacyButton", s.transform);
        s.contactButton = Btn("ContactButton", s.transform);
        s.creditsDialogue = Dialogue<DialogueBox>("Credits", s.transform, "Made by the game's studio, with thanks to the teachers who tried it.");
        s.privacyDialogue = Dialogue<DialogueBox>("Privacy", s.transform, "Profiles are kept on this device; online saves only when you sign in.");
        // Dialogue returns DialogueBox, so the cast recovers ContactDialogue to reach its website
        // and email button fields.
        var contact = (ContactDialogue)Dialogue<ContactDialogue>("Contact", s.transform, "Get in touch:");
        contact.siteButton = Btn("Website", contact.transform);
        contact.emailButton = Btn("Email", contact.transform);
        s.contactDialogue = contact;
        return s;
    }

    /// <summary>
    /// Each pitch practice entry's PitchPracticeButton gets index and notes labels and the shared
    /// NoteConfig.
    /// </summary>
    static MenuScreen PitchPractice(Transform parent, NoteConfig noteConfig)
    {
        PitchPracticeScreen s = List<PitchPracticeScreen>("PitchPractice", parent, b =>
        {
            var pb = b.gameObject.AddComponent<PitchPracticeButton>();
            pb.indexText = Label("Index", b.transform);
            pb.notesText = Label("Notes", b.transform);
            pb.noteConfig = noteConfig;
        });
        // Pitch practice has no Medium difficulty. withMedium is false, so noMedium receives null
        // and is dropped, and the popup goes into difficultyObject rather than
        // rhythmDifficultyPopup.
        Button noMedium;
        s.difficultyObject = Difficulties(s.transform, out s.difficultyBack, out s.difficultyEasy, out noMedium, out s.difficultyHard, false);
        return s;
    }

    /// <summary>
    /// Rhythm practice uses PracticeScreen. Each entry shows its index and a starting note image,
    /// and its popup keeps all three difficulties.
    /// </summary>
    static MenuScreen RhythmPractice(Transform parent, NoteConfig noteConfig)
    {
        PracticeScreen s = List<PracticeScreen>("RhythmPractice", parent, b =>
        {
            var rb = b.gameObject.AddComponent<RhythmPracticeButton>();
            rb.indexText = Label("Index", b.transform);
            rb.initNoteImage = Img("Note", b.transform);
            rb.noteConfig = noteConfig;
        });
        s.rhythmDifficultyPopup = Difficulties(s.transform, out s.difficultyBack, out s.difficultyEasy, out s.difficultyMed, out s.difficultyHard);
        return s;
    }
}
