using System;
using UnityEngine;

/// <summary>
/// Kept across scenes like Store: holds the loading screen that covers every scene change.
/// </summary>
public class PersistentUI : MonoBehaviour {

    public static PersistentUI instance;
    public GameObject loadingScreen;

    void Awake() {
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Fades the loading screen in over half a second, then calls the action (a scene load).
    /// </summary>
    public void showLoadingScreen(Action action) {
        loadingScreen.SetActive(true);
        LeanTween.alphaCanvas(loadingScreen.GetComponent<CanvasGroup>(), 1, 0.5f).setOnComplete(action);
    }

    public void hideLoadingScreen() {
        LeanTween.alphaCanvas(loadingScreen.GetComponent<CanvasGroup>(), 0, 0.5f).setOnComplete(() => {
            loadingScreen.SetActive(false);
        });
    }
}
