/*
 * Checks the rules behind scoring, saving, reporting, battery drain and note placement, each
 * against concrete numbers. Play tests reuse Game and Report, while save-loading tests write a
 * store.gd file themselves with BinaryFormatter and start Game.New on its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>The rules the game rests on, each where a fault would break it.</summary>
public class RuleTests
{
    [Fact]
    public void GameControllerCountsAccuracyLongNotesAndMisses()
    {
        Game.New(tutorials: false);
        Game.StartStory();
        Game.PlayOnTime(() => Game.Ctrl.collectedNotes == 1);
        // After one hit, PercentNotes is the integer share of 100 one note earns: with 40 notes,
        // 100 / 40 gives 2.
        Assert.Equal(100 / Game.Ctrl.totalNotes, Game.Ctrl.PercentNotes);

        // An early tap scores below zero: a miss that resets the combo.
        TouchableNote early = Game.All<TouchableNote>().Where(n => Game.Frame(n) - Game.Rhythm.currentFrame > 10).OrderBy(Game.Frame).First();
        Game.Tap(early);
        Assert.True(early.score < 0);
        Assert.Equal("COMBO: 0", Game.Text("Combo"));
        Assert.Equal("MISS", Game.All<FloatingText>().Last().GetComponent<UnityEngine.UI.Text>().text);
        // The miss leaves the collected count at the single earlier hit.
        Assert.Equal(1, Game.Ctrl.collectedNotes);

        // A finger held off every note while a long note scrolls past below it scores nothing.
        int score = Game.Ctrl.score;
        // A finger pressed at (6.5, 5) stays off every note until a long note's collider drops
        // below y 4; the score and count must not change.
        Input.Press(new Vector2(6.5f, 5));
        Game.Frames(3000, () => Game.All<LongNote>().Any(l => l.GetComponent<Collider2D>().bounds.max.y < 4));
        Input.Release();
        Engine.Frame();
        Assert.Equal(score, Game.Ctrl.score);
        Assert.Equal(1, Game.Ctrl.collectedNotes);

        // A long note held from its start by a second finger, measured at that finger, scores its held
        // share of 11, counts as a note and adds to the combo for each whole unit held.
        Game.Frames(3000, () => Game.All<LongNote>().Any(l => l.transform.position.y < 1.4f && l.transform.position.y > 0));
        LongNote hold = Game.All<LongNote>().First(l => l.transform.position.y < 1.4f && l.transform.position.y > 0);
        string combo = Game.Text("Combo");
        Input.Press(new Vector2(6.5f, 5));
        // The first finger is pressed again, and a second finger, index 1, holds the long note, so
        // the scoring must follow that finger.
        Input.Press(new Vector2(hold.transform.position.x, 1.5f), 1);
        Game.Frames(600, () => hold.tappedPortion != 0);
        Input.Release(1);
        Input.Release();
        Engine.Frame();
        Assert.True(hold.tappedPortion > 0.5f);
        // The score grows by the held share of 11, truncated: a portion of 0.8 adds 8.
        Assert.Equal(score + (int)(hold.tappedPortion * 11), Game.Ctrl.score);
        Assert.Equal(2, Game.Ctrl.collectedNotes);
        // The wave effect sits at the holding finger's y.
        Assert.Equal(1.5f, hold.waveEffect.transform.position.y);
        // The combo grows by 1 for the note plus whole units held, truncated. For example, a
        // portion of 0.8 on a sprite 5 high adds 1 + 4 = 5.
        Assert.Equal("COMBO: " + (int.Parse(combo.Split(' ')[1]) + 1 + (int)(hold.tappedPortion * hold.GetComponent<SpriteRenderer>().size.y)), Game.Text("Combo"));
    }

    [Fact]
    public void StoreKeepsOnlyABetterScore()
    {
        Game.New();
        Store store = Store.instance;
        store.AddSong(new Record { soundcloud_id = "1", score = 10, title = "first" });
        // An equal score keeps the first record; only a strictly higher one replaces it.
        store.AddSong(new Record { soundcloud_id = "1", score = 10, title = "equal" });
        Assert.Equal("first", store.GetRecords().Single().title);
        store.AddSong(new Record { soundcloud_id = "1", score = 11, title = "better" });
        Assert.Equal("better", store.GetRecords().Single().title);
        store.AddStorySong(new StoryRecord { levelNumber = 3, score = 5, title = "first" });
        store.AddStorySong(new StoryRecord { levelNumber = 3, score = 5, title = "equal" });
        store.AddStorySong(new StoryRecord { levelNumber = 1, score = 9, title = "level 1" });
        // Story records keep insertion order, not level order, and a better score replaces the
        // entry in place at index 0.
        Assert.Equal(new[] { "first", "level 1" }, store.GetStoryRecords().Select(r => r.title));
        store.AddStorySong(new StoryRecord { levelNumber = 3, score = 6, title = "better" });
        Assert.Equal("better", store.GetStoryRecords()[0].title);
        // Four adds leave the story count at 3, so it isn't one per call.
        Assert.Equal(3, store.GetStorySongsPlayed());
    }

    static string SaveOf(object state)
    {
        // Writes the object as store.gd in a new temporary folder and returns the folder for
        // Game.New.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid())).FullName;
        using FileStream file = File.Create(Path.Combine(folder, "store.gd"));
#pragma warning disable SYSLIB0011
        new BinaryFormatter().Serialize(file, state);
#pragma warning restore SYSLIB0011
        return folder;
    }

    [Fact]
    public void StoreLoadsOnlyItsOwnTypesResetsTheDayAndCapsTheStory()
    {
        // A dictionary isn't a State, so the store logs an unexpected type and starts empty.
        Game.New(SaveOf(new Dictionary<string, string> { ["a"] = "b" }));
        Assert.Contains("Unexpected type in save file", Game.Log.ToString());
        Assert.Empty(Store.instance.state.records);

        // A save dated yesterday resets the daily cloud count to 0 and keeps seven story songs,
        // which set the current level to 7.
        var yesterday = new State { records = new List<Record>(), storyRecords = new List<StoryRecord>(), cloudSongsPlayed = 3, storySongsPlayed = 7, Date = DateTime.Now.Date.AddDays(-1) };
        Game.New(SaveOf(yesterday));
        Assert.Equal(0, Store.instance.state.cloudSongsPlayed);
        Assert.Equal(7, GameMode.CurrentSongInStory);
    }

    [Fact]
    public void ReportFailsBelowSixtyRatesDifficultyAndStarsAndEndsTheStoryAfterSeven()
    {
        // 59% is below the 60% pass mark, and 149 notes rate EASY.
        Report.Show(GameMode.STORY, 59, 149, 1);
        Assert.Equal("SONG NOT RECORDED", Game.Text("Message"));
        Assert.NotNull(GameObject.Find("Replay"));
        Assert.NotNull(GameObject.Find("LevelFailed"));
        Assert.Null(GameObject.Find("Continue"));
        Assert.Equal("DIFF: EASY", Game.Text("Difficulty"));

        // The difficulty bands: 150 to 300 notes rate MEDIUM, and 301 rates HARD.
        foreach (var (notes, difficulty) in new[] { (150, "MEDIUM"), (300, "MEDIUM"), (301, "HARD") })
        {
            Report.Show(GameMode.CLOUD, 60, notes, 1);
            Assert.Equal("DIFF: " + difficulty, Game.Text("Difficulty"));
        }
        // The star bands: up to 70% gives none, 71 to 80 gives one, 81 to 90 gives two, and 91 or
        // more gives three, after 150 frames for them to appear.
        foreach (var (percent, stars) in new[] { (70, 0), (71, 1), (80, 1), (81, 2), (90, 2), (91, 3) })
        {
            Report.Show(GameMode.CLOUD, percent, 10, 1);
            Game.Frames(150);
            Assert.Equal(stars, new[] { "Star1", "Star2", "Star3" }.Count(s => GameObject.Find(s) != null));
        }
        // Continuing from level 7 ends the story.
        Report.Show(GameMode.STORY, 90, 10, 7);
        Game.Run("click Continue", "wait 1");
        Assert.Equal("EndStory", Game.Scene);
    }

    /// <summary>Runs until untaken notes scroll off, and checks the battery lost perNote for each.</summary>
    static void DrainsPerNote(float perNote)
    {
        // Each frame, the notes not yet taken are snapshotted first, so a destroyed one then
        // compares equal to null and is counted. For example, two notes lost at 0.2 from 1.0 leave
        // 0.6, to 4 decimals.
        float before = HealthBar.instance.barDisplay;
        int gone = 0;
        for (int i = 0; i < 3000 && gone == 0; i++)
        {
            var untaken = Game.All<SyncObject>().Where(n => !n.noteTaken).ToList();
            Engine.Frame();
            gone = untaken.Count(n => n == null);
        }
        Assert.True(gone > 0);
        Assert.Equal(before - gone * perNote, HealthBar.instance.barDisplay, 4);
    }

    [Fact]
    public void UntakenNotesDrainTheBatteryUntilTheLevelFails()
    {
        Game.New(tutorials: false);
        // Level 5 drains 0.2 per untaken note; the cloud track below drains 0.1.
        GameMode.CurrentSongInStory = 5;
        Game.StartStory();
        DrainsPerNote(0.2f);
        // Leaves less than one note's drain, so the next missed note fails the level.
        HealthBar.instance.barDisplay = 0.05f;
        Game.ToReport();
        Assert.Equal("SONG NOT RECORDED", Game.Text("Message"));
        Assert.NotNull(GameObject.Find("Replay"));
        // A failed level is still saved, with 0%.
        Assert.Equal(0, Store.instance.state.storyRecords.Single().PercentNotes);

        using var api = Api.Start();
        Game.Load("Cloud_load");
        Game.Run("send Search search boss", "click SongButton(Clone)", "wait 1", "click TapToPlay");
        DrainsPerNote(0.1f);
    }

    [Fact]
    public void NotesAreThinnedPerLaneAndWideGapsMakeLongNotes()
    {
        Game.New(tutorials: false);
        Game.StartStory();
        var notes = Game.All<SyncObject>();
        // Every note lands on an onset, and there are fewer notes than onsets in the first 300
        // frames.
        Assert.True(notes.Length > 0 && notes.All(n => Game.Rhythm.all.GetOnset(n.index) != null));
        Assert.True(notes.Length < Game.Rhythm.all.onsets.Keys.Count(i => i < 300));
        foreach (var lane in notes.GroupBy(n => n.transform.position.x))
        {
            int[] frames = lane.Select(n => n.index).OrderBy(i => i).ToArray();
            // Each pair is a note and its predecessor in the lane, which must be more than the
            // tolerated gap apart.
            Assert.All(frames.Skip(1).Zip(frames), p => Assert.True(p.First - p.Second > GameMode.toleratedDelta));
            foreach (LongNote l in lane.Select(n => n.GetComponent<LongNote>()).Where(l => l != null))
            {
                int gap = frames.First(i => i > Game.Frame(l)) - Game.Frame(l);
                Assert.True(gap > 40);
                // A long note's height is its gap times 0.75 times the level speed: a gap of 60 at
                // speed 2 gives 90.
                Assert.Equal(gap * 0.75f * GameMode.levelSpeed, l.GetComponent<SpriteRenderer>().size.y, 3);
            }
        }
        Assert.NotEmpty(Game.All<LongNote>());

        // The song's last, shorter chunk gets its notes too.
        Game.Frames(Game.Rhythm.lastFrame / 300 + 1);
        // The last chunk starts at (lastFrame - 1) / 300 * 300: a last frame of 1000 gives 900.
        Assert.Contains(Game.All<SyncObject>(), n => n.index >= (Game.Rhythm.lastFrame - 1) / 300 * 300);
    }

    [Fact]
    public void SearchShowsUnlockAfterThreeSongsADayAndErrorsWhenTheApiIsDown()
    {
        // A free port with no listener makes every API request fail.
        Scenes.TrackApi = "http://127.0.0.1:" + Server.FreePort();
        Game.New();
        // Three cloud plays in a day bring up the unlock screen.
        for (int i = 0; i < 3; i++) Store.instance.CloudSongPlayed();
        Game.Load("Cloud_load");
        Assert.NotNull(GameObject.Find("UnlockScreen"));
        Game.Run("click Cancel");
        Assert.Null(GameObject.Find("UnlockScreen"));
        // After Cancel, a search against the dead port shows ErrorScreen.
        Game.Run("send Search search drum");
        Assert.NotNull(GameObject.Find("ErrorScreen"));
        Game.Load("Cloud_load");
        Game.Run("click Unlock", "wait 1");
        Assert.Equal("store", Game.Scene);
        // Once unlocked, the cloud screen no longer shows the unlock prompt.
        Store.instance.Unlock();
        Game.Load("Cloud_load");
        Assert.Null(GameObject.Find("UnlockScreen"));
    }
}
