// Working replacement of the LeanTween tweening package, written from its callers in src/:
// tweens move from the current value to the target over scaled time, run on a hidden object that
// survives scene loads, and are dropped when their target is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only two eases are defined in this stub, and any ease other than easeOutBounce runs linear.
/// LeanTween's own LeanTweenType lists many more easing types.
/// </summary>
public enum LeanTweenType { linear, easeOutBounce }

public class LTDescr
{
    internal UnityEngine.Object target;
    internal Action<float> apply;
    internal float time, elapsed;
    internal int loops = 1;
    internal bool pingPong;
    internal LeanTweenType ease;
    internal Action onComplete;

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    /// <summary>There and back again, count times (-1: forever).</summary>
    public LTDescr setLoopPingPong(int count) { pingPong = true; loops = count < 0 ? -1 : count * 2; return this; }

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }

    internal float Eased(float t)
    {
        if (ease != LeanTweenType.easeOutBounce) return t;
        if (t < 1 / 2.75f) return 7.5625f * t * t;
        if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}

public class LeanTween : MonoBehaviour
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTween runner;

    static LTDescr Add(UnityEngine.Object target, float time, Action<float> apply)
    {
        if (!runner)
        {
            tweens.Clear();
            var go = new GameObject("~LeanTween") { hideFlags = HideFlags.HideInHierarchy };
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        var d = new LTDescr { target = target, time = time, apply = apply };
        tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.target is object && !d.target) { tweens.Remove(d); continue; }
            d.elapsed += Time.deltaTime;
            float t = d.time <= 0 ? 1 : Math.Min(d.elapsed / d.time, 1);
            d.apply(d.Eased(t));
            if (t < 1) continue;
            if (d.pingPong && d.loops != 1)
            {
                if (d.loops > 0) d.loops--;
                d.elapsed = 0;
                Action<float> forth = d.apply;
                d.apply = x => forth(1 - x);
                continue;
            }
            tweens.Remove(d);
            d.onComplete?.Invoke();
        }
    }

    public static LTDescr alphaText(RectTransform rectTransform, float to, float time)
    {
        Text text = rectTransform.GetComponent<Text>();
        Color from = text.color;
        return Add(text, time, t => text.color = new Color(from.r, from.g, from.b, from.a + (to - from.a) * t));
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = canvasGroup.alpha;
        return Add(canvasGroup, time, t => canvasGroup.alpha = from + (to - from) * t);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => scale(gameObject.transform, to, time);

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time) => scale((Transform)rectTransform, to, time);

    static LTDescr scale(Transform transform, Vector3 to, float time)
    {
        Vector3 from = transform.localScale;
        return Add(transform, time, t => transform.localScale = Vector3.Lerp(from, to, t));
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        Transform tr = gameObject.transform;
        float from = tr.localScale.x;
        return Add(tr, time, t => tr.localScale = new Vector3(from + (to - from) * t, tr.localScale.y, tr.localScale.z));
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        Transform tr = gameObject.transform;
        float from = tr.localScale.y;
        return Add(tr, time, t => tr.localScale = new Vector3(tr.localScale.x, from + (to - from) * t, tr.localScale.z));
    }

    /// <summary>Tweens the colour of the object's SpriteRenderer.</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        Color from = sr.color;
        return Add(sr, time, t => sr.color = Color.Lerp(from, to, t));
    }

    public static LTDescr delayedCall(float delayTime, Action callback) => Add(null, delayTime, t => { }).setOnComplete(callback);
}
