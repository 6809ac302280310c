/*
 * Plays each scene of the game end to end through the Game helpers, as a person would. Each test
 * starts a fresh engine with Game.New, using its own temporary save folder, or a given one to
 * reopen a save. It then issues host commands through Game.Run, which fails unless each command
 * returns an empty result, and advances time with Game.Frames or PlayOnTime. Finally it checks
 * scene names, UI texts, live objects and Store state. Tests that need tracks wrap Api.Start in a
 * using so the loopback listener closes when the test ends.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One short test for each part of the game, through the host as a person would play.</summary>
public class PlayTests
{
    /// <summary>
    /// Exact x positions of the four note lanes; the story test requires every SyncObject to sit on
    /// one of them.
    /// </summary>
    static readonly float[] Lanes = { 1.25f, 3.75f, 9.25f, 11.75f };

    [Fact]
    public void TitleOpensTheMenu()
    {
        Game.New();
        // Each scene-changing click is followed by a one-second wait command before the scene name
        // is read.
        Game.Run("click Title", "wait 1");
        Assert.Equal("Walkman Menu", Game.Scene);
    }

    [Fact]
    public void MenuStartsTheSavedStoryLevelAndOpensSearchAndRecords()
    {
        string save = Game.New();
        Store.instance.AddStorySong(new StoryRecord { title = "Level 3", levelNumber = 3 });
        // The first New only writes the level-3 record; restarting on the same folder makes the
        // menu read it back, so Story opens one level past it, "Song 4".
        Game.New(save);
        Game.Run("click Title", "wait 1", "click Story", "wait 1");
        Assert.Equal("General", Game.Scene);
        Assert.Equal("Song 4", Game.Text("NowPlaying"));
        // Load returns to the menu directly, running two frames after the async load, instead of
        // navigating back.
        Game.Load("Walkman Menu");
        Game.Run("click Cloud", "wait 1");
        Assert.Equal("Cloud_load", Game.Scene);
        Game.Load("Walkman Menu");
        Game.Run("click Records", "wait 1");
        Assert.Equal("Records", Game.Scene);
    }

    [Fact]
    public void StoryLevelIsPlayedToItsReportAndRecorded()
    {
        // Tutorials are off so no tutorial freeze interrupts the notes played below.
        Game.New(tutorials: false);
        Game.StartStory();
        Assert.Null(GameObject.Find("LevelLoading"));
        // Waits at most 100 frames for the first touchable note to appear.
        Game.Frames(100, () => Game.All<TouchableNote>().Length > 0);
        Assert.All(Game.All<SyncObject>(), n => Assert.Contains(n.transform.position.x, Lanes));
        Game.PlayOnTime(() => Game.Ctrl.collectedNotes == 1);
        Assert.Contains(Game.Text("floatingText"), new[] { "GOOD", "GREAT", "PERFECT" });
        Assert.Equal("COMBO: 1", Game.Text("Combo"));
        // A hit scales at least one white column wider than 1.
        Assert.Contains(Game.All<WhiteColumn>(), c => c.transform.localScale.x > 1);
        Assert.Equal("SCORE: " + Game.Ctrl.score, Game.Text("Score"));
        // The sparks of a hit fly toward Adia.
        ParticleSystem sparks = GameObject.Find("ParticleExplosion(Clone)").GetComponent<ParticleSystem>();
        var buffer = new ParticleSystem.Particle[100];
        Vector3 adia = InputManager.instance.Adia.transform.position;
        // True only if at least one particle is alive and every live one moves toward Adia in the
        // xy plane, with a positive dot product of velocity and offset. For example, velocity (1,
        // 0) with offset (2, 1) gives 2, which counts.
        bool TowardAdia() => sparks.GetParticles(buffer) is int n && n > 0
            && buffer.Take(n).All(p => p.velocity.x * (adia - p.position).x + p.velocity.y * (adia - p.position).y > 0);
        // Keeps playing for at most 30 steps until the sparks qualify.
        Game.PlayOnTime(TowardAdia, 30);
        Assert.True(TowardAdia());
        // A disabled column no longer pops on a hit.
        WhiteColumn[] columns = Game.All<WhiteColumn>();
        foreach (WhiteColumn c in columns) c.gameObject.SetActive(false);
        Game.Frames(20);
        int hits = Game.Ctrl.collectedNotes;
        Game.PlayOnTime(() => Game.Ctrl.collectedNotes > hits);
        // After the next hit, every disabled column still has x scale exactly 1.
        Assert.All(columns, c => Assert.Equal(1, c.transform.localScale.x));
        foreach (WhiteColumn c in columns) c.gameObject.SetActive(true);
        // A condition that never holds plays until the scene leaves General or 3000 steps pass.
        Game.PlayOnTime(() => false);
        Assert.True(Game.Ctrl.ComboSound.isPlaying);
        Game.ToReport();
        // Single requires exactly one story record, the level just played.
        StoryRecord record = Store.instance.state.storyRecords.Single();
        Assert.Equal(1, record.levelNumber);
        Assert.True(record.score > 0 && record.PercentNotes > 0);
        Assert.Equal("ACCURACY: " + record.PercentNotes + "%", Game.Text("Accuracy"));
    }

    [Fact]
    public void FirstSingleNoteFreezesTheLevelUntilTappedOncePerSave()
    {
        string save = Game.New();
        // Only the long-note tutorial is turned off, so the single-note freeze is the one under
        // test.
        Store.instance.state.longNoteTutorial = false;
        Game.StartStory();
        // A time scale of 0 marks the freeze; the rhythm frame must then stay put for 30 frames.
        Game.Frames(600, () => Time.timeScale == 0);
        int frozen = Game.Rhythm.currentFrame;
        Game.Frames(30);
        Assert.Equal(frozen, Game.Rhythm.currentFrame);
        Assert.NotNull(GameObject.Find("SingleNoteTutorial"));
        // Taps the lowest note on screen, the one that triggered the freeze.
        Game.Tap(Game.All<TouchableNote>().OrderBy(n => n.transform.position.y).First());
        Game.Frames(60);
        Assert.True(Game.Rhythm.currentFrame > frozen);
        Assert.Null(GameObject.Find("SingleNoteTutorial"));

        // Reopening the same save must not freeze again: after 600 frames the time scale is still
        // 1 and no tutorial shows.
        Game.New(save);
        Game.StartStory();
        Game.Frames(600);
        Assert.Equal(1, Time.timeScale);
        Assert.Null(GameObject.Find("SingleNoteTutorial"));
    }

    [Fact]
    public void PauseFreezesTheSongAndResumeGoesOn()
    {
        Game.New(tutorials: false);
        Game.StartStory();
        Game.Frames(60);
        Game.Run("click PauseButton");
        int frame = Game.Rhythm.currentFrame;
        // The background x is sampled to check that scrolling stops while paused and moves left,
        // to a smaller x, after resuming.
        float background = GameObject.Find("Background").transform.position.x;
        Game.Frames(60);
        Assert.Equal(frame, Game.Rhythm.currentFrame);
        Assert.Equal(background, GameObject.Find("Background").transform.position.x);
        Game.Run("click Resume", "wait 1");
        Assert.True(Game.Rhythm.currentFrame > frame);
        Assert.True(GameObject.Find("Background").transform.position.x < background);
        // Quitting from the pause menu returns to the main menu.
        Game.Run("click PauseButton", "click Quit", "wait 1");
        Assert.Equal("Walkman Menu", Game.Scene);
    }

    [Fact]
    public void PassedStoryReportContinuesToTheNextLevel()
    {
        // Shows the report for story level 2 with a record of 85% over 40 notes.
        Report.Show(GameMode.STORY, 85, 40, 2);
        Assert.Equal("SONG RECORDED!", Game.Text("Message"));
        Assert.Null(GameObject.Find("Replay"));
        // Waits 90 frames so the stars have time to appear.
        Game.Frames(90);
        Assert.NotNull(GameObject.Find("Star2"));
        Game.Run("click Continue", "wait 1");
        Assert.Equal("General", Game.Scene);
        // Continue moves from level 2 to level 3.
        Assert.Equal("Song 3", Game.Text("NowPlaying"));
    }

    [Fact]
    public void SearchListsTheTracksOfTheApi()
    {
        // Api.Start points the game at the loopback listener; the using closes it when the test
        // ends.
        using var api = Api.Start();
        Game.New();
        Game.Run("click Title", "wait 1", "click Cloud", "wait 1", "send Search search drum", "wait 0.1");
        SongButton found = Game.All<SongButton>().Single();
        // A button's first child text is the title, a space, a line break, then the uploader.
        Assert.Equal("Drum Loop One \nbeatmaker", found.GetComponentInChild().text);
        Assert.Equal(32, found.GetComponent<Image>().sprite.texture.width);
        // A non-ASCII query must still match its track.
        Game.Run("send Search search café");
        Assert.Equal("Café Brushes \nbrushes", Game.All<SongButton>().Single().GetComponentInChild().text);
        // A tag with no matches empties the list, shows NoResults and tints that tag's image cyan
        // (0, 1, 1).
        Game.Run("click Tag hip hop");
        Assert.Empty(Game.All<SongButton>());
        Assert.NotNull(GameObject.Find("NoResults"));
        Assert.Equal(new Color(0, 1, 1), GameObject.Find("Tag hip hop").GetComponent<Image>().color);
        Game.Run("send Search search", "click Playlist");
        // Splitting on space and line break keeps only the title part, and the playlist's order is
        // checked as well as its contents.
        Assert.Equal(new[] { "Boss Battle", "Drum Loop One", "Corner Break" }, Game.All<SongButton>().Select(b => b.GetComponentInChild().text.Split(" \n")[0]));
    }

    [Fact]
    public void CloudTrackIsDownloadedPlayedAndRecordedByItsId()
    {
        using var api = Api.Start();
        Game.New(tutorials: false);
        Game.Run("click Title", "wait 1", "click Cloud", "wait 1", "send Search search boss", "click SongButton(Clone)", "wait 1");
        Assert.Equal("Boss Battle", Game.Text("NowPlaying"));
        // Opening a cloud track counts one cloud song played before the level even starts.
        Assert.Equal(1, Store.instance.state.cloudSongsPlayed);
        Game.Run("click TapToPlay");
        Game.PlayOnTime(() => false);
        Game.ToReport();
        // The finished cloud level is recorded under its track id.
        Assert.Equal("1003", Store.instance.state.records.Single().soundcloud_id);
        Assert.NotNull(GameObject.Find("SearchMore"));
        // A track the API can't stream leaves the level for the menu.
        GameMode.SelectedSong = new Result { id = "0", title = "Gone" };
        Game.Load("General");
        Game.Run("wait 1");
        Assert.Equal("Walkman Menu", Game.Scene);
    }

    [Fact]
    public void RecordsListBothTabsWithStarsAndReplayARow()
    {
        Game.New();
        Game.Load("Records");
        // With nothing saved, the story tab shows NoStorySongs.
        Assert.NotNull(GameObject.Find("NoStorySongs"));
        Store.instance.AddStorySong(new StoryRecord { title = "Level 1", score = 120, PercentNotes = 85, levelNumber = 1 });
        Store.instance.AddSong(new Record { title = "Boss Battle", soundcloud_id = "1003", score = 300, PercentNotes = 95 });
        // Records is reloaded so the rows added above are read.
        Game.Load("Records");
        // Row holds title, score, percent and the active stars: two at 85% and three at 95% below.
        Assert.Equal(new[] { "Level 1", "120", "85 %", "Star_on_1", "Star_on_2" }, Row());
        Game.Run("click CloudTab");
        Assert.Equal(new[] { "Boss Battle", "300", "95 %", "Star_on_1", "Star_on_2", "Star_on_3" }, Row());
        Game.Run("click Tutorial", "wait 1", "click Tutorial");
        Assert.NotNull(GameObject.Find("StoryTutorial"));
        // Clicking the cloud row replays that track by its id.
        Game.Run("click RecordButton(Clone)", "wait 1");
        Assert.Equal("General", Game.Scene);
        Assert.Equal("1003", GameMode.SelectedSong.id);
    }

    /// <summary>
    /// Requires exactly one RecordButton. Its active children are read in transform order, so
    /// hidden stars drop out; children with a Text give their text, the others give their name.
    /// </summary>
    static string[] Row() => Game.All<RecordButton>().Single().transform.Cast<Transform>()
        .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Text>()?.text ?? t.gameObject.name).ToArray();

    [Fact]
    public void SavedStateIsReadBackByANewStore()
    {
        string save = Game.New();
        Store.instance.AddSong(new Record { title = "Boss Battle", soundcloud_id = "1003", score = 300 });
        Store.instance.CloudSongPlayed();
        // A restart on the same folder must read back both the record and the daily play count.
        Game.New(save);
        Assert.Equal("1003", Store.instance.state.records.Single().soundcloud_id);
        Assert.Equal(1, Store.instance.state.cloudSongsPlayed);
    }

    [Fact]
    public void AnalysisViewsDrawTheirLinesOnceTheClipLoads()
    {
        Game.New();
        Game.Load("Analysis");
        Game.Frames(3);
        // After three frames, at least 99 black lines are drawn and at least one white one.
        Assert.True(Debug.lines.Count(l => l.color.Equals(Color.black)) >= 99);
        Assert.Contains(Debug.lines, l => l.color.Equals(Color.white));
        Assert.Contains("Lines: 100 black", Program.Screen());
        // At the song's last frame it still draws its hundred frames.
        RhythmTool analysis = GameObject.Find("Analysis").GetComponent<RhythmTool>();
        // Runs to the clip's last frame, then one frame more, to check that the end still shows a
        // full hundred lines.
        Game.Frames(3000, () => analysis.currentFrame >= analysis.totalFrames - 1);
        Game.Frames(1);
        Assert.Contains("Lines: 100 black", Program.Screen());
        Game.Load("Basic");
        Game.Frames(3);
        // The Basic scene starts its rhythm tool on its own and draws red lines.
        Assert.True(GameObject.Find("Basic").GetComponent<RhythmTool>().isPlaying);
        Assert.Contains(Debug.lines, l => l.color.Equals(Color.red));
    }

    [Fact]
    public void EffectsPulseTintAndSwipe()
    {
        Game.New();
        Game.Load("Effects");
        Game.Frames(4);
        // After four frames, the glow has pulsed below scale 1.
        Assert.True(GameObject.Find("Glow").transform.localScale.x < 1);
        Assert.Contains("Line scale (0.5, 10, 0.5) colour RGBA(0.5, 0, 0, 1)", Program.Screen());
        // A drag from (1, 1) to (3, 1.5) is logged as a right swipe on the console, which Game.New
        // redirects to Game.Log.
        Game.Run("touch 1 1", "move 3 1.5", "release");
        Assert.Contains("Right", Game.Log.ToString());
    }
}

static class Extensions
{
    /// <summary>
    /// Returns the Text on the first child of the component's transform.
    /// </summary>
    public static Text GetComponentInChild(this Component c) => c.transform.GetChild(0).GetComponent<Text>();
}
