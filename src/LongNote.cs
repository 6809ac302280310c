/*
 * Handles one long press note. It follows the finger that began a touch on the note and measures
 * how far that finger dragged up the note. One NOTE_TAKEN event fires for each whole unit passed,
 * and on release a LONG_NOTE_TAPPED event carries the held fraction. The touched flag makes a note
 * score only once, and a note touched while still high on screen is greyed out and scores nothing.
 */
using UnityEngine;

public class LongNote : MonoBehaviour {
    

    public int numberOfNotes;

    private SpriteRenderer sp;

    private bool tapped;
    private float startPosition;
    private float finalPosition;
    public float tappedPortion;
    private Touch lastTouch;
    private bool touched = false;
    private float height;
    Color galtalixBlue = Constants.galtalixBlue;
    /// <summary>
    /// fingerId of the finger holding this note; -1 means none.
    /// </summary>
    private int touchID = -1;

    public GameObject waveEffect;

    // Use this for initialization 
    void Start () {
        sp = GetComponent<SpriteRenderer>();
        height = GetComponent<Renderer>().bounds.size.y;
        // Flagged as taken at start, so LevelGenerator never drains health for a missed long note.
        GetComponent<SyncObject>().noteTaken = true;
    }

    // Update is called once per frame 
    void Update () {
		for (int i = 0; i < Input.touchCount; i++) {
			// Refreshes the tracked finger's latest touch before any phase handling reads its
			// position.
			if (touchID == Input.GetTouch (i).fingerId) {
				lastTouch = Input.GetTouch (i);
			}

			if (Input.GetTouch (i).phase == TouchPhase.Began) {
				if (Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position), Vector2.zero)) {
					if (Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position), Vector2.zero).transform.gameObject == gameObject) {
						touchID = Input.GetTouch (i).fingerId;
						lastTouch = Input.GetTouch (i);
						OnStartTouch ();
					}
				}
			}
            
			if (Input.GetTouch (i).phase == TouchPhase.Ended) {
				if (touchID == Input.GetTouch (i).fingerId) {
					OnEndTouch ();
				}
			}

			if (Input.GetTouch (i).phase == TouchPhase.Canceled) {
				if (touchID == Input.GetTouch (i).fingerId) {
					OnEndTouch ();
				}
			}

			if (Input.GetTouch (i).phase == TouchPhase.Moved || Input.GetTouch (i).phase == TouchPhase.Stationary) {
				if (touchID == Input.GetTouch (i).fingerId) {
					OnTouch ();
					// Only the tracked finger ends the hold by leaving through the top.
					if (!CheckIfStillInside ()) {
						OnEndTouch ();
					}
				}
			}
			// Ends the hold when the tracked finger's raycast hits another object. A repeat call
			// is harmless once touched is set.
			if (Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position), Vector2.zero)) {
				if (touchID == Input.GetTouch (i).fingerId) {
					if (Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position), Vector2.zero).collider.gameObject != gameObject) {
						OnEndTouch ();
					}

					if (Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position), Vector2.zero).transform.gameObject != gameObject) {
						OnEndTouch ();
					}
				}
			} 
		}

    }


    private void OnStartTouch() {

        // The first touch during the long note tutorial marks it done and resumes time and
        // playback paused by LevelGenerator.
        if (Store.instance.state.longNoteTutorial) {
            Store.instance.LongNoteTutorialDone();
            Time.timeScale = 1;
            if(!InputManager.instance.rhythmTool.isPlaying)
                InputManager.instance.rhythmTool.Play();

        }

        // Touching the note while it is above y 3 consumes it without scoring.
        if (transform.position.y > 3) {
            touched = true;
            sp.color = Color.gray;
        } 

        if (!touched) {
            sp.color = Color.white;
            finalPosition = startPosition = getTouchPositionRelativeToMe().y;
        }
    }

    private Vector2 getTouchPositionRelativeToMe() {

        var myPos = gameObject.transform.position;

        // Reads the tracked finger's last touch, so a second finger on a hold is measured at its
        // own spot.
        var worldTouchPosition = (Vector3)lastTouch.position;
        worldTouchPosition = Camera.main.ScreenToWorldPoint(worldTouchPosition);

        var myRelativeTouchPositionX = worldTouchPosition.x - myPos.x;
        var myRelativeTouchPositionY = worldTouchPosition.y - myPos.y;

        // Also moves the wave effect to the finger's height in this note's column.
        waveEffect.transform.position = new Vector3(transform.position.x, worldTouchPosition.y, 1);
        return new Vector2(myRelativeTouchPositionX, myRelativeTouchPositionY);
    }

    public void OnTouch() {
        if (!touched) {
            float lastDrag = finalPosition - startPosition;
            finalPosition = getTouchPositionRelativeToMe().y;

            float drag = finalPosition - startPosition;

            // Fires each time the drag passes a whole number, once for each unit of the note held.
            if (Mathf.FloorToInt(drag) > Mathf.FloorToInt(lastDrag)) {
                EventManager.TriggerEvent(Events.NOTE_TAKEN, null);    
            }
        }
    }

    public bool CheckIfStillInside() {
        finalPosition = getTouchPositionRelativeToMe().y;

        // Leaving above the note's top, where relative y exceeds its height, counts as letting go.
        if (finalPosition > height) {
            return false;
        }

        return true;
    }

    public void OnEndTouch() {

        InputManager.instance.lg.LongNoteTutorialText.SetActive(false);

        if (!touched) {
            waveEffect.SetActive(false);
            sp.color = Color.gray;
            float height = GetComponent<Renderer>().bounds.size.y;
            finalPosition = getTouchPositionRelativeToMe().y;

            // The end point is clamped to the top, so the portion is at most 1. With height 4 and
            // a start at 0.5, a release past the top gives 3.5/4 = 0.875.
            if (finalPosition > height) { 
                finalPosition = height;
            }
            float drag = finalPosition - startPosition;
            tappedPortion = drag / height;
            EventManager.TriggerEvent(Events.LONG_NOTE_TAPPED, this);
            touchID = -1;
            touched = true;
        }
    }
}
