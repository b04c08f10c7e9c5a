using System;
using System.Collections;
using KIAssistent;
using UnityEngine;
using UnityEngine.Networking;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Checks a not yet saved token against the chatbot service for a team or a character: one GET
    /// with the candidate as Bearer token. A success answer accepts it; anything else rejects it
    /// with the service's "detail" text, or the request's error when there is none.
    /// </summary>
    public class TokenValidator : MonoBehaviour
    {
        public static TokenValidator Instance;

        [SerializeField] private KIAssistentConfig config;

        private void Awake() { Instance = this; }

        public void ValidateTeam(string token, string teamId, Action onAccepted, Action<string> onRejected)
        {
            StartCoroutine(Validate(token, "/v1/teams/" + Uri.EscapeDataString(teamId) + "/validate", onAccepted, onRejected));
        }

        public void ValidateCharacter(string token, string characterId, Action onAccepted, Action<string> onRejected)
        {
            StartCoroutine(Validate(token, "/v1/characters/" + Uri.EscapeDataString(characterId) + "/validate", onAccepted, onRejected));
        }

        private IEnumerator Validate(string token, string path, Action onAccepted, Action<string> onRejected)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(config.apiBaseUrl + path))
            {
                request.SetRequestHeader("Authorization", "Bearer " + token);
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                    onAccepted();
                else
                    onRejected(Detail(request) ?? request.error);
            }
        }

        /// <summary>The "detail" of an error answer such as {"detail":"Invalid API key"}, else null.</summary>
        internal static string Detail(UnityWebRequest request)
        {
            try
            {
                ErrorAnswer answer = JsonUtility.FromJson<ErrorAnswer>(request.downloadHandler.text);
                if (answer != null && !string.IsNullOrEmpty(answer.detail))
                    return answer.detail;
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        [Serializable]
        private class ErrorAnswer
        {
            public string detail;
        }
    }
}
