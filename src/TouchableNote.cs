/*
 * Makes a note tappable. Each frame it scales its child circle by how far the rhythm tool's
 * current frame is from the note's index, and raycasts every new touch onto this note. The first
 * hit ends a pending single-note tutorial, scores the timing, and raises NOTE_TAPPED with itself
 * so listeners can read diff and maxError. A tap inside the window hides the note and spawns
 * effects; otherwise the note only turns grey.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Melnevan;
public class TouchableNote : MonoBehaviour {

    RhythmTool rt;
    public int index;
    public int maxError = 7;
    GameObject circle;
    SpriteRenderer circleSprite;
    bool tapped = false;
    public int diff;
    public int score;
    public GameObject explosion;
    public GameObject particleExplosion;
    GameObject boom;
    Collider2D collider;

    // Use this for initialization
    void Start () {
        
        this.rt = InputManager.instance.rhythmTool;
        // Copied once, so SyncObject.Init must run before this Start.
        this.index = this.GetComponent<SyncObject>().index;
        this.circle = this.gameObject.transform.GetChild(0).gameObject;
        this.circleSprite = this.GetComponent<SpriteRenderer>();
        this.collider = this.GetComponent<Collider2D>();
    }
	
	// Update is called once per frame
	void Update () {
        int diff = this.index - this.rt.currentFrame;
        // Float division: 44 frames before the note gives 0, on the note 1, and 44 after 2; from
        // 88 frames after, the circle stops updating.
        float scaleValue = 1f - (diff / 44f);
        if (scaleValue < 3){
        this.circle.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
        }
        for (int j = 0; j < Input.touchCount; j++)
        {
            if (Input.GetTouch(j).phase == TouchPhase.Began)
            {
                RaycastHit2D rayHit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(j).position), Vector2.zero);

                if (rayHit && rayHit.transform.gameObject == this.gameObject)
                {                    
                    Hit();
                }
            }
        }
    }

    private void Hit()
    {
        if (tapped)
        {
            return;
        }
        if (Store.instance.state.singleNoteTutorial)
        {
            Store.instance.SingleNoteTutorialDone();
            LeanTween.alphaCanvas(InputManager.instance.lg.SingleNoteTutorialText.GetComponent<CanvasGroup>(), 0f, 0.5f).setOnComplete(() => {
                InputManager.instance.lg.SingleNoteTutorialText.SetActive(false);
            });
            Time.timeScale = 1f;
            if (!InputManager.instance.rhythmTool.isPlaying)
            {
                InputManager.instance.rhythmTool.Play();
            }
        }
        // Set before scoring, so any later touch returns early and each note scores once.
        tapped = true;
        diff = this.index - this.rt.currentFrame;
        // With maxError 7, a tap 2 frames off scores 5; beyond 7 frames the score goes negative.
        score = maxError - Mathf.Abs(diff);

        EventManager.TriggerEvent(Events.NOTE_TAPPED, this);
        // Strict bounds: with maxError 7, diffs from -6 to 6 count as hits.
        if (diff > -maxError & diff < maxError)
        {
            circleSprite.color = Color.white;
            GameObject particleExp = GameObject.Instantiate(particleExplosion);

            particleExp.GetComponent<ParticlesToTarget>().Target = InputManager.instance.Adia.transform;
            Vector3 particlePos = transform.localPosition;
            particlePos.y = -0.5f;
            particleExp.transform.localPosition = particlePos;
            boom = GameObject.Instantiate(explosion);
            boom.transform.localPosition = transform.localPosition;
            // Deactivating stops this Update, so no further touches reach the note.
            this.gameObject.SetActive(false);
        }
        else
        {
            circleSprite.color = Color.grey;
        }

    }
}
