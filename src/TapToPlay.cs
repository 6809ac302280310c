/*
 * Starts the song on a pointer press, but only once InputManager reports it loaded. It hides
 * itself, unpauses audio and time, plays the rhythm tool, resumes the parallax layers and raises
 * TAP_TO_START.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Analytics;

public class TapToPlay : MonoBehaviour, IPointerDownHandler{

    public Text text;

    void Start()
    {
       // The prompt text is replaced only when the single-note tutorial flag in the store state is
       // false.
       if(!Store.instance.state.singleNoteTutorial){
            text.text = "Tap the screen to continue.";
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if(InputManager.instance.SongLoaded){
            gameObject.SetActive(false);
            AudioListener.pause = false;
            InputManager.instance.rhythmTool.Play();
            Time.timeScale = 1;

            ParallaxScrolling[] paralax = FindObjectsOfType<ParallaxScrolling>();
            foreach(ParallaxScrolling p in paralax){
                p.Play();
            }

            EventManager.TriggerEvent(Events.TAP_TO_START,null);
        }
    }
}
