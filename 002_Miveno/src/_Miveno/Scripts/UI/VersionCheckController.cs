/*
 * Fetches the required version from the backend's /api/version endpoint and hands the parsed
 * ServerConfig to the callback; as an IEnumerator it does nothing until a caller starts it as a
 * coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// Asks the backend for the version the app must have. The callback runs only with a valid
    /// answer; on any failure it is not called.
    /// </summary>
    public class VersionCheckController : MonoBehaviour
    {
        public static VersionCheckController Instance;

        private void Awake()
        {
            Instance = this;
        }

        public IEnumerator GetServerVersionNumber(Action<ServerConfig> callback)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(Config.Instance.NetworkSettings.url + "/api/version"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("Version check failed: " + request.error);
                    yield break;
                }

                // Starts as null so that a parse failure falls through to the check below and the
                // callback is skipped.
                ServerConfig serverConfig = null;
                try
                {
                    // Malformed JSON throws ArgumentException; fields absent from the answer keep
                    // their default values.
                    serverConfig = JsonUtility.FromJson<ServerConfig>(request.downloadHandler.text);
                }
                catch (ArgumentException e)
                {
                    Debug.LogWarning("Version check answer unreadable: " + e.Message);
                }

                // An answer with its Error flag set is dropped, just like a failed request.
                if (serverConfig != null && !serverConfig.Error)
                    callback(serverConfig);
            }
        }
    }
}
