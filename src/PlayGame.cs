/*
 * Loads the "Walkman Menu" scene asynchronously behind the loading screen, on a UI call or a mouse
 * click.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class PlayGame : MonoBehaviour {
    public void playGame()
	{
		
		PersistentUI.instance.showLoadingScreen(()=>{
			SceneManager.LoadSceneAsync ("Walkman Menu");
		});
	}

    void OnMouseDown()
	{
		playGame();
	}
}
