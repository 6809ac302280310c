/*
 * Drives the end-of-song results screen. Each time the screen is enabled, checkLevel reads the
 * finished record for the current GameMode, fills in the labels, sends an analytics event, and
 * decides pass or fail at 60% accuracy, revealing up to three stars in sequence. The navigation
 * methods load scenes behind the persistent loading screen. goToNextLevel also advances the story
 * index until the last story song.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;
using Facebook.Unity;
using UnityEngine.Analytics;

public class endLevel : MonoBehaviour
{

    public string nextLevel;
    public GameObject replayButton;
    public GameObject continueButton;
    public GameObject cloudButton;
    public GameObject storyLevelFail;
    public Text Accuracy, Combo, Difficulty, end_level_message, score, song_title;
    public bool levelChecked ,transitionStarted;
    public GameObject Star1,Star2,Star3;
    public AudioSource starAudio1,starAudio2,starAudio3;
    GameController ctrl;
    RectTransform rt;



    void Start()
    {
        

        // Hides the loading screen that was shown for the scene transition.
        PersistentUI.instance.hideLoadingScreen();

    }

    /// <summary>
    /// The buttons are hidden first so that checkLevel can turn on only the ones that fit this
    /// outcome. The stars are not reset here.
    /// </summary>
    public void OnEnable(){
        replayButton.SetActive(false);
        continueButton.SetActive(false);
        cloudButton.SetActive(false);
        checkLevel();
    }

    public void goToNextLevel()
    {


        // The CLOUD and STORY checks are separate ifs, so any other mode value makes this method
        // do nothing.
        if (GameMode.current == GameMode.CLOUD)
        {

            // LoadingScreen listens for this event and reactivates itself before the next scene
            // loads.
            EventManager.TriggerEvent(Events.GO_TO_NEXT_LEVEL,null);

            PersistentUI.instance.showLoadingScreen(() =>{
                SceneManager.LoadSceneAsync("General");
            });
            
        }

        if(GameMode.current == GameMode.STORY){
            Debug.Log(GameMode.CurrentSongInStory);

            // Story songs count from 1. Finishing any song below 7 moves on to the next one, so
            // finishing song 6 leads to 7. Finishing song 7 loads EndStory instead, and that path
            // raises no GO_TO_NEXT_LEVEL.
            if(GameMode.CurrentSongInStory < 7 ){

                EventManager.TriggerEvent(Events.GO_TO_NEXT_LEVEL,null);

                GameMode.CurrentSongInStory ++;
            
            

                PersistentUI.instance.showLoadingScreen(()=>{
                    SceneManager.LoadSceneAsync("General");
                });
            }else{
                PersistentUI.instance.showLoadingScreen(()=>{
                    SceneManager.LoadSceneAsync("EndStory");

                    Analytics.CustomEvent("storyEnded");
                });
            }

        }
    }


    public void artistInfo()
    {
        if (GameMode.current == GameMode.CLOUD)
        {
            Application.OpenURL(GameMode.SelectedSong.permalink_url);
        }

        if(GameMode.current == GameMode.STORY){
            // The story index is used as-is to index StorySongsInfo.
            Application.OpenURL(InputManager.instance.StorySongsInfo[GameMode.CurrentSongInStory].website);
        }

    }

    public void tryAgain()
    {

        // Reloads the gameplay scene without touching CurrentSongInStory, so the same story song
        // is played again.
        PersistentUI.instance.showLoadingScreen(()=>{
            SceneManager.LoadSceneAsync("General");
        });
    }

    public void FacebookShare()
    {
        // The share text is built from the displayed labels, so it needs checkLevel to have filled
        // them first.
        FB.ShareLink(new Uri(Constants.STORE_URL), "Playlist",
                     "Compliments! You scored " + score.text + " on the song " +
                    song_title.text, null, null);

    }

    public void checkLevel()
    {
        // percent stays 0 when the mode is neither CLOUD nor STORY, which leads to the
        // not-recorded branch.
        int percent = 0;

        // Checking what mode we are ( CLOUD OR STORY )
        if (GameMode.current == GameMode.CLOUD)
        {
            song_title.text = GameMode.CurrentCloudRecord.title;
            Accuracy.text = "ACCURACY: " + GameMode.CurrentCloudRecord.PercentNotes + "%";
            Combo.text = "COMBO: " + GameMode.CurrentCloudRecord.TakenNotes;
            
            // Difficulty is set by note count: below 150 is easy, 150 to 300 inclusive is medium,
            // and above 300 is hard. For example, 300 notes shows MEDIUM and 301 shows HARD.
            if (GameMode.CurrentCloudRecord.TotalNotes < 150)
            {
                Difficulty.text = "DIFF: EASY";
            }

            if (GameMode.CurrentCloudRecord.TotalNotes >= 150 && GameMode.CurrentCloudRecord.TotalNotes <= 300)
            {
                Difficulty.text = "DIFF: MEDIUM";
            }

            if (GameMode.CurrentCloudRecord.TotalNotes > 300)
            {
                Difficulty.text = "DIFF: HARD";
            }
            
            score.text = GameMode.CurrentCloudRecord.score + "";

            percent = GameMode.CurrentCloudRecord.PercentNotes;

            // The cloud button is shown after every cloud song, whether it passed or failed.
            cloudButton.SetActive(true);

            Analytics.CustomEvent("endPlayCloudSong",new Dictionary<string,object>{
                {"song title",GameMode.CurrentCloudRecord.title},
                {"Accuracy",GameMode.CurrentCloudRecord.PercentNotes},
                {"Score",GameMode.CurrentCloudRecord.score}
            });
            
        }

        if (GameMode.current == GameMode.STORY)
        {

            song_title.text = GameMode.CurrentStoryRecord.title;
            Accuracy.text = "ACCURACY: " + GameMode.CurrentStoryRecord.PercentNotes + "%";
            Combo.text = "COMBO: " + GameMode.CurrentStoryRecord.TakenNotes;

            if (GameMode.CurrentStoryRecord.TotalNotes < 150)
            {
                Difficulty.text = "DIFF: EASY";
            }

            if (GameMode.CurrentStoryRecord.TotalNotes >= 150 && GameMode.CurrentStoryRecord.TotalNotes <= 300)
            {
                Difficulty.text = "DIFF: MEDIUM";
            }

            if (GameMode.CurrentStoryRecord.TotalNotes > 300)
            {
                Difficulty.text = "DIFF: HARD";
            }
           

            score.text = GameMode.CurrentStoryRecord.score+"";

            percent = GameMode.CurrentStoryRecord.PercentNotes;

            

            Analytics.CustomEvent("endPlayStorySong",new Dictionary<string,object>{
                {"song title",GameMode.CurrentStoryRecord.title},
                {"Accuracy",GameMode.CurrentStoryRecord.PercentNotes},
                {"Score",GameMode.CurrentStoryRecord.score}
            });
            
        }

        transitionStarted = true;
        // This sets Pause's flag directly without calling PauseGame, so the time scale, the rhythm
        // tool and the parallax layers are left as they are.
        Pause.instance.paused = true;

        // Passing needs at least 60, while each star needs strictly more than its threshold. An
        // accuracy of 85 passes with two stars, 70 passes with none, and 59 fails.
        if (percent >= 60)
        {
            end_level_message.text = "SONG RECORDED!";

            if(GameMode.current == GameMode.STORY){
                continueButton.SetActive(true);
            }


            if(percent > 70){
                Star1.SetActive(true);

                RectTransform rt = Star1.GetComponent<RectTransform>();

                

                // The star starts at a tenth of its size and bounces up to full scale over one
                // second.
                rt.localScale = new Vector3(0.1f,0.1f,1f);
                LeanTween.scale(rt,Vector3.one,1f).setEase(LeanTweenType.easeOutBounce);

                starAudio1.Play();

            }
            
            if(percent > 80){
                
                // The one-second and two-second delays reveal the stars one after another, in step
                // with each one-second bounce.
                LeanTween.delayedCall(1f,()=>{
                    
                    Star2.SetActive(true);

                    RectTransform rt2 = Star2.GetComponent<RectTransform>();

                    rt2.localScale = new Vector3(0.1f,0.1f,1f);
                    LeanTween.scale(rt2,Vector3.one,1f).setEase(LeanTweenType.easeOutBounce);

                    starAudio2.Play();
                    
                });

            }

            
            if(percent > 90){

                LeanTween.delayedCall(2f,()=>{
                    Star3.SetActive(true);

                    RectTransform rt3 = Star3.GetComponent<RectTransform>();

                    rt3.localScale = new Vector3(0.1f,0.1f,1f);
                    LeanTween.scale(rt3,Vector3.one,1f).setEase(LeanTweenType.easeOutBounce);
                    
                    starAudio3.Play();
                });


                
            }
            

        }
        else
        {
            end_level_message.text = "SONG NOT RECORDED";

            // A failed story song offers a replay and shows the fail panel. A failed cloud song
            // only has the cloud button enabled earlier.
            if(GameMode.current == GameMode.STORY){
                replayButton.SetActive(true);
                storyLevelFail.SetActive(true);
            }
        }
    }

    void stopAll()
    {

        // Expects every object tagged "parallax" to carry a ParallaxScrolling component.
        GameObject[] p = GameObject.FindGameObjectsWithTag("parallax");
        foreach (GameObject parallax in p)
        {
            parallax.GetComponent<ParallaxScrolling>().Stop();
        }

    }

    public void BackToMenu(){
        // Each of the navigation methods below loads its scene asynchronously only after the
        // loading screen is shown.
        PersistentUI.instance.showLoadingScreen(()=>{
            SceneManager.LoadSceneAsync("Walkman Menu");
        });
    }

    public void GoToRecords(){
        PersistentUI.instance.showLoadingScreen(()=>{
            SceneManager.LoadSceneAsync("Records");
        });
    }

    public void GoToCloud(){
        PersistentUI.instance.showLoadingScreen(()=>{
            SceneManager.LoadSceneAsync("Cloud_load");
        });
    }
}
