using UnityEngine;

/// <summary>
/// A background layer, tagged "parallax", that scrolls sideways while the level plays.
/// </summary>
public class ParallaxScrolling : MonoBehaviour {

    public float speed = 0.5f;
    bool playing;

    public void Play() {
        playing = true;
    }

    public void Stop() {
        playing = false;
    }

    void Update() {
        if (playing) {
            transform.localPosition = transform.localPosition - new Vector3(speed * Time.deltaTime, 0, 0);
        }
    }
}
