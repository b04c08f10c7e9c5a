/*
 * Builds a table of display labels to Animator trigger names for a networked avatar and plays
 * checked triggers on every client through Mirror. Awake finds the Animator, fills Animations from
 * the two serialized arrays and subscribes to the local-player-spawned event, which can send a sit
 * trigger. A request goes from a client through CmdTriggerAnimation to the server, where
 * IsKnownTrigger checks it before RpcTriggerAnimation sets it on each client's Animator.
 */
using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;
using WebSocketSharp;
using Mirror;

public class AvatarAnimationConfiguration : NetworkBehaviour
{
    // all available animations for the avatar are defined here
    public Dictionary<string, string> Animations = new Dictionary<string, string>();

    [SerializeField] private Animator animator;

    [SerializeField] private string[] animationTriggers;
    [SerializeField] private string[] animationDisplayNames;


    void Awake()
    {
        // If the serialized `animator` reference is unassigned, fall back to any descendant Animator.
        if (animator == null)
        {
            // The true argument also searches inactive children; if none is found, animator stays
            // null and RpcTriggerAnimation drops every trigger.
            animator = GetComponentInChildren<Animator>(true);
            if (animator != null)
            {
                Debug.LogWarning("AvatarAnimationConfig " + name + ": animator was unassigned; fell back to '" + animator.name + "'. Assign it on the prefab.");
            }
        }

        var displayNamesAvailable = true;

        // fill the dictionary with the available animations
        if (animationTriggers.Length != animationDisplayNames.Length)
        {
            Debug.LogWarning("AvatarAnimationConfig " + name +
                ": Array sizes of animationTriggers and animationDisplayNames do not match. Using numbers instead of displayNames.");
            // Example: 3 triggers with 2 display names gives the keys "#0", "#1" and "#2".
            displayNamesAvailable = false;
        }

        FillAnimationDict(displayNamesAvailable);

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
    }

    private void OnLocalPlayerObjectSpawned(object args)
    {
        if(gameObject.GetComponent<AssetLibraryObject>().SitOnStart)
        {
            SitOnStart();
        }
    }

    private void FillAnimationDict(bool useDisplayNames)
    {
        for (int i = 0; i < animationTriggers.Length; i++)
        {
            // Skipped entries leave gaps in numbered keys, so an empty trigger at index 1 yields
            // "#0" and "#2"; Dictionary.Add throws on a repeated display name.
            if (animationTriggers[i].IsNullOrEmpty())
            {
                Debug.LogWarning("AvatarAnimationConfig " + name + ": trigger '" + animationTriggers[i] +
                                 "' is null or empty. Dropping it from available options.");
            }
            else if (useDisplayNames)
            {
                Animations.Add(animationDisplayNames[i], animationTriggers[i]);
            }
            else
            {
                Animations.Add("#" + i, animationTriggers[i]);
            }
        }
    }

    /// <summary>
    /// Returns the avatar's animator.
    /// </summary>
    public Animator GetAnimator()
    {
        return animator;
    }

    public void SitOnStart()
    {
        CmdTriggerAnimation("sit_trigger");
    }

    /// <summary>
    /// With requiresAuthority = false any client can call this on the server, so the trigger is
    /// checked before it is broadcast.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdTriggerAnimation(string trigger)
    {
        if (!IsKnownTrigger(trigger))
        {
            Debug.LogWarning("AvatarAnimationConfig " + name + ": trigger '" + trigger + "' is not available on this avatar; dropping it.");
            return;
        }
        RpcTriggerAnimation(trigger);
    }

    private bool IsKnownTrigger(string trigger)
    {
        if (string.IsNullOrEmpty(trigger))
        {
            return false;
        }
        if (Animations.ContainsValue(trigger))
        {
            return true;
        }
        if (animator == null)
        {
            return false;
        }
        // Also accepts a trigger that exists only on the Animator controller; a parameter of
        // another type with the same name does not count.
        foreach (var parameter in animator.parameters)
        {
            if (parameter.type == AnimatorControllerParameterType.Trigger && parameter.name == trigger)
            {
                return true;
            }
        }
        return false;
    }

    [ClientRpc]
    public void RpcTriggerAnimation(string trigger)
    {
        if (animator == null)
        {
            Debug.LogError("AvatarAnimationConfig " + name + ": no Animator found; dropping trigger '" + trigger + "'.");
            return;
        }
        animator.SetTrigger(trigger);
    }
}
