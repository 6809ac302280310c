using UnityEngine;

/// <summary>
/// Draws lines based on current frame data on RhythmTool.
/// </summary>
public class BasicController : MonoBehaviour 
{
  public RhythmTool rhythmTool;
  public AudioClip audioClip;

  void Start() 
  {
    rhythmTool = GetComponent<RhythmTool>();

    rhythmTool.NewSong(audioClip);
    // Play is called only from this handler, once loading finishes.
    rhythmTool.SongLoaded += OnSongLoaded;
  }

  //Here we play the song once it's loaded
  void OnSongLoaded()
  {
    rhythmTool.Play();
  }

  //LateUpdate instead of Update if you want to attach children of this GameObject - otherwise the positions will be behind.
  void Update() 
  {
    // Runs every frame and draws for the current frame.
    rhythmTool.DrawDebugLines();
  }
}
