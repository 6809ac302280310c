using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.EventSystems;

public class MorpTest : MonoBehaviour {

    public Sprite sp;

	// Use this for initialization
	void Start () {
        // GetComponent cannot return a Sprite, because Sprite is not a component.
        sp = GetComponent<Sprite>();
	}
	
	// Update is called once per frame
	void Update () {

    }
}
