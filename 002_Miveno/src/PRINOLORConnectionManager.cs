using System;
using Miveno.Chatbots;
using Miveno.Chatbots.Team.Core;
using UnityEngine;

/// <summary>
/// Opens a conversation with a chatbot character once the credentials window confirmed its id:
/// the chatbot service checks the player's token for that character; on success the credentials
/// window closes and the chat window opens with the character. <see cref="OnConnectionFailed"/>
/// reports a failure with its text.
/// </summary>
public class PRINOLORConnectionManager : MonoBehaviour
{
    public static PRINOLORConnectionManager Instance;

    public static event Action<string> OnConnectionFailed;

    private void Awake() { Instance = this; }

    public void SendCredentials(string characterId)
    {
        if (!PlayerTokenStore.Default.HasToken)
        {
            OnConnectionFailed?.Invoke("Kein KI-Token gespeichert.");
            return;
        }
        TokenValidator.Instance.ValidateCharacter(PlayerTokenStore.Default.CurrentToken, characterId,
            () => Connected(characterId),
            message => OnConnectionFailed?.Invoke(message));
    }

    private static void Connected(string characterId)
    {
        // Closed while connecting: the user gave up on this character.
        if (!PRINOLORCredentialsUI.Instance.Active)
            return;
        PRINOLORCredentialsUI.Instance.StopLoadingScreen();
        PRINOLORCredentialsUI.Instance.ToggleCredentialsUI();
        ChatbotConversationHandler.Instance.SetCurrentCharacterId(characterId);
        ChatbotConversationHandler.Instance.ToggleChatbotConversationHandlerWindow();
    }
}
