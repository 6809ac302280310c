using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The main menu: story, cloud and records.
/// </summary>
public class WalkmanMenu : MonoBehaviour {

    void Start() {
        PersistentUI.instance.hideLoadingScreen();
    }

    /// <summary>
    /// Store has already set CurrentSongInStory to the level the save resumes at.
    /// </summary>
    public void PlayStory() {
        GameMode.current = GameMode.STORY;
        PersistentUI.instance.showLoadingScreen(() => {
            SceneManager.LoadSceneAsync("General");
        });
    }

    public void GoToCloud() {
        PersistentUI.instance.showLoadingScreen(() => {
            SceneManager.LoadSceneAsync("Cloud_load");
        });
    }

    public void GoToRecords() {
        PersistentUI.instance.showLoadingScreen(() => {
            SceneManager.LoadSceneAsync("Records");
        });
    }
}
