/*
 * Flashes a lane when a note in it is tapped. While enabled it listens for NOTE_TAPPED, enlarges
 * itself, and tints by whether the tap fell in the note's window. It then tweens scale and color
 * back over 0.2 seconds.
 */
using System;
using UnityEngine;

public class WhiteColumn : MonoBehaviour {

    Color WhiteColor;
    Color GreenColor;
    Color RedColor;
    Vector3 baseScale;

    // Use this for initialization
    void Start () {
        WhiteColor = this.GetComponent<SpriteRenderer>().color;
        GreenColor = new Color(0f, 213f, 255f, 0.2f);
        RedColor = new Color(255f, 0f, 0f, 0.2f);
        baseScale = this.transform.localScale;
    }

    void OnEnable()
    {
        EventManager.StartListening(Events.NOTE_TAPPED, Beat);
    }

    void OnDisable()
    {
        EventManager.StopListening(Events.NOTE_TAPPED, Beat);
    }

    public void Beat(UnityEngine.Object o)
    {
        TouchableNote n = o as TouchableNote;
        // Exact x equality links a note to this column, so both must share one x position.
        if (n.transform.position.x == this.transform.position.x)
        {

            Vector3 scale = this.transform.localScale;

            // Built from baseScale, not the current scale, so rapid taps don't keep growing the
            // column.
            this.transform.localScale = baseScale + new Vector3(0.2f, 0.2f, 0f);
            // Uses the note's own maxError window, as TouchableNote does.
            if (n.diff > -n.maxError & n.diff < n.maxError)
            {
                this.gameObject.GetComponent<SpriteRenderer>().color = Color.white;
            }
            else {
                this.gameObject.GetComponent<SpriteRenderer>().color = RedColor;
            }
            LeanTween.scaleY(this.gameObject, baseScale.y, 0.2f);
            LeanTween.scaleX(this.gameObject, baseScale.x, 0.2f);
            LeanTween.color(this.gameObject, WhiteColor, 0.2f);
        }
    }
}
