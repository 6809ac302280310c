using UnityEngine;

public class Constants {
    /// <summary>
    /// Color takes components from 0 to 1, so the 0-255 values are divided by 255.
    /// </summary>
    public static Color galtalixBlue = new Color(0f,221f / 255f,255f / 255f);
    public static string STORE_URL = "https://play.google.com/store/apps/developer?id=Galtalix%20LTD&hl=en";
}
