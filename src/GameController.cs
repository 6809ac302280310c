/*
 * Tracks the score, the collected and total note counts, the accuracy percentage and the combo for
 * a song by subscribing to EventManager events. Note creation and tap events update these
 * counters, then broadcast UPDATE_SCORE with this controller as the payload. Tapped notes are
 * turned into NOTE_TAKEN or NOTE_MISSED, and those two events alone drive the combo counter, its
 * fading text and its milestone effects.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class GameController : MonoBehaviour
{


    // Variables that will be used in the end scene
    public int collectedNotes;
    public int score;
    public int PercentNotes;
    public int totalNotes;

    //Array for ceremony
    public string[] ceremony;

    //Combo variables

    int combo;
    public GameObject ComboTextPosition;
    public Text ComboText;

    public string CurrentSong;

    public string cloud_id;

    public Song SongObject;

    public AudioSource ComboSound;
    public ParticleSystem ComboParticles;

    // Use this for initialization
    void Start()
    {
        Social.localUser.Authenticate(ProcessAuthentication);

        EventManager.StartListening(Events.SONG_SELECTED, (o) => {
            Song s = o as Song;
            SongObject = s;
            
        });
        

    }

    void OnEnable()
    {
        // totalNotes grows when a note is created, not when it is judged, so accuracy is measured
        // against every note spawned so far.
        EventManager.StartListening(Events.NOTE_CREATED, (o) => {
            totalNotes++;

            // Float division happens before the int cast, so the result is truncated: 3 collected
            // of 4 created gives 75, and 2 of 3 gives 66.
            PercentNotes = (int)((float)collectedNotes / totalNotes * 100);

            EventManager.TriggerEvent(Events.UPDATE_SCORE, this);

        });


        // Single  notes behavior
        EventManager.StartListening(Events.NOTE_TAPPED, (o) =>
        {
            TouchableNote n = o as TouchableNote;
            // The note's score, floored at 0 for taps 7 or more frames off, indexes ceremony, so
            // the array needs an entry for every score from 0 to maxError.
            FloatingText.createAbove("floatingText", ComboTextPosition, ceremony[Mathf.Max(n.score, 0)], Color.white);

            // Only a positive score counts as taken. A score of zero or below, from a badly timed
            // tap, goes out as NOTE_MISSED and resets the combo.
            if (n.score > 0)
            {
                n.GetComponent<SyncObject>().noteTaken = true;
                score = score + n.score;
                collectedNotes++;
                EventManager.TriggerEvent(Events.NOTE_TAKEN, n);
            } else {
                EventManager.TriggerEvent(Events.NOTE_MISSED, n);
            }

            PercentNotes = (int)((float)collectedNotes / totalNotes * 100);

            EventManager.TriggerEvent(Events.UPDATE_SCORE, this);

        });

        EventManager.StartListening(Events.LONG_NOTE_TAPPED, (o) =>
        {
            LongNote l = o as LongNote;
            // A long note counts as collected once at least half of it was held, and it earns the
            // held portion times 11, truncated. Holding 0.75 gives 8 points and a collect; holding
            // 0.4 gives 4 points and no collect. A short hold raises no NOTE_MISSED, so it does
            // not break the combo.
            int noteTaken = l.tappedPortion >= 0.5f ? 1 : 0;
            int notePoint = (int)(l.tappedPortion * 11);
            collectedNotes += noteTaken;
            score = score + notePoint;
            if (noteTaken > 0)
            {
                EventManager.TriggerEvent(Events.NOTE_TAKEN, l);
            }

            PercentNotes = (int)((float)collectedNotes / totalNotes * 100);

            EventManager.TriggerEvent(Events.UPDATE_SCORE, this);


        });

        // COMBO
        EventManager.StartListening(Events.NOTE_TAKEN, (o) =>
                                   {
            combo++;
            ComboText.text = "COMBO: " + combo;

            // The text fades in only when a streak starts, which pairs with the fade-out on a
            // miss.
            if (combo == 1)
            {
                LeanTween.alphaText(ComboText.rectTransform, 1, 0.2f);
            }

            if (combo > 0 && combo % 20 == 0)
            {
                // Every 20th consecutive note plays the sound. Stopping the particles first
                // restarts the burst even if the previous one is still running.
                ComboSound.Play();
                ComboParticles.Stop();
                ComboParticles.Play();
            }
        });

        EventManager.StartListening(Events.NOTE_MISSED, (o) =>
                                   {
            combo = 0;
            LeanTween.alphaText(ComboText.rectTransform, 0, 0.2f);
            ComboText.text = "COMBO: " + combo;
        });

        

    }

    void ProcessAuthentication(bool success)
    {
        if (success)
        {
            Debug.Log("Authenticated");
            


        }
        else {
            Debug.Log("Failed to authenticate");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // playing with touch
        for (int i = 0; i < Input.touchCount; i++)
        {
            // if touch ends
            if (Input.GetTouch(i).phase == TouchPhase.Ended)
            {
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position), Vector2.zero);
                if (hit)
                {
                    // A touch that ends over a collider with neither note component counts as a
                    // miss. Touches over empty space hit nothing and are ignored.
                    if (hit.transform.gameObject.GetComponent<TouchableNote>() == null && hit.transform.gameObject.GetComponent<LongNote>() == null)
                    {
                        EventManager.TriggerEvent(Events.NOTE_MISSED, this);
                    }
                }
            }
        }
    }
}
