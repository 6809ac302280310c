/*
 * Keeps saved progress in one State object and rewrites a binary file under the persistent data
 * path after each change. Awake makes the first Store a scene-surviving singleton, loads the file
 * if present, and zeroes the daily cloud play count when the stored day isn't today. Score methods
 * keep one record per soundcloud_id or story level and replace it only on a higher score. Load
 * accepts only the state types, through StateBinder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class StoryRecord
{
	public string title;
    public string author;
	public int score;
	public int TotalNotes;
    public int TakenNotes;
    public int Combos;
    public int PercentNotes;
    public int levelNumber = 1;
}

[Serializable]
public class Record : StoryRecord
{
	public string soundcloud_id;
}

[Serializable]
public class State
{
    public List<Record> records;
    public List<StoryRecord> storyRecords;
    public int storySongsPlayed;
    public int cloudSongsPlayed;
    public bool tutorialDone;
    public bool unlocked;
    public DateTime Date;
    public bool walkmanTutorial;
    /// <summary>
    /// These flags start true, meaning the tutorial is still due; the matching ...Done method
    /// clears one and saves.
    /// </summary>
    public bool singleNoteTutorial = true;
    public bool longNoteTutorial = true;
    public bool batteryTutorial = true;
    
}

sealed class StateBinder : SerializationBinder
{
    /// <summary>
    /// Any type outside this list, or a name that doesn't resolve, makes Deserialize throw
    /// SerializationException.
    /// </summary>
    static readonly Type[] allowedTypes =
    {
        typeof(State), typeof(Record), typeof(StoryRecord),
        typeof(List<Record>), typeof(List<StoryRecord>),
        typeof(Record[]), typeof(StoryRecord[]), typeof(DateTime)
    };

    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || Array.IndexOf(allowedTypes, type) < 0)
        {
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
        return type;
    }
}

public class Store : MonoBehaviour
{
	public State state;
	public static Store instance;
	string savepath = "/store.gd";

	void Awake()
	{
        // A later duplicate destroys itself and returns before touching state, so the first
        // instance's data is kept.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
       
        // Defaults give empty lists when no save exists; Load replaces the whole State when one
        // does.
        this.state = new State();
        this.state.records = new List<Record>();
        this.state.storyRecords = new List<StoryRecord>();

        Load();
        // Date stores only the day. Any other day, including the default DateTime of a fresh
        // State, resets cloudSongsPlayed and saves.
        if (state.Date == System.DateTime.Now.Date)
        {
            //Do nothing
        }
        else
        {
            state.Date = System.DateTime.Now.Date;
            state.cloudSongsPlayed = 0;
            Save();
        }

        
		
    }

    public void SingleNoteTutorialDone()
    {
        state.singleNoteTutorial = false;
        Save();
    }
    public void LongNoteTutorialDone()
    {
        state.longNoteTutorial = false;
        Save();
    }
    public void batteryTutorialDone()
    {
        state.batteryTutorial = false;
        Save();
    }
    public void walkmanTutorialDone()
    {
        state.walkmanTutorial = false;
        Save();
    }


    public void CloudSongPlayed()
    {
        state.cloudSongsPlayed += 1;
        Save();
    }

    public void AddSong(Record song)
	{
		// Example: a stored record with score 500 ignores a new 450 and is replaced by 620; Save
		// runs either way.
		var idx = state.records.FindIndex(ind => ind.soundcloud_id == song.soundcloud_id);
		if (idx == -1)
		{
			state.records.Add(song);
		}
		else if (song.score > state.records[idx].score)
		{
			state.records[idx] = song;
		}
		Save();
	}

	public List<Record> GetRecords()
	{
		return state.records;
	}

    public int GetStorySongsPlayed()
    {
        return state.storySongsPlayed;
    }

    public bool GetTutorialDone()
    {
        return state.tutorialDone;
    }


    public void AddStorySong(StoryRecord song)
    {
        // Also marks the tutorial done, which saves once more before the final Save.
        instance.SetTutorialDone();
        // storySongsPlayed holds the highest level reached, not a count: replaying level 2 after
        // level 4 leaves 4.
        if(song.levelNumber > state.storySongsPlayed)
        {
            state.storySongsPlayed = song.levelNumber;
        }     


        if (state.storyRecords.Count == 0)
        {
            state.storyRecords.Add(song);        
        }
        else { 
            var idx = state.storyRecords.FindIndex(ind => ind.levelNumber == song.levelNumber);
            if (idx == -1)
		    {
			    state.storyRecords.Add(song);
		    }
		    else if (song.score > state.storyRecords[idx].score)
		    {
			    state.storyRecords[idx] = song;
            }
        }
        Save();
    }

    public void SetTutorialDone()
    {
        state.tutorialDone = true;
        Save();
    }

    public void Unlock()
    {
        state.unlocked = true;
        Save();
    }

    public List<StoryRecord> GetStoryRecords()
    {
        return state.storyRecords;
    }

	/// <summary>
	/// File.Create truncates, so each call writes the full State over the previous save.
	/// </summary>
	public void Save()
	{
		BinaryFormatter bf = new BinaryFormatter();
		//Application.persistentDataPath is a string, so if you wanted you can put that into debug.log if you want to know where save games are located
        FileStream file = File.Create(Application.persistentDataPath + this.savepath); //you can call it anything you want
		bf.Serialize(file, this.state);
		file.Close();
	}

	public void Load()
	{
		if (File.Exists(Application.persistentDataPath + this.savepath))
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new StateBinder();
			using (FileStream file = File.Open(Application.persistentDataPath + this.savepath, FileMode.Open))
			{
				this.state = (State)bf.Deserialize(file);
			}
            // Resumes at the level after the highest one played, capped at 7: 3 gives 4, and 6 or
            // more gives 7. instance is already set by Awake before Load runs.
            GameMode.CurrentSongInStory = instance.GetStorySongsPlayed() + 1;
            if (GameMode.CurrentSongInStory > 7){
                GameMode.CurrentSongInStory = 7;
            }

        }
	}
}
