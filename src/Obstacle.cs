using UnityEngine;


public class Obstacle : MonoBehaviour {
    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// Reacts to objects tagged Player; the body does nothing yet.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.tag == "Player") {
        }
    }

    // Update is called once per frame
    void Update() {

    }
}
