using System;
using UnityEngine;

/// <summary>
/// Opens a conversation with a chatbot character once the credentials window confirmed its id;
/// <see cref="OnConnectionFailed"/> reports a failure with its text. The connection is a later job.
/// </summary>
public class PRINOLORConnectionManager : MonoBehaviour
{
    public static PRINOLORConnectionManager Instance;

    public static event Action<string> OnConnectionFailed;

    private void Awake() { Instance = this; }

    public void SendCredentials(string characterId) { }
}
