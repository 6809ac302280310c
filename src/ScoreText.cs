using UnityEngine;
using UnityEngine.UI;

public class ScoreText : MonoBehaviour {
    private Text text;

    /// <summary>
    /// A new listener is added on each enable and never removed, so re-enabling adds duplicates.
    /// </summary>
    void OnEnable() {
        text = GetComponent<Text>();
        EventManager.StartListening(Events.UPDATE_SCORE,
            delegate (Object o) {
                // The event object must be a GameController, or script is null and this throws.
                var script = o as GameController;
                text.text = "SCORE: " + script.score;
            }
        );
    }
}
