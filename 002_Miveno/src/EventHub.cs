using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Global event hub. Created on first use, so it can be reached from any Awake. Dispatch is
/// synchronous: each handler subscribed at the moment of the dispatch is called in subscription
/// order, so handlers may subscribe, unsubscribe and dispatch again while it runs.
/// </summary>
public class EventHub : MonoBehaviour
{
    private static EventHub instance;

    public static EventHub Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("EventHub").AddComponent<EventHub>();
                DontDestroyOnLoad(instance.gameObject);
            }

            return instance;
        }
    }

    private readonly Dictionary<EGlobalEvent, List<Action<object>>> globalEvents = new Dictionary<EGlobalEvent, List<Action<object>>>();

    public void SubscribeGlobalEvent(EGlobalEvent globalEvent, Action<object> handler)
    {
        if (!globalEvents.TryGetValue(globalEvent, out var handlers))
        {
            handlers = new List<Action<object>>();
            globalEvents[globalEvent] = handlers;
        }

        handlers.Add(handler);
    }

    public void UnsubscribeGlobalEvent(EGlobalEvent globalEvent, Action<object> handler)
    {
        if (globalEvents.TryGetValue(globalEvent, out var handlers))
            handlers.Remove(handler);
    }

    public void DispatchGlobalEvent(EGlobalEvent globalEvent, object payload)
    {
        if (!globalEvents.TryGetValue(globalEvent, out var handlers))
            return;

        foreach (var handler in handlers.ToArray())
            handler(payload);
    }

    /// <summary>
    /// Event about one object, addressed by its instance id. Nothing subscribes to these yet, so
    /// the dispatch only logs.
    /// </summary>
    public void DispatchObjectSpecificEvent(ELocalEvent localEvent, object payload, int objectInstanceId)
    {
        Debug.Log($"Local event {localEvent} for object {objectInstanceId}");
    }
}
