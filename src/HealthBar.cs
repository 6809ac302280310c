using UnityEngine;

/// <summary>
/// The battery of a level: 1 when full, lowered by LevelGenerator for notes that pass untaken.
/// An empty battery ends the level once, as failed.
/// </summary>
public class HealthBar : MonoBehaviour {

    public static HealthBar instance;
    public float barDisplay = 1;
    public Transform bar;
    bool ended;

    void Awake() {
        instance = this;
    }

    void Update() {
        Vector3 scale = bar.localScale;
        scale.x = Mathf.Max(barDisplay, 0);
        bar.localScale = scale;

        if (barDisplay <= 0 && !ended) {
            ended = true;
            InputManager.instance.SongEnded(InputManager.instance.GetComponent<GameController>().score, 0);
        }
    }
}
