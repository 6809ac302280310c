// Working replacement of the TouchKit gesture package, written from its caller (Melnevan.Tapp):
// a swipe recognizer watches the first finger from Began to Ended, on a hidden object that
// survives scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TKSwipeDirection { Left, Right, Up, Down }

public class TKSwipeRecognizer
{
    readonly float minimumDistance;
    Vector2 start;
    float startTime;
    /// <summary>Seconds the swipe may take; 0 for no limit.</summary>
    public float timeToSwipe = 0.5f;
    public TKSwipeDirection completedSwipeDirection;
    public event Action<TKSwipeRecognizer> gestureRecognizedEvent;

    /// <summary>The distance is in world units.</summary>
    public TKSwipeRecognizer(float minimumDistance) { this.minimumDistance = minimumDistance; }

    internal void Watch(Touch touch)
    {
        if (touch.phase == TouchPhase.Began) { start = touch.position; startTime = Time.time; }
        if (touch.phase != TouchPhase.Ended) return;
        Vector2 d = touch.position - start;
        if (Math.Sqrt(d.x * d.x + d.y * d.y) < minimumDistance) return;
        if (timeToSwipe > 0 && Time.time - startTime > timeToSwipe) return;
        completedSwipeDirection = Math.Abs(d.x) >= Math.Abs(d.y)
            ? (d.x > 0 ? TKSwipeDirection.Right : TKSwipeDirection.Left)
            : (d.y > 0 ? TKSwipeDirection.Up : TKSwipeDirection.Down);
        gestureRecognizedEvent?.Invoke(this);
    }
}

public class TouchKit : MonoBehaviour
{
    static TouchKit instance;
    readonly List<TKSwipeRecognizer> recognizers = new List<TKSwipeRecognizer>();

    public static void addGestureRecognizer(TKSwipeRecognizer recognizer)
    {
        if (!instance)
        {
            var go = new GameObject("~TouchKit") { hideFlags = HideFlags.HideInHierarchy };
            DontDestroyOnLoad(go);
            instance = go.AddComponent<TouchKit>();
        }
        instance.recognizers.Add(recognizer);
    }

    public static void removeGestureRecognizer(TKSwipeRecognizer recognizer)
    {
        if (instance) instance.recognizers.Remove(recognizer);
    }

    void Update()
    {
        if (Input.touchCount == 0) return;
        foreach (TKSwipeRecognizer r in recognizers.ToArray()) r.Watch(Input.GetTouch(0));
    }
}
