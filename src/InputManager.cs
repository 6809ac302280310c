/*
 * Drives one play session: it picks and loads a song (a streamed download in cloud mode, a
 * built-in clip in story mode), loads a level scene additively and merges it into the active
 * scene. It then turns RhythmTool onset analysis into notes. TimingUpdate hands each analysed
 * 300-frame chunk to MakePartialLevel, which sorts onsets into four columns, drops onsets that
 * follow too closely in the same column, pairs the rest into single or long notes and hands them
 * to LevelGenerator. Update moves and culls those notes every frame once the song is loaded, and
 * SongEnded stores a result record for the current mode before opening the report scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class InputManager : MonoBehaviour {
    public RhythmEventProvider eventProvider;
    public RhythmTool rhythmTool;
    public AudioClip audioClip;
    public AudioClip [] StorySongs;
    public StorySong [] StorySongsInfo;
    public GameObject SongLoader;
    public Adia Adia;
    public GameObject endLevel;
    public Text RemainingTime;
    public GameObject TimeKeeper;

    private int beat_number = 0;
    public int collected_notes = 0;
    public int total_notes = 0;
    public int score = 0;

    public LevelGenerator lg;
    public static InputManager instance;
    public bool levelStarted;
    private bool startGen;

    private bool lastUp;
    public int okRange;
    public int perfectRange;
    
    public bool SongLoaded = false;
    
    public float baseY;
    public float groundY;
    private Onset prevOnset;
    private SyncObject prevSO;
    private List<SyncObject> longNotes;
    /// <summary>
    /// Last onset frame index seen per column. It starts at -1 and is kept across chunks, so
    /// spacing is checked across chunk borders.
    /// </summary>
    int[] lastOnsetIndexes = { -1, -1, -1, -1 };
    private GameController ctrl;
    public Text nowPlaying;

    private Dictionary<OnsetType, float> typeToPosition;

    void Start() {
        // Resets the time scale because the tutorial pauses set it to 0.
        Time.timeScale = 1;
        // Static handle used by LongNote and LevelGenerator to reach the rhythm tool and the level
        // generator.
        instance = this;
        levelStarted = false;
        typeToPosition = new Dictionary<OnsetType, float> {
            {OnsetType.Low,  1.25f},
            {OnsetType.Mid,  3.75f},
            {OnsetType.High, 9.25f}
        };
        AudioListener.pause = true;

        lg = GetComponent<LevelGenerator>();

        longNotes = new List<SyncObject> { };
        rhythmTool = GetComponent<RhythmTool>();
        eventProvider = GetComponent<RhythmEventProvider>();
        // Listeners are attached before LoadTrack or playStoryClip hands RhythmTool a song, so the
        // load and timing callbacks are not missed.
        eventProvider.onSongLoaded.AddListener(OnSongLoaded);
        eventProvider.timingUpdate.AddListener(TimingUpdate);
        eventProvider.onSongEnded.AddListener(SongEnded);
        eventProvider.onOnset.AddListener(OnOnset);

        baseY = GameObject.Find("box").transform.position.y;
        groundY = GameObject.Find("Ground").transform.position.y;

        ctrl = GetComponent<GameController>();

        if (GameMode.current == GameMode.CLOUD) {
            Store.instance.CloudSongPlayed();

            nowPlaying.text = GameMode.SelectedSong.title;
            LoadTrack(GameMode.SelectedSong.id);

            // Range(1, 8) on integers yields 1 to 7, so a cloud song loads one of the scenes
            // Level_01 to Level_07.
            StartCoroutine(LoadLevel(UnityEngine.Random.Range(1, 8)));
        }

        if (GameMode.current == GameMode.STORY) {
            nowPlaying.text = StorySongsInfo[GameMode.CurrentSongInStory].title;
            playStoryClip(GameMode.CurrentSongInStory);
        }
    }

    /// <summary>
    /// Uses i both as the level scene number and as the index into StorySongs.
    /// </summary>
    public void playStoryClip(int i) {
        StartCoroutine(LoadLevel(i));

        rhythmTool.NewSong(StorySongs[i]);
        audioClip = StorySongs[i];
        GetComponent<AudioSource>().clip = StorySongs[i];
        ctrl.CurrentSong = "Level " + i;

        var eventInfo = "startPlayStorySong";
        var parameters = new Dictionary<string, object>();
        parameters.Add("song title", ctrl.CurrentSong);
        Analytics.CustomEvent(eventInfo, parameters);
    }

    /// <summary>
    /// Loads scene "Level_0" + i additively, gives every RainScript2D the GeneralCamera, then
    /// merges the level into the active scene so its objects live in one scene.
    /// </summary>
    IEnumerator LoadLevel(int i) {

        // Loads the level as an Additive so general stuff can be acessed
        AsyncOperation LevelSceneLoader = SceneManager.LoadSceneAsync("Level_0" + i, LoadSceneMode.Additive);

        // Waits until the load reports 0.9 before allowing activation, then waits for it to
        // complete.
        while (LevelSceneLoader.progress < 0.9f) {
            yield return null;
        }

        LevelSceneLoader.allowSceneActivation = true;

        while (LevelSceneLoader.progress < 1f) {
            yield return null;
        }

        // Acess the RainScripts so they can get the MainCamera attached to them
        DigitalRuby.RainMaker.RainScript2D[] RainPrefabs = FindObjectsOfType<DigitalRuby.RainMaker.RainScript2D>();

        foreach (DigitalRuby.RainMaker.RainScript2D RainPrefab in RainPrefabs) {
            RainPrefab.Camera = GameObject.Find("GeneralCamera").GetComponent<Camera>();
        }

        // Merges the used scenes becoming one
        Scene Level = SceneManager.GetSceneByName("Level_0" + i);
        SceneManager.MergeScenes(Level, SceneManager.GetActiveScene());       
    }

    public string CLIENT_ID = "YOUR_SOUNDCLOUD_CLIENT_ID";
    public string BASE_URL = "https://api.soundcloud.com/tracks/";

    public void LoadTrack(string id)
    {
        // Builds BASE_URL + id + "/stream?client_id=" + CLIENT_ID. For id 42 the path ends in
        // "42/stream?client_id=…".
        string url = BASE_URL;
        url += id+ "/stream";
        url += "?client_id="+CLIENT_ID;

        StartCoroutine(DownloadSong(url)); 
    }

    private IEnumerator DownloadSong(string url)
    {

        WWW www = new WWW(url);

        StartCoroutine(waitForDownloadEnd(www));

        yield return www;

        // A failed download leaves the level instead of handing NewSong a clip that isn't there.
        if (!string.IsNullOrEmpty(www.error)) {
            QuitToStartMenu();
            yield break;
        }

        // Decodes the response as a non-streamed MPEG clip, then hands it to both RhythmTool for
        // analysis and the AudioSource for playback.
        audioClip = www.GetAudioClip(false, false, AudioType.MPEG);

        rhythmTool.NewSong(audioClip);
        GetComponent<AudioSource>().clip = audioClip;
    }

    private IEnumerator waitForDownloadEnd(WWW www)
    {
        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Runs on each timing update. It stretches TimeKeeper's x scale to elapsed/length × 16, so
    /// halfway through the song the scale is 8.
    /// </summary>
    void TimingUpdate(int index, float interpolation, float beatLength, float beatTime) {
        float songLength = audioClip.length;
        float elapsedTimeSeconds = rhythmTool.TimeSeconds(index);
        float timeScale = (elapsedTimeSeconds * 16) / songLength;
        Vector3 scale = TimeKeeper.transform.localScale;
        scale.x = timeScale;

        TimeKeeper.transform.localScale = scale;

        // Notes are generated 300 frames at a time, once analysis has passed the end of that
        // chunk; the song's last, shorter chunk once the whole song is analysed.
        if (rhythmTool.lastFrame > lastAnalyzedIndex + 300 || (rhythmTool.lastFrame == rhythmTool.totalFrames - 1 && rhythmTool.lastFrame >= lastAnalyzedIndex)) {
            // The end is clamped to totalFrames. With 1000 frames the chunks are 0–300, 300–600,
            // 600–900 and 900–1000.
            MakePartialLevel(lastAnalyzedIndex, Mathf.Min(lastAnalyzedIndex + 300, rhythmTool.totalFrames));
            lastAnalyzedIndex += 300;
        }
    }

    public void OnBeat(Beat beat) {
    }

    public void OnOnset(OnsetType type, Onset onset) {
    }

    private int OnsentDistance(Onset first, Onset second) {
        return first.index - second.index;
    }

    /// <summary>
    /// Rank selects the x column: ranks 2, 3 and 4 map to 3.75, 9.25 and 11.75, and every other
    /// rank maps to 1.25. The note is registered both in Obstacles, which is moved, and in toCheck.
    /// </summary>
    private void addSingleNote(Onset onset) {
        float[] positions = {1.25f, 1.25f, 3.75f, 9.25f, 11.75f, 1.25f, 1.25f, 1.25f, 1.25f};
        float xPosition = positions[onset.rank];
        SyncObject n = lg.CreateTouchableNote(onset.index, xPosition);

        n.onset = onset;
        lg.Obstacles.Add(n);
        lg.toCheck.Add(n);
    }

    private void addLongNote(Onset onset, int delta) {
        float[] positions = {1.25f, 1.25f, 3.75f, 9.25f, 11.75f, 1.25f, 1.25f, 1.25f, 1.25f};
        float xPosition = positions[onset.rank];
        // The length is the frame gap scaled by 0.75 and the level speed. A gap of 60 at speed 0.5
        // gives 22.5 world units.
        float longNoteLength = delta * 0.75f * GameMode.levelSpeed;
        SyncObject n = lg.CreateLongPressNote(onset.index, xPosition, longNoteLength, 1);

        n.onset = onset;
        lg.Obstacles.Add(n);
        lg.toCheck.Add(n);
    }

    /// <summary>
    /// Sorts an onset into its column by rank and keeps it only if more than
    /// GameMode.toleratedDelta frames passed since the previous onset in that column. A dropped
    /// onset still updates the last index, so a dense run keeps being dropped.
    /// </summary>
    private void SaveNotesColumns(Onset onset) {
        int[] rankToColumn = { 0, 0, 1, 2, 3, 0, 0, 0, 0};

        // The first onset in a column gets a delta of 1000, so it is kept unless toleratedDelta is
        // at least 1000. A stored index of 0 counts as no previous onset.
        int delta = 1000;
        if (lastOnsetIndexes[rankToColumn[onset.rank]] > 0) {
            delta = onset.index - lastOnsetIndexes[rankToColumn[onset.rank]];
        }
        lastOnsetIndexes[rankToColumn[onset.rank]] = onset.index;

        if (delta > GameMode.toleratedDelta) {
            analyzedOnsets[rankToColumn[onset.rank]].Add(onset);
        }
    }

    private List<Onset>[] analyzedOnsets;

    int lastAnalyzedIndex = 0;
    int totalAnalyzedFrames = 0;
    
    private void MakePartialLevel(int startingIndex, int endingIndex) {
        // Rebuilt for each chunk, so pairing never spans two chunks.
        analyzedOnsets = new List<Onset>[] { new List<Onset>(), new List<Onset>(), new List<Onset>(), new List<Onset>() };

        for (int i = startingIndex; i < endingIndex; i++) {
            if (rhythmTool.all.GetOnset(i) != null) {
                SaveNotesColumns(rhythmTool.all.GetOnset(i));
            }
        }

        foreach (List<Onset> analyzedOnset in analyzedOnsets) {
            // Walks each column in pairs. If the second onset is more than 40 frames after the
            // first, the first becomes a long note spanning the gap; otherwise it is a single
            // note. The second is always a single note. For indexes 100 and 160 this gives a long
            // note at 100 and a single at 160. With an odd count, the column's last onset is left
            // out.
            for (int i = 0; i < analyzedOnset.Count - 1; i += 2) { 
                int delta = analyzedOnset[i+1].index - analyzedOnset[i].index;
                if (delta > 40) { 
                    addLongNote(analyzedOnset[i], delta);
                } else {

                    addSingleNote(analyzedOnset[i]);
                } 
                addSingleNote(analyzedOnset[i+1]); 
            }
        }
    }

    /// <summary>
    /// Creates a single note for each onset where index × frameLength exceeds 2. It then folds runs
    /// of neighbouring obstacles in the same x column into one long press note. The note's length
    /// runs from the first to the last index of the run, and the run's pieces are destroyed.
    /// </summary>
    private void MakePreAnalisys() {
        foreach (KeyValuePair<int, Onset> entry in rhythmTool.all.onsets) {
            if (entry.Value.index * rhythmTool.frameLength > 2) {
                float[] positions = { 1.25f, 1.25f, 3.75f, 9.25f, 11.75f, 1.25f, 1.25f, 1.25f, 1.25f };
                float xPosition = positions[entry.Value.rank];
                SyncObject n = lg.CreateTouchableNote(entry.Value.index, xPosition);
                n.onset = entry.Value;
                lg.Obstacles.Add(n);
                lg.toCheck.Add(n);
            }
        }

        for (int i = 0; i < lg.Obstacles.Count - 1; i++) {
            SyncObject current = lg.Obstacles[i];
            bool foundLongNote = false;

            float[] positions = { 1.25f, 1.25f, 3.75f, 9.25f, 11.75f, 1.25f, 1.25f, 1.25f, 1.25f };
            // Inner loop advances i past the whole run. The bounds check stops it at the list's
            // second-to-last slot.
            while (positions[lg.Obstacles[i].onset.rank] == positions[lg.Obstacles[i + 1].onset.rank]) {
                foundLongNote = true;

                if (current.sameLine == null) {
                    current.sameLine = new List<SyncObject> { };
                }

                current.sameLine.Add(lg.Obstacles[i + 1]);
                i++;
                if (i >= lg.Obstacles.Count - 1) {
                    break;
                }

            }

            if (foundLongNote) {
                longNotes.Add(current);
            }
        }

        foreach (SyncObject n in longNotes) {
            float[] positions = { 1.25f, 1.25f, 3.75f, 9.25f, 11.75f, 1.25f, 1.25f, 1.25f, 1.25f };
            float x = n.transform.position.x;
            int index = n.onset.index;
            float size = n.sameLine[n.sameLine.Count - 1].index * GameMode.levelSpeed - n.index * GameMode.levelSpeed;
            SyncObject final = lg.CreateLongPressNote(index, x, size, n.sameLine.Count);

            lg.Obstacles.Add(final);
            lg.toCheck.Add(final);

            lg.Obstacles.Remove(n);
            foreach (SyncObject sameCol in n.sameLine) {
                lg.Obstacles.Remove(sameCol);
                Destroy(sameCol.gameObject);
            }
            Destroy(n.gameObject);
        }
    }

    private void OnSongLoaded(string name, int totalFrames) {
        // Update stays idle until RhythmTool reports songLoaded. This flag and the SONG_LOADED
        // event inform other listeners.
        SongLoaded = true;

        EventManager.TriggerEvent(Events.SONG_LOADED, null);
        PersistentUI.instance.hideLoadingScreen();
    }

    public void RestartLevel() {
        Time.timeScale = 1;
        PersistentUI.instance.showLoadingScreen(() => { SceneManager.LoadSceneAsync("General"); });
    }

    public void QuitToStartMenu() {
        Time.timeScale = 1;
        PersistentUI.instance.showLoadingScreen(() => { SceneManager.LoadSceneAsync("Walkman Menu"); });
    }

    public void SongEnded() {
        // Each mode copies the GameController totals into its own record type, keeps it in
        // GameMode for the report scene, and saves it through Store.
        if (GameMode.current == GameMode.CLOUD) {
            var record = new Record();
            record.title = GameMode.SelectedSong.title;
            record.score = ctrl.score;
            record.PercentNotes = ctrl.PercentNotes;
            record.TotalNotes = ctrl.totalNotes;
            record.TakenNotes = ctrl.collectedNotes;
            record.soundcloud_id = GameMode.SelectedSong.id;
            GameMode.CurrentCloudRecord = record;

            Store.instance.AddSong(record);
        }

        if (GameMode.current == GameMode.STORY) {
            var record = new StoryRecord();
            record.title = ctrl.CurrentSong;
            record.score = ctrl.score;
            record.PercentNotes = ctrl.PercentNotes;
            record.TotalNotes = ctrl.totalNotes;
            record.TakenNotes = ctrl.collectedNotes;
            record.levelNumber = GameMode.CurrentSongInStory;
            GameMode.CurrentStoryRecord = record;

            Store.instance.AddStorySong(record);
        }

        PersistentUI.instance.showLoadingScreen(() => { SceneManager.LoadSceneAsync("report_level"); });
    }


    /// <summary>
    /// Overwrites the controller's score and percentage before the shared end-of-song path reads
    /// them.
    /// </summary>
    public void SongEnded(int score, int percent) {
        ctrl.PercentNotes = percent;
        ctrl.score = score;

        SongEnded();
    }

    void Update() {
        if (!rhythmTool.songLoaded) {
            return;
        }

        // Moves notes inside the window first. Then RemoveObstacles scrolls and culls the ones
        // that left it.
        lg.UpdateObstacles();
        lg.RemoveObstacles();
    }

}
