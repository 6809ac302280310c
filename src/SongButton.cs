/*
 * Downloads the image at url once the button starts and shows it as the button's sprite; an empty
 * url skips the download and leaves the default image.
 */
using UnityEngine;
using System.Timers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SongButton : MonoBehaviour {
    public string url;
    public Song song;
    Sprite sprite;

	// Use this for initialization
	IEnumerator Start () {
        if (url != string.Empty)
        {
            WWW loadImage = new WWW(url);
            yield return loadImage;
            sprite = Sprite.Create(loadImage.texture, new Rect(0f, 0f, loadImage.texture.width, loadImage.texture.height), new Vector2(0.0f, 0.0f));
            this.gameObject.GetComponent<Image>().sprite = sprite;
        }
    }
	

}
