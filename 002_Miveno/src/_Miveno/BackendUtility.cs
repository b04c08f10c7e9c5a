/*
 * Helpers for a JSON user API and for storing the signed-in user's profile. SetUserSettings copies
 * a UserData into MainManager's profile settings. It keeps the one highest-privilege role and
 * saves the result. The three Create methods build POST, GET and PATCH requests with JSON headers
 * but do not send them. IsRequestError sorts a finished request into failure or not.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Net.Sockets;
using Miveno;
using Mirror;

using UnityEngine.SceneManagement;
using _Miveno;
using System.Linq;


namespace _Miveno
{
    public class BackendUtility
    {
        public static void SetUserSettings(UserData userInfoObj)
        {
            // roles must be non-null, because string.Join here and Contains in
            // GetHighestPrivilegeRole both read it.
            Debug.Log($"[RoleDebug] SetUserSettings: Called with User={userInfoObj.Username}, Roles=[{string.Join(", ", userInfoObj.roles)}]");
            Debug.Log($"[RoleDebug] SetUserSettings: BEFORE - role={MainManager.Instance.UserProfileSettings.role}, username={MainManager.Instance.UserProfileSettings.username}");

            // Save UserSettings if present
            if (!string.IsNullOrEmpty(userInfoObj.userSettings))
            {
                Debug.Log($"[RoleDebug] SetUserSettings: Writing UserSettings to PlayerPrefs: {userInfoObj.userSettings}");
                PlayerPrefs.SetString("UserSettings", userInfoObj.userSettings);
                // The settings string is stored in PlayerPrefs and loaded before the fields below
                // are assigned. The values from userInfoObj therefore take precedence over
                // whatever Load read. If the string is empty, the previous PlayerPrefs value stays
                // in place.
                MainManager.Instance.UserProfileSettings.Load();
            }
            else
            {
                Debug.Log($"[RoleDebug] SetUserSettings: userSettings is null/empty, skipping PlayerPrefs write");
            }

            // Determine highest privilege role
            string highestRole = GetHighestPrivilegeRole(userInfoObj.roles);
            Debug.Log($"[RoleDebug] SetUserSettings: Highest privilege role = '{highestRole}' (from roles: [{string.Join(", ", userInfoObj.roles)}])");

            // Update UserProfileSettings
            MainManager.Instance.UserProfileSettings.role = highestRole;
            MainManager.Instance.UserProfileSettings.username = userInfoObj.Username;
            MainManager.Instance.UserProfileSettings.isActive = userInfoObj.isActive;
            MainManager.Instance.UserProfileSettings.email = userInfoObj.email;
            MainManager.Instance.UserProfileSettings.userId = userInfoObj.id;

            Debug.Log($"[RoleDebug] SetUserSettings: AFTER assignment - role={MainManager.Instance.UserProfileSettings.role}");

            // Save UserProfileSettings
            Debug.Log($"[RoleDebug] SetUserSettings: Calling Save()...");
            // Runs after every field is assigned, so the saved profile holds the role picked below
            // together with the other user fields.
            MainManager.Instance.UserProfileSettings.Save();

            Debug.Log($"[RoleDebug] SetUserSettings: AFTER Save() - role={MainManager.Instance.UserProfileSettings.role}");
        }

        public static UnityWebRequest CreateUnityWebRequest(string jsonData, string apiURL)
        {
            // Builds an unsent POST whose body is the UTF-8 bytes of jsonData. The caller sends
            // the request and reads the buffered response.
            UnityWebRequest request = new UnityWebRequest(apiURL, "POST");
            // Convert the strings to bytes and upload them
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("accept", "application/json");

            return request;
        }

        public static UnityWebRequest CreateUnityGetWebRequest(string email, string domain)
        {
            // domain is joined directly before "/api". The email is URL-escaped, and null becomes
            // an empty email parameter. Only page 1 of the results is requested.
            string apiURL = $"{domain}/api/users?page=1&email={Uri.EscapeDataString(email ?? string.Empty)}";
            UnityWebRequest request = new UnityWebRequest(apiURL, "GET");
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("accept", "application/json");
            return request;
        }

        public static UnityWebRequest CreateUnityPatchWebRequest(string jsonData, string domain, string userId)
        {
            string apiURL = $"{domain}/api/users/{userId}";
            UnityWebRequest request = new UnityWebRequest(apiURL, "PATCH");

            // Convert the strings to bytes and upload them
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Uses the JSON merge-patch content type rather than plain JSON, unlike the POST
            // helper.
            request.SetRequestHeader("Content-Type", "application/merge-patch+json");
            request.SetRequestHeader("accept", "application/json");

            return request;
        }

        private static string GetHighestPrivilegeRole(List<string> roles)
        {
            // Fixed precedence: admin over professor over user. For example,
            // ["ROLE_USER","ROLE_ADMIN"] gives "ROLE_ADMIN".
            if (roles.Contains("ROLE_ADMIN"))
                return "ROLE_ADMIN";
            if (roles.Contains("ROLE_PROFESSOR"))
                return "ROLE_PROFESSOR";
            if (roles.Contains("ROLE_USER"))
                return "ROLE_USER";

            // When none of the three known roles is present, the first entry wins, so
            // ["ROLE_GUEST"] gives "ROLE_GUEST". An empty list gives "ROLE_USER".
            return roles.FirstOrDefault() ?? "ROLE_USER";
        }

        public static bool IsRequestError(UnityWebRequest request)
        {
            // Only connection and protocol errors count. Any other result, including
            // DataProcessingError or InProgress, returns false.
            return request.result == UnityWebRequest.Result.ConnectionError
                || request.result == UnityWebRequest.Result.ProtocolError;
        }
    }


} // namespace _Miveno
