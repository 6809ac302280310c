using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sends named events to their listeners. The manager lives in the active scene, so a scene load
/// drops it together with the listeners of that scene.
/// </summary>
public class EventManager : MonoBehaviour {

    static EventManager manager;
    Dictionary<string, UnityEvent<Object>> events = new Dictionary<string, UnityEvent<Object>>();

    static EventManager instance {
        get {
            if (manager == null) {
                manager = new GameObject("EventManager").AddComponent<EventManager>();
            }
            return manager;
        }
    }

    public static void StartListening(string eventName, UnityAction<Object> listener) {
        UnityEvent<Object> e;
        if (!instance.events.TryGetValue(eventName, out e)) {
            e = new UnityEvent<Object>();
            instance.events.Add(eventName, e);
        }
        e.AddListener(listener);
    }

    public static void StopListening(string eventName, UnityAction<Object> listener) {
        UnityEvent<Object> e;
        if (manager != null && manager.events.TryGetValue(eventName, out e)) {
            e.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(string eventName, Object o) {
        UnityEvent<Object> e;
        if (instance.events.TryGetValue(eventName, out e)) {
            e.Invoke(o);
        }
    }
}
