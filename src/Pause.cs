/*
 * Freezes and resumes play by setting Time.timeScale, pausing or resuming the rhythm tool and
 * every ParallaxScrolling, and then raising PAUSED or UNPAUSED. The static instance is assigned in
 * Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Pause : MonoBehaviour
{
	public bool paused;
	public GameObject PauseScreen;
	public static Pause instance;

	void Start(){
		 instance = this;
	}


	public void togglePause(){

		// When the game is not paused, this branch only shows PauseScreen; paused stays false
		// until PauseGame runs.
		if(paused){
			UnpauseGame();
		}else{
			PauseScreen.SetActive(true);
		}
	}


	public void PlayAnimation(){

	}

	public void PauseGame(){
		Time.timeScale = 0;
		InputManager.instance.rhythmTool.Pause();
		ParallaxScrolling[] paralax = FindObjectsOfType<ParallaxScrolling>();
		foreach(ParallaxScrolling p in paralax){
			p.Stop();
		}
		paused  = true;
		EventManager.TriggerEvent(Events.PAUSED,null);
	}

	public void UnpauseGame(){
		Time.timeScale = 1;
		PauseScreen.SetActive(false);
		InputManager.instance.rhythmTool.UnPause();
		ParallaxScrolling[] paralax = FindObjectsOfType<ParallaxScrolling>();
		foreach(ParallaxScrolling p in paralax){
			p.Play();
		}
		paused = false;
		EventManager.TriggerEvent(Events.UNPAUSED,null);
	}	
}
