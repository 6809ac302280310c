/*
 * Builds a scrollable list of record buttons from the story and cloud records read from the store
 * at Start. Picking a record sets the GameMode state and loads the "General" scene behind the
 * shared loading screen. Each list view first clears the scroll content and shows its own
 * empty-state panel when its list is empty. showTutorial steps through three tutorial panels on
 * successive calls, fading each one in and the previous one out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SimpleJSON;
using Score;
using Roundsystem;
using UnityEngine.Events;

public class RecordView : MonoBehaviour {
    List<Record> records;
    List<StoryRecord>storyRecords;

    public GameObject RecordButton;
    public Transform ScrollContent;
    public Text StoryButtonText;
    public Text CloudButtonText;

    public GameObject SingleSongTutorial;
    public GameObject StoryTutorial;
    public GameObject CloudTutorial;
    /// <summary>
    /// 0 means no tutorial is shown, 1 to 3 mean that panel is fully visible, and -1 means a fade
    /// is running.
    /// </summary>
    private int TutorialStep = 0;



    /// <summary>
    /// Each call advances at most one step, because every branch sets the step to -1 before the
    /// later checks and only a fade's completion callback sets the next value. Calls made while the
    /// step is -1 match no branch and do nothing.
    /// </summary>
    public void showTutorial(){
        if (TutorialStep == 0){
            TutorialStep = -1;
            SingleSongTutorial.SetActive(true);
            // Alpha is set to 0 first so the newly activated panel fades in instead of appearing
            // at full opacity.
            SingleSongTutorial.GetComponent<CanvasGroup>().alpha = 0;
            LeanTween.alphaCanvas(SingleSongTutorial.GetComponent<CanvasGroup>(), 1, 0.5f).setOnComplete(() => {
                TutorialStep = 1;
            });
        }
        if (TutorialStep == 1){
            TutorialStep = -1;
            LeanTween.alphaCanvas(SingleSongTutorial.GetComponent<CanvasGroup>(), 0, 0.5f).setOnComplete(() => {
                SingleSongTutorial.SetActive(false);
            });
            StoryTutorial.SetActive(true);
            StoryTutorial.GetComponent<CanvasGroup>().alpha = 0;
            LeanTween.alphaCanvas(StoryTutorial.GetComponent<CanvasGroup>(), 1, 0.5f).setOnComplete(() => {
                TutorialStep = 2;
            });
        }
        if (TutorialStep == 2){
            TutorialStep = -1;
            LeanTween.alphaCanvas(StoryTutorial.GetComponent<CanvasGroup>(), 0, 0.5f).setOnComplete(() => {
                StoryTutorial.SetActive(false);
            });
            CloudTutorial.SetActive(true);
            CloudTutorial.GetComponent<CanvasGroup>().alpha = 0;
            LeanTween.alphaCanvas(CloudTutorial.GetComponent<CanvasGroup>(), 1, 0.5f).setOnComplete(() => {
                TutorialStep = 3;
            });
        }
        // The final step fades the cloud panel out and resets to 0 only once it is hidden, so the
        // next call starts the sequence again.
        if (TutorialStep == 3){
            TutorialStep = -1;
            LeanTween.alphaCanvas(CloudTutorial.GetComponent<CanvasGroup>(), 0, 0.5f).setOnComplete(() => {
                CloudTutorial.SetActive(false);
                TutorialStep = 0;
            });
        }

    }

	public void SelectCloudSong(Record r){

	         // The Result holds only the record's id and title. It becomes the selected song and
	         // is also attached to the Song sent with the selection event.
	         Result result =  new Result();
	        result.id = r.soundcloud_id;
	        result.title = r.title;
	        GameMode.SelectedSong = result;
	        GameMode.current = GameMode.CLOUD;
	        Song s = new Song(r.title);
	        s.songInfo = result;
	        EventManager.TriggerEvent(Events.SONG_SELECTED, s);
	        PersistentUI.instance.showLoadingScreen(()=>{
	            SceneManager.LoadSceneAsync("General");
	        });
	}

	public void SelectStorySong(StoryRecord r){
		GameMode.current = GameMode.STORY;
		// Only the level number is passed on, and unlike the cloud path no selection event is
		// triggered.
		GameMode.CurrentSongInStory = r.levelNumber;
		PersistentUI.instance.showLoadingScreen(()=>{
			SceneManager.LoadSceneAsync("General");
		});

	}
	void Start () {
		records = Store.instance.GetRecords ();
		storyRecords = Store.instance.GetStoryRecords ();

		// The story list is the default view, built before the loading screen is hidden.
		ShowStoryRecords ();
        PersistentUI.instance.hideLoadingScreen();
	}

	public void removeRecords(){
		// Unity's Destroy takes effect at the end of the frame, so the old buttons stay children
		// for the rest of this frame.
		foreach(Transform child in ScrollContent.transform) {
            Destroy(child.gameObject);
        }
        NoCloudSongsAvailable.SetActive(false);
        NoStorySongsAvailable.SetActive(false);
	}


	public void ShowStoryRecords(){
		StoryButtonText.color = Constants.galtalixBlue;
        CloudButtonText.color = Color.white;

		removeRecords ();
		if (storyRecords.Count > 0) {

			foreach (StoryRecord r in storyRecords) {
				GameObject recordButton = Instantiate (RecordButton);
				recordButton.transform.SetParent (ScrollContent, false);
              
				RecordButton recordItem = recordButton.GetComponent<RecordButton> ();
				recordItem.storyRecord = r;
				recordItem.updateDataStory ();
				// C# gives each foreach iteration its own r, so each button's listener selects the
				// record it was built from.
				recordButton.GetComponent<Button> ().onClick.AddListener (() => {
					SelectStorySong (r);
				});
			}
		} else {
			NoCloudSongsAvailable.SetActive(false);
            NoStorySongsAvailable.SetActive(true);
		}


	}


	public void ShowCloudRecords(){
		StoryButtonText.color = Color.white;
        CloudButtonText.color = Constants.galtalixBlue;

		removeRecords ();

		if (records.Count > 0) {
			

			foreach (Record r in records) {
				GameObject recordButton = Instantiate (RecordButton);
				recordButton.transform.SetParent (ScrollContent, false);

				RecordButton recordItem = recordButton.GetComponent<RecordButton> ();
				recordItem.cloudRecord = r;
				recordItem.updateDataCloud ();
				recordButton.GetComponent<Button> ().onClick.AddListener (() => {
					SelectCloudSong (r);
				});
			}

		} else {
			NoStorySongsAvailable.SetActive(false);
            NoCloudSongsAvailable.SetActive(true);
		}
	}


    public GameObject NoCloudSongsAvailable;
    public GameObject NoStorySongsAvailable;
    public GameObject loadingScreen;

    public void BackToMenu(){
        PersistentUI.instance.showLoadingScreen(()=>{
            SceneManager.LoadSceneAsync("Walkman Menu");
        });
	}

	public void FacebookShare(){
		// Shares the store page link, leaving the remaining arguments empty or null.
		FB.ShareLink (new System.Uri (Constants.STORE_URL), "", "", null, null);
	}
}
