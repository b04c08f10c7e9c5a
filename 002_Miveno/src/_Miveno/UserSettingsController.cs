using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace _Miveno
{
    /// <summary>
    /// Sends the profile to the backend as the user's userSettings (a merge patch of the user).
    /// </summary>
    public class UserSettingsController : MonoBehaviour
    {
        public void SaveSettingsToBackend(UserProfileSettings profile)
        {
            var body = new UserSettings { userSettings = JsonUtility.ToJson(profile) };
            StartCoroutine(Send(BackendUtility.CreateUnityPatchWebRequest(JsonUtility.ToJson(body), Config.Instance.NetworkSettings.url, profile.userId)));
        }

        private IEnumerator Send(UnityWebRequest request)
        {
            using (request)
            {
                yield return request.SendWebRequest();
                if (BackendUtility.IsRequestError(request))
                    Debug.LogWarning("Settings not saved to backend: " + request.error);
            }
        }
    }
}
