/**
 *  The names of the events sent through EventManager.
 */
public class Events {

    /// <summary>
    /// EventManager files listeners under the string's value, so a trigger reaches only listeners
    /// added under an equal string. Each value here equals its field's name.
    /// </summary>
    public static string SONG_SELECTED = "SONG_SELECTED";
    public static string SONG_LOADED = "SONG_LOADED";
    public static string NOTE_CREATED = "NOTE_CREATED";
    public static string NOTE_TAPPED = "NOTE_TAPPED";
    public static string NOTE_TAKEN = "NOTE_TAKEN";
    public static string NOTE_MISSED = "NOTE_MISSED";
    public static string LONG_NOTE_TAPPED = "LONG_NOTE_TAPPED";
    public static string UPDATE_SCORE = "UPDATE_SCORE";
    public static string GO_TO_NEXT_LEVEL = "GO_TO_NEXT_LEVEL";
    public static string PAUSED = "PAUSED";
    public static string UNPAUSED = "UNPAUSED";
    public static string TAP_TO_START = "TAP_TO_START";
}
