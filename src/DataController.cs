using System;
using System.Linq;
using UnityEngine;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

/// <summary>
/// This is a more involved demo that calculates some stuff regarding AnalysisData separate from RhythmTool. 
/// </summary>
public class DataController : MonoBehaviour 
{
  public RhythmTool rhythmTool;
  public AudioClip audioClip;
  AnalysisData low;

  void Start() 
  {
    rhythmTool = GetComponent<RhythmTool>();
    low = rhythmTool.low;

    // Subscribed before NewSong, so the handler is already attached when loading completes.
    rhythmTool.SongLoaded += OnSongLoaded;

    rhythmTool.NewSong(audioClip);
  }

  void OnSongLoaded()
  {
    rhythmTool.Play();
  }

  void Update() 
  {
    // Analysis data is not read until the song has loaded.
    if (!rhythmTool.songLoaded)
      return;

    int frame = rhythmTool.currentFrame;

    //Draw 100 frames of data starting at the current frame
    for (int i = 0; i < 100; i++)
    {
      int fr = Mathf.Min(frame + i, rhythmTool.totalFrames - 2);
      // Shifting by interpolation scrolls smoothly between frames. With interpolation 0.25, the
      // current frame is drawn at x = -0.25.
      float x = i - rhythmTool.interpolation;

      //Line from magnitude in this frame to magnitude in next frame
      Debug.DrawLine(new Vector3(x, low.magnitude[fr], 0), new Vector3(x + 1, low.magnitude[fr + 1]), Color.black);
      float onset = (float)low.GetOnset(fr);
      if (onset > 0)
      {
        Debug.DrawLine(new Vector3(x, 0, 0), new Vector3(x, onset), Color.red);
      }
      if (rhythmTool.IsBeat(fr) == 1)
      {
        Debug.DrawLine(new Vector3(x, 0, 0), new Vector3(x, 10), Color.white);
      }
      if (rhythmTool.IsChange(fr))
      {
        // Absolute value, so a negative change still draws upward.
        float mag = rhythmTool.NextChange(fr);
        Debug.DrawLine(new Vector3(x, 0, 0), new Vector3(x, Mathf.Abs(mag)), Color.yellow);
      }
    }
    // Marks x = 0, the current playback position.
    Debug.DrawLine(Vector3.zero, Vector3.up * 100, Color.red);
  }
}
