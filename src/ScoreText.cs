/*
 * Shows the GameController score whenever UPDATE_SCORE fires while this object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreText : MonoBehaviour {
    private Text text;
    private UnityEngine.Events.UnityAction<Object> listener;

    /// <summary>
    /// Listens while enabled; OnDisable removes the listener.
    /// </summary>
    void OnEnable() {
        text = GetComponent<Text>();
        EventManager.StartListening(Events.UPDATE_SCORE,
            listener = delegate (Object o) {
                var script = o as GameController;
                text.text = "SCORE: " + script.score;
            }
        );
    }

    void OnDisable() {
        EventManager.StopListening(Events.UPDATE_SCORE, listener);
    }
}
