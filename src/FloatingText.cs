/*
 * Shows a label at another object's position that rises one unit per second while its alpha falls
 * from 1 to 0, and destroys itself after a second. createAbove builds the object with its Text
 * before adding this script, so Start finds the Text. The alpha of the colour passed in is
 * overwritten on the first Update.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text that rises and fades over a second, then destroys itself.
/// </summary>
public class FloatingText : MonoBehaviour {

    float age;
    Text text;

    public static FloatingText createAbove(string name, GameObject above, string text, Color color) {
        GameObject go = new GameObject(name, typeof(Text));
        go.transform.position = above.transform.position;
        go.GetComponent<Text>().text = text;
        go.GetComponent<Text>().color = color;
        return go.AddComponent<FloatingText>();
    }

    void Start() {
        text = GetComponent<Text>();
    }

    void Update() {
        age += Time.deltaTime;
        transform.position = transform.position + Vector3.up * Time.deltaTime;
        Color c = text.color;
        c.a = 1 - age;
        text.color = c;
        if (age >= 1) {
            Destroy(gameObject);
        }
    }
}
