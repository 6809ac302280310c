using UnityEngine;

public class GlowFX : MonoBehaviour {

	public Vector3 scale;

	// Use this for initialization
	void Start ()
	{
	
		// Ping-pongs between the current scale and half size every 0.1 s with no end.
		scale = new Vector3 (0.5f, 0.5f, 0.5f);
		LeanTween.scale (gameObject, scale, 0.1f).setLoopPingPong(-1);

	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
