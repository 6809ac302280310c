using UnityEngine;

/// <summary>
/// The character on the level; the note particles fly to her.
/// </summary>
public class Adia : MonoBehaviour {
}
