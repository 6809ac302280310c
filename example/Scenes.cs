// The host's part of the engine: there are no scene files, so each scene's objects are created here,
// with the fields the scripts use set as a scene file would set them, and registered by name.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>The track API's address: a setting with a loopback default (the replacement in stubs/SoundCloud).</summary>
    public static string TrackApi = Environment.GetEnvironmentVariable("TRACK_API_URL") ?? "http://127.0.0.1:5055";
    /// <summary>
    /// Story clips are read from song1.mp3 to song7.mp3 in a songs folder beside the program's
    /// binaries.
    /// </summary>
    public static string SongsFolder = Path.Combine(AppContext.BaseDirectory, "songs");
    /// <summary>
    /// These are the x positions of the four lanes. Each lane gets a column at y 0 and a wave
    /// effect at y 1, in this order.
    /// </summary>
    static readonly float[] Lanes = { 1.25f, 3.75f, 9.25f, 11.75f };
    /// <summary>
    /// Filled on the first call to StoryClips and kept for the rest of the run, so General,
    /// Analysis and Basic share the same clip objects.
    /// </summary>
    static AudioClip[] storyClips;

    public static void Register()
    {
        SceneManager.Register("Title", Title);
        SceneManager.Register("Walkman Menu", Menu);
        SceneManager.Register("General", General);
        // i runs from 1 to 7, giving Level_01 to Level_07. Each of these scenes holds only the
        // rain object.
        for (int i = 1; i <= 7; i++)
            SceneManager.Register("Level_0" + i, () => Make("Rain", null, typeof(DigitalRuby.RainMaker.RainScript2D)));
        SceneManager.Register("report_level", Report);
        SceneManager.Register("Records", Records);
        SceneManager.Register("Cloud_load", Cloud);
        // store and EndStory are registered with no objects, so loading either gives an empty
        // scene.
        SceneManager.Register("store", () => { });
        SceneManager.Register("EndStory", () => { });
        // Analysis and Basic both use StoryClips()[1], which is song1.mp3.
        SceneManager.Register("Analysis", () => Make("Analysis", null, typeof(RhythmTool), typeof(DataController)).GetComponent<DataController>().audioClip = StoryClips()[1]);
        SceneManager.Register("Basic", () => Make("Basic", null, typeof(RhythmTool), typeof(BasicController)).GetComponent<BasicController>().audioClip = StoryClips()[1]);
        SceneManager.Register("Effects", Effects);
    }

    /// <summary>
    /// All components are added as the object is built. SetParent with false keeps local values, so
    /// a position set afterwards is relative to the parent. A null parent leaves the object a root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Templates and panels start inactive, so Screen lists neither them nor their children until
    /// something activates them.
    /// </summary>
    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        Text t = Make(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Listeners run in the order given, so the PauseButton below calls togglePause and then
    /// PauseGame. The click command fires them through onClick.
    /// </summary>
    static GameObject Button(string name, Transform parent, params UnityAction[] actions)
    {
        GameObject go = Make(name, parent, typeof(Button), typeof(Image));
        foreach (UnityAction a in actions) go.GetComponent<Button>().onClick.AddListener(a);
        return go;
    }

    /// <summary>
    /// A panel is a Text carrying a CanvasGroup, which PersistentUI fades with
    /// LeanTween.alphaCanvas. It starts inactive.
    /// </summary>
    static GameObject Panel(string name, Transform parent, string text) =>
        Hidden(Label(name, parent, text).gameObject.AddComponent<CanvasGroup>().gameObject);

    static void Title()
    {
        // Store and PersistentUI are created only here. PersistentUI keeps itself and its child
        // loading screen across later loads and destroys duplicates. WalkmanMenu.Start calls
        // PersistentUI.instance, so Walkman Menu expects a run that began at Title.
        Make("Store", null, typeof(Store));
        GameObject ui = Make("PersistentUI", null, typeof(PersistentUI));
        ui.GetComponent<PersistentUI>().loadingScreen = Panel("Loading", ui.transform, "LOADING...");
        GameObject title = Make("Title", null, typeof(PlayGame), typeof(BoxCollider2D));
        title.transform.position = new Vector3(6.5f, 0, 0);
        // A 13 × 20 box centred at (6.5, 0) spans x 0 to 13 and y -10 to 10.
        title.GetComponent<BoxCollider2D>().size = new Vector2(13, 20);
    }

    static void Menu()
    {
        WalkmanMenu menu = Make("WalkmanMenu", null, typeof(WalkmanMenu)).GetComponent<WalkmanMenu>();
        Button("Story", menu.transform, menu.PlayStory);
        Button("Cloud", menu.transform, menu.GoToCloud);
        Button("Records", menu.transform, menu.GoToRecords);
    }

    /// <summary>
    /// Index 0 stays null so that entry i holds song i. Each file is opened through a file URI
    /// built from its absolute path and decoded as MPEG.
    /// </summary>
    static AudioClip[] StoryClips() => storyClips ??= Enumerable.Range(0, 8)
        .Select(i => i == 0 ? null : new WWW(new Uri(Path.Combine(SongsFolder, "song" + i + ".mp3")).AbsoluteUri).GetAudioClip(false, false, AudioType.MPEG))
        .ToArray();

    static void General()
    {
        // The camera is tagged MainCamera so that lookups by that tag find it.
        Make("GeneralCamera", null, typeof(Camera)).tag = "MainCamera";
        Make("box", null).transform.position = new Vector3(6.5f, 1, 0);
        GameObject ground = Make("Ground", null, typeof(BoxCollider2D));
        ground.transform.position = new Vector3(6.5f, -9, 0);
        ground.GetComponent<BoxCollider2D>().size = new Vector2(13, 10);
        Make("Background", null, typeof(ParallaxScrolling)).tag = "parallax";
        Adia adia = Make("Adia", null, typeof(Adia)).GetComponent<Adia>();
        adia.transform.position = new Vector3(6.5f, -1, 0);

        // RhythmTool raises events only through the RhythmEventProvider components on its own
        // object, and it starts and stops the AudioSource beside it. So all of these must share
        // one object.
        GameObject level = Make("Level", null, typeof(AudioSource), typeof(RhythmTool), typeof(RhythmEventProvider),
            typeof(LevelGenerator), typeof(GameController), typeof(InputManager));
        var input = level.GetComponent<InputManager>();
        input.StorySongs = StoryClips();
        // There are eight infos to match the eight clips, index 0 included.
        input.StorySongsInfo = Enumerable.Range(0, 8).Select(i => new StorySong { title = "Song " + i, website = "about:blank" }).ToArray();
        input.Adia = adia;
        input.TimeKeeper = Make("TimeKeeper", null);
        input.nowPlaying = Label("NowPlaying", null);
        // Track URLs are built on this base, which ends in /tracks/.
        input.BASE_URL = TrackApi + "/tracks/";

        var ctrl = level.GetComponent<GameController>();
        // These are eight ratings, ordered from worst to best.
        ctrl.ceremony = new[] { "MISS", "BAD", "BAD", "OK", "OK", "GOOD", "GREAT", "PERFECT" };
        ctrl.ComboText = Label("Combo", null, "COMBO: 0");
        // The combo text starts fully transparent.
        ctrl.ComboText.color = new Color(1, 1, 1, 0);
        ctrl.ComboTextPosition = Make("ComboTextPosition", null);
        ctrl.ComboTextPosition.transform.position = new Vector3(6.5f, 12, 0);
        ctrl.ComboSound = Make("ComboSound", null, typeof(AudioSource)).GetComponent<AudioSource>();
        ctrl.ComboParticles = Make("ComboParticles", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // Without this the particle system would start playing as soon as it is created.
        ctrl.ComboParticles.playOnAwake = false;

        var lg = level.GetComponent<LevelGenerator>();
        // The note template, its Ring child and both explosion objects all start hidden. The
        // generator receives the template as TouchableNotePrefab.
        GameObject note = Hidden(Make("Note", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(SyncObject), typeof(TouchableNote)));
        Make("Ring", note.transform, typeof(SpriteRenderer));
        note.GetComponent<TouchableNote>().explosion = Hidden(Make("Explosion", null));
        GameObject particles = Hidden(Make("ParticleExplosion", null, typeof(ParticleSystem), typeof(ParticlesToTarget)));
        note.GetComponent<TouchableNote>().particleExplosion = particles;
        lg.TouchableNotePrefab = note;
        lg.LongTouchPrefab = Hidden(Make("LongNote", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(SyncObject), typeof(LongNote)));
        // There is one wave effect per lane, in lane order, so waveEffectsFX[i] sits above
        // Lanes[i].
        lg.waveEffectsFX = Lanes.Select(x => { GameObject w = Make("WaveEffect", null); w.transform.position = new Vector3(x, 1, 0); return w; }).ToArray();
        foreach (float x in Lanes)
            Make("Column", null, typeof(SpriteRenderer), typeof(WhiteColumn)).transform.position = new Vector3(x, 0, 0);
        lg.TutorialCoverScreen = Panel("TutorialCover", null, "");
        lg.SingleNoteTutorialText = Panel("SingleNoteTutorial", null, "Tap the note when it reaches the line");
        lg.LongNoteTutorialText = Panel("LongNoteTutorial", null, "Hold the long note until its end");
        lg.BatteryTutorialText = Panel("BatteryTutorial", null, "Missed notes drain the battery");

        Make("Score", null, typeof(Text), typeof(ScoreText)).GetComponent<Text>().text = "SCORE: 0";
        GameObject tap = Make("TapToPlay", null, typeof(Text), typeof(TapToPlay));
        tap.GetComponent<TapToPlay>().text = tap.GetComponent<Text>();
        tap.GetComponent<Text>().text = "Tap the notes as they reach the line. Tap the screen to start.";
        Make("LevelLoading", null, typeof(CanvasGroup), typeof(LoadingScreen));

        Pause pause = Make("Pause", null, typeof(Pause)).GetComponent<Pause>();
        // The pause screen is a hidden child of Pause, so the Resume, Restart and Quit buttons
        // under it stay hidden with it.
        pause.PauseScreen = Hidden(Make("PauseScreen", pause.transform));
        Button("Resume", pause.PauseScreen.transform, pause.togglePause);
        Button("Restart", pause.PauseScreen.transform, input.RestartLevel);
        Button("Quit", pause.PauseScreen.transform, input.QuitToStartMenu);
        // The one button toggles the pause and then calls PauseGame.
        Button("PauseButton", null, pause.togglePause, pause.PauseGame);

        GameObject battery = Make("Battery", null, typeof(HealthBar));
        // HealthBar.Update sets this child's x scale to the battery level, floored at 0. Screen
        // therefore shows a scale for it once the battery is below full.
        battery.GetComponent<HealthBar>().bar = Make("BatteryBar", battery.transform).transform;
    }

    static void Report()
    {
        // The three star images start hidden. Both Replay and TryAgain call tryAgain.
        endLevel end = Make("EndLevel", null, typeof(endLevel)).GetComponent<endLevel>();
        Transform t = end.transform;
        end.song_title = Label("SongTitle", t);
        end.Accuracy = Label("Accuracy", t);
        end.Combo = Label("Combo", t);
        end.Difficulty = Label("Difficulty", t);
        end.score = Label("Score", t);
        end.end_level_message = Label("Message", t);
        end.Star1 = Hidden(Make("Star1", t, typeof(Image)));
        end.Star2 = Hidden(Make("Star2", t, typeof(Image)));
        end.Star3 = Hidden(Make("Star3", t, typeof(Image)));
        end.starAudio1 = Make("StarSound1", t, typeof(AudioSource)).GetComponent<AudioSource>();
        end.starAudio2 = Make("StarSound2", t, typeof(AudioSource)).GetComponent<AudioSource>();
        end.starAudio3 = Make("StarSound3", t, typeof(AudioSource)).GetComponent<AudioSource>();
        end.storyLevelFail = Panel("LevelFailed", t, "LEVEL FAILED");
        end.continueButton = Button("Continue", t, end.goToNextLevel);
        end.replayButton = Button("Replay", t, end.tryAgain);
        end.cloudButton = Button("SearchMore", t, end.GoToCloud);
        Button("TryAgain", t, end.tryAgain);
        Button("Records", t, end.GoToRecords);
        Button("Menu", t, end.BackToMenu);
        Button("Artist", t, end.artistInfo);
        Button("Share", t, end.FacebookShare);
    }

    static void Records()
    {
        RecordView view = Make("RecordView", null, typeof(RecordView)).GetComponent<RecordView>();
        Transform t = view.transform;
        view.StoryButtonText = Label("StoryTab", t, "STORY");
        // The tab labels get a Button added to their own object, so clicking StoryTab or CloudTab
        // switches the list.
        view.StoryButtonText.gameObject.AddComponent<Button>().onClick.AddListener(view.ShowStoryRecords);
        view.CloudButtonText = Label("CloudTab", t, "CLOUD");
        view.CloudButtonText.gameObject.AddComponent<Button>().onClick.AddListener(view.ShowCloudRecords);
        view.ScrollContent = Make("ScrollContent", t).transform;
        // The row template is a hidden root. Its children are the Title, Score and Accuracy labels
        // and the images Star_on_1 to Star_on_3.
        GameObject row = Hidden(Make("RecordButton", null, typeof(Button), typeof(Image), typeof(RecordButton)));
        foreach (string name in new[] { "Title", "Score", "Accuracy" }) Label(name, row.transform);
        for (int i = 1; i <= 3; i++) Make("Star_on_" + i, row.transform, typeof(Image));
        view.RecordButton = row;
        view.NoStorySongsAvailable = Panel("NoStorySongs", t, "No story songs played yet");
        view.NoCloudSongsAvailable = Panel("NoCloudSongs", t, "No cloud songs played yet");
        view.SingleSongTutorial = Panel("SingleSongTutorial", t, "Each row is a song you played: tap it to play again");
        view.StoryTutorial = Panel("StoryTutorial", t, "Story records keep your best score per level");
        view.CloudTutorial = Panel("CloudTutorial", t, "Cloud records keep your best score per track");
        Button("Tutorial", t, view.showTutorial);
        Button("Back", t, view.BackToMenu);
        Button("Share", t, view.FacebookShare);
    }

    /// <summary>The effects no game scene holds: a pulsing glow, a tinted line as its controller would
    /// make it, and a swipe logger.</summary>
    static void Effects()
    {
        Make("Glow", null, typeof(GlowFX));
        // Init runs straight after creation, as the controller would run it.
        Make("Line", null, typeof(MeshRenderer), typeof(Line)).GetComponent<Line>().Init(Color.red, 50, 0);
        Make("Swipe", null, typeof(Melnevan.Tapp));
    }

    static void Cloud()
    {
        SearchSong search = Make("Search", null, typeof(SearchSong)).GetComponent<SearchSong>();
        Transform t = search.transform;
        // The search builds its URLs on the same TrackApi base as the level.
        search.BASE_URL = TrackApi + "/tracks/";
        search.PLAYLIST_URL = TrackApi + "/playlists/358449666";
        search.ScrollContent = Make("ScrollContent", t).transform;
        GameObject songButton = Hidden(Make("SongButton", null, typeof(Button), typeof(Image), typeof(SongButton)));
        Label("Text", songButton.transform);
        search.SongButton = songButton;
        search.NoResults = Panel("NoResults", t, "No results");
        search.ErrorScreen = Panel("ErrorScreen", t, "The track service can't be reached");
        search.loadingScreen = Panel("Searching", t, "SEARCHING...");
        search.UnlockScreen = Panel("UnlockScreen", t, "3 free cloud songs a day: unlock for more");
        // Unlock and Cancel sit inside the hidden unlock screen, so they stay hidden until it is
        // shown.
        Button("Unlock", search.UnlockScreen.transform, search.Unlock);
        Button("Cancel", search.UnlockScreen.transform, search.CancelUnlock);
        // Each lambda captures its own tag, and each button is named "Tag " plus that tag. So
        // "click Tag hip hop" calls setTag("hip hop").
        search.tagButtons = new[] { "all", "electronic", "hip hop", "videogames", "jazz", "classical" }
            .Select(tag => Button("Tag " + tag, t, () => search.setTag(tag)).GetComponent<Button>()).ToArray();
        search.PollsoPlaylistButton = Button("Playlist", t, search.getPlaylist).GetComponent<Button>();
        Button("Back", t, search.backToHome);
        Button("Share", t, search.FacebookShare);
    }
}
