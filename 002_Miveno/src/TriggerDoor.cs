/*
 * Fires the Open and Closed animator triggers whenever a Player-tagged collider enters or leaves,
 * but plays the door sound only for the local player's collider.
 */
using Mirror;
using UnityEngine;

public class TriggerDoor : MonoBehaviour
{
    // Animator component to control the door
    private Animator _doorAnimator;

    private AudioSource audio;


    private void Awake()
    {
        _doorAnimator = GetComponent<Animator>();
        this.audio = GetComponent<AudioSource>();
    }



    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        _doorAnimator.SetTrigger("Open");

        if (IsLocalPlayer(other))
            this.audio.Play();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        _doorAnimator.SetTrigger("Closed");

        if (IsLocalPlayer(other))
            this.audio.Play();
    }

    /// <summary>
    /// Searches the collider and its parents, since the collider may sit on a child of the player
    /// object.
    /// </summary>
    private static bool IsLocalPlayer(Collider other)
    {
        var networkIdentity = other.GetComponentInParent<NetworkIdentity>();
        return networkIdentity != null && networkIdentity.isLocalPlayer;
    }
}
