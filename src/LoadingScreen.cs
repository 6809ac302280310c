using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour
{
    // Listens from Awake, once, since the screen must hear GO_TO_NEXT_LEVEL while it is hidden.
    void Awake()
    {
        // Fades the canvas group to transparent over half a second, then deactivates the screen
        // once the song is ready.
        EventManager.StartListening(Events.SONG_LOADED, (o) =>
        {
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0, 0.5f).setOnComplete(()=>{
                gameObject.SetActive(false);
            });
        });

        // Reactivates the screen so it covers the scene change to the next level.
        EventManager.StartListening(Events.GO_TO_NEXT_LEVEL,(o)=>{
            gameObject.SetActive(true);
        });

    }
}
