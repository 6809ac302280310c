/*
 * Holds per-note data; Init sets index, which TouchableNote compares with the rhythm tool's
 * current frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class SyncObject : MonoBehaviour
{	
	public int index { get; private set; }
	public Onset onset;
	public List<SyncObject> sameLine;
	public bool noteTaken = false;

	SpriteRenderer spriteRenderer;

	// Use this for initialization
	public void Init(int index)
	{
		this.index = index;
	}
}
