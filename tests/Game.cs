using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the game as a person would through the host: its commands, frames and touches.</summary>
static class Game
{
    public static StringWriter Log;

    /// <summary>A fresh engine at the title, with its own save folder (or the one given, to start again on a save).</summary>
    public static string New(string dataPath = null, bool tutorials = true)
    {
        Engine.Reset();
        GameMode.current = null;
        GameMode.CurrentSongInStory = 1;
        Console.SetOut(Log = new StringWriter());
        Application.persistentDataPath = dataPath ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid())).FullName;
        Program.Start();
        if (!tutorials) { Store.instance.state.singleNoteTutorial = false; Store.instance.state.longNoteTutorial = false; }
        return Application.persistentDataPath;
    }

    public static void Run(params string[] commands)
    {
        foreach (string c in commands) Assert.Equal(c + ": ", c + ": " + Program.Execute(c));
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    public static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    public static void Load(string scene)
    {
        SceneManager.LoadSceneAsync(scene);
        Engine.Frame();
        Engine.Frame();
    }

    public static void Frames(int n, Func<bool> until = null)
    {
        for (int i = 0; i < n && !(until?.Invoke() ?? false); i++) Engine.Frame();
    }

    /// <summary>From the title into the level of the mode given, started by TapToPlay once the song has loaded.</summary>
    public static void StartStory()
    {
        Run("click Title", "wait 1", "click Story", "wait 1", "click TapToPlay");
        Assert.True(Rhythm.isPlaying);
    }

    public static RhythmTool Rhythm => InputManager.instance.rhythmTool;

    public static GameController Ctrl => InputManager.instance.GetComponent<GameController>();

    public static int Frame(Component note) => note.GetComponent<SyncObject>().index;

    /// <summary>Touches and lifts a note in one tap (two frames), diff frames before its own frame.</summary>
    public static void Tap(Component note)
    {
        Input.Press(new Vector2(note.transform.position.x, note.transform.position.y + 0.5f));
        Engine.Frame();
        Input.Release();
        Engine.Frame();
    }

    /// <summary>Plays on, tapping each single note at its frame, until the condition holds or the song is over.</summary>
    public static void PlayOnTime(Func<bool> until, int maxFrames = 3000)
    {
        var tapped = new HashSet<TouchableNote>();
        for (int i = 0; i < maxFrames && Scene == "General" && !until(); i++)
        {
            TouchableNote due = UnityEngine.Object.FindObjectsOfType<TouchableNote>()
                .FirstOrDefault(n => !tapped.Contains(n) && Math.Abs(Frame(n) - Rhythm.currentFrame) <= 1);
            if (due == null) { Engine.Frame(); continue; }
            tapped.Add(due);
            Tap(due);
        }
    }

    public static void ToReport() => Frames(3000, () => Scene == "report_level");

    public static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
}

/// <summary>The report of a level of the mode given, reached with a record of that accuracy and note count.</summary>
static class Report
{
    public static void Show(string mode, int percent, int totalNotes, int level)
    {
        Game.New();
        Game.Load("General");
        GameMode.current = mode;
        GameMode.CurrentSongInStory = level;
        StoryRecord r = mode == GameMode.CLOUD ? new Record { soundcloud_id = "1003" } : new StoryRecord();
        r.title = "Song";
        r.PercentNotes = percent;
        r.TotalNotes = totalNotes;
        r.levelNumber = level;
        GameMode.CurrentStoryRecord = r;
        GameMode.CurrentCloudRecord = r as Record;
        Game.Load("report_level");
    }
}

/// <summary>The track API replacement on a free loopback port, with the game's setting pointed at it.</summary>
sealed class Api : IDisposable
{
    System.Net.HttpListener listener;

    public static Api Start()
    {
        int port = Server.FreePort();
        Scenes.TrackApi = "http://127.0.0.1:" + port;
        return new Api { listener = Server.Start(port) };
    }

    public void Dispose() => listener.Close();
}
