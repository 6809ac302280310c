using UnityEngine;

/**
 *  Class that acts like an enum , but with strings.
 *
 */
public class GameMode {

    // CONSTANTS TO CHECK IN OTHER CLASSES AND SCENES
    public static string STORY = "story";
    public static string CLOUD = "cloud";

    // Current mode
    public static string current ;

    /// <summary>
    /// Counts from 1, and endLevel uses it to stop after song 7.
    /// </summary>
    public static int CurrentSongInStory  = 1;

    public static float levelSpeed = 0.2f;
    /// <summary>
    /// These values are shared statics and persist across scene loads.
    /// </summary>
    public static float toleratedDelta = 10f;




    // CLOUD MODE

    // Selected song stores the information about the selected song.
    public static Result SelectedSong;

    // STORY MODE ( TUTORIAL )

    public static StorySong SelectedStorySong;

    /// <summary>
    /// The end screen reads from whichever of these records matches current.
    /// </summary>
    public static Record CurrentCloudRecord;
    public static StoryRecord CurrentStoryRecord;
}
