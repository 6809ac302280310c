/*
 * Tints a line's material by a colour dimmed toward black and gives it a fixed tall, thin scale.
 */
using UnityEngine;

public class Line : MonoBehaviour
{
  public int index { get; private set; } //index in array where Line.cs controller instantiated this
  public void Init(Color color, float opacity, int index)
  {
    this.index = index;

    MeshRenderer mr = GetComponent<MeshRenderer>();

    // Opacity is a percentage: 50 gives a colour halfway between black and the given one.
    color = Color.Lerp(Color.black, color, opacity * 0.01f);
    mr.material.SetColor("_TintColor", color);
    transform.localScale = new Vector3(.5f, 10f, .5f);
  }
}
