/*
 * Runs the song search screen. search and setTag restart getSongByTitle, and getPlaylist restarts
 * getPlaylistSongs; each first stops this component's running coroutines. Both coroutines show the
 * loading overlay during the web request and clear the list. On success they add one button per
 * track whose click calls SelectSong, and on failure they show the error screen. SelectSong
 * publishes the choice through static fields and the song-selected event before loading the
 * General scene. JsonHelper lets JsonUtility parse a top-level JSON array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Timers;
using Facebook.Unity;
using UnityEngine.Analytics;

using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;

public class SearchSong : MonoBehaviour
{
    public string CLIENT_ID = "YOUR_SOUNDCLOUD_CLIENT_ID";
    public string BASE_URL = "https://api.soundcloud.com/tracks/";
    public string PLAYLIST_URL = "https://api.soundcloud.com/playlists/358449666";
    public string song_title = string.Empty;
    public string selected_id;
    public Result[] results;
    public Text[] titles;
    public GameObject NoResults;
    public GameObject ErrorScreen;
        
	public Transform ScrollContent;
    public Result[] raccomended;

	public GameObject SongButton;
    public InputManager controller;
    public static Result SelectedSong;
    public Button[] tagButtons;
    public Button PollsoPlaylistButton;
    public GameObject loadingScreen;
    public GameObject UnlockScreen;
    /// <summary>
    /// Index of each tag's button in tagButtons, filled in Start; setTag throws
    /// KeyNotFoundException for a tag missing here.
    /// </summary>
    IDictionary<string, int> tagToIndex = new Dictionary<string, int>();
    /// <summary>
    /// Current tag filter; "all" leaves the tags parameter out of the search URL.
    /// </summary>
    string SCtag = "all";
    // Use this for initialization
	void Start ()
    {
        PersistentUI.instance.hideLoadingScreen();
        this.controller = InputManager.instance;


        tagToIndex["all"] = 0;
        tagToIndex["electronic"] = 1;
        tagToIndex["hip hop"] = 2;
        tagToIndex["videogames"] = 3;
        tagToIndex["jazz"] = 4;
        tagToIndex["classical"] = 5;

        // Store resets cloudSongsPlayed when the saved day changes, so the unlock prompt appears
        // once three cloud songs were played that day, unless the game is already unlocked.
        if (Store.instance.state.cloudSongsPlayed >= 3 && !Store.instance.state.unlocked)
        {
            UnlockScreen.SetActive(true);
        }

    }

    public void Unlock()
    {
        PersistentUI.instance.showLoadingScreen(() =>
        {
            SceneManager.LoadSceneAsync("store");
        });
    }

    public void CancelUnlock()
    {
        UnlockScreen.SetActive(false);
    }
    public void backToHome()
    {
        PersistentUI.instance.showLoadingScreen(() =>
        {
            SceneManager.LoadSceneAsync("Walkman Menu");
        });
    }

    public void FacebookShare()
    {
        FB.ShareLink(
            new Uri(Constants.STORE_URL));
    }

    public void SelectSong(Result r)
    {
        // The choice is stored in GameMode and the static SelectedSong before the event fires and
        // the scene loads, so both listeners and the next scene can read it.
        GameMode.SelectedSong = r;
        GameMode.current = GameMode.CLOUD;     
        this.selected_id = r.id;
        var song = new Song(r.title);
        song.songInfo = r;
        SearchSong.SelectedSong = r;

        Analytics.CustomEvent("startPlayCloudSong", new Dictionary<string, object>
        {
          { "song title", r.title },
        });
        
        EventManager.TriggerEvent(Events.SONG_SELECTED, song);

        PersistentUI.instance.showLoadingScreen(() =>
        {
            SceneManager.LoadSceneAsync("General");
        });

    }

    public void setTag(string tag)
    {
        foreach (var b in tagButtons)
        {
            b.GetComponent<Image>().color = Color.white;
        }
        PollsoPlaylistButton.GetComponent<Image>().color = Color.white;
        this.SCtag = tag;
        tagButtons[this.tagToIndex[tag]].GetComponent<Image>().color = Color.cyan;
        NoResults.SetActive(false);
        // Stopping the pending request coroutine keeps an older response from refilling the list
        // after the new query.
        this.StopAllCoroutines();
        StartCoroutine(getSongByTitle());
    }

    public void getPlaylist()
    {   
        NoResults.SetActive(false);
        this.StopAllCoroutines();
        StartCoroutine(getPlaylistSongs());
    }

    IEnumerator getPlaylistSongs()
    {
        string url = this.PLAYLIST_URL;
        // The playlist URL has no query string yet, so the client id opens it with '?'.
        url += "?client_id=" + CLIENT_ID;

        var www = new WWW(url);
        this.loadingScreen.SetActive(true);
        foreach (var b in tagButtons)
        {
            b.GetComponent<Image>().color = Color.white;
        }
        PollsoPlaylistButton.GetComponent<Image>().color = Color.cyan;
        yield return www;
        loadingScreen.SetActive(false);
        // The old buttons stay until a response arrives and are removed on error too, which leaves
        // an empty list behind the error screen.
        clean_results();

        if (string.IsNullOrEmpty(www.error))
        {
            // A playlist response is an object with a tracks field, so JsonUtility reads it
            // without JsonHelper.
            var ply = JsonUtility.FromJson<Playlist>(www.text);
            this.results = ply.tracks;
            if(this.results.Length == 0)
            {
                this.NoResults.SetActive(true);
            }
            foreach (Result r in this.results)
            {
                GameObject soc = GameObject.Instantiate(this.SongButton);
                soc.transform.SetParent(this.ScrollContent,false);

                soc.transform.GetChild(0).GetComponent<Text>().text = r.title +" \n"+r.user.username;
                soc.GetComponent<Button>().onClick.AddListener(() => {this.SelectSong(r);});
                // SongButton's Start reads this url; Start runs after this code, so the artwork
                // download sees the value set here.
                soc.GetComponent<SongButton>().url = r.artwork_url;
            }
        }
        else
        {
            this.ErrorScreen.SetActive(true);
        }
    }

    public void search(string title)
    {
        this.song_title = title;
        NoResults.SetActive(false);
        this.StopAllCoroutines();
        StartCoroutine(getSongByTitle());
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so removing children while iterating the
    /// transform is allowed.
    /// </summary>
    private void clean_results()
    {
        foreach (Transform child in this.ScrollContent)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    IEnumerator getSongByTitle()
    {
        string url = this.BASE_URL;

        url += "?q=" + WWW.EscapeURL(this.song_title);
        if (SCtag != "all")
        { url += "&tags=" + WWW.EscapeURL(SCtag); }

        url += "&client_id=" + CLIENT_ID;
        // Results are capped at 100 tracks; duration[to] bounds track length, and 420000 ms is
        // seven minutes.
        url += "&duration[to]=420000";
        url += "&limit=100";
        Debug.Log("URL " + url);
        Debug.Log("Escaped url " + Uri.EscapeUriString(url));


        // Title and tag are already escaped above, so the assembled URL is sent as it is.
        var www = new WWW(url);
        this.loadingScreen.SetActive(true);
        yield return www;
        loadingScreen.SetActive(false);
        clean_results();
        if (string.IsNullOrEmpty(www.error))
        {
            // JsonUtility can't parse a top-level array, so JsonHelper wraps the search response
            // first.
            this.results = JsonHelper.getJsonArray<Result>(www.text);
            if (this.results.Length == 0)
            {
                this.NoResults.SetActive(true);
            }
            foreach (Result r in this.results)
            {
                GameObject soc = GameObject.Instantiate(this.SongButton);
                soc.transform.SetParent(this.ScrollContent, false);

                soc.transform.GetChild(0).GetComponent<Text>().text = r.title + " \n" + r.user.username;
                soc.GetComponent<Button>().onClick.AddListener(() => { this.SelectSong(r); });
                soc.GetComponent<SongButton>().url = r.artwork_url;
            }
        }
        else
        {
            this.ErrorScreen.SetActive(true);
        }
    }
}

public class JsonHelper
{
    [Serializable]
    private class Wrapper<T>
    {
        public T[] array;
    }
    public static T[] getJsonArray<T>(string json)
    {
        // Example: [{"title":"a"}] becomes { "array": [{"title":"a"}]}, whose array field matches
        // Wrapper<T>.
        string newJson = "{ \"array\": " + json + "}";
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
        return wrapper.array;
    }
}
[Serializable]
public class Playlist
{
    public Result[] tracks;
}
/// <summary>
/// JsonUtility fills public fields by matching JSON key names, so these field names must stay as
/// the response spells them.
/// </summary>
[Serializable]
public class Result
{
    public string title;
    public string id;
    public string genre;
    public Author user;
    public string artwork_url;
    public string permalink_url;
}
/// <summary>
/// Deriving from UnityEngine.Object lets a Song pass through EventManager.TriggerEvent, whose
/// listeners here receive UnityEngine.Object.
/// </summary>
public class Song : UnityEngine.Object
{
    public string title;
    public Sprite Cover;
    public Result songInfo;

    public Song(string _title)
    {
        title = _title;
    }
}
[Serializable]
public class Author
{
    public string full_name;
    public string username;
}
