/*
 * Drives the login panel's two modes, sign-in and registration, with one submit button. Submitting
 * checks the fields and starts either the Login coroutine or Register, which on success switches
 * back to sign-in mode and chains into Login with the same credentials. Login makes two backend
 * calls, the first for a token and the second for the user record fetched with that token; only
 * when both succeed are the user settings stored and the main menu and avatar preview panels
 * opened. A busy flag blocks a second submit while a request is in flight.
 */
using System.Collections;
using System.Collections.Generic;
using _Miveno;
using Miveno;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Login panel: signs in with e-mail and password, or registers with a code and then signs in.
/// After sign-in the user's data fills the profile and the main menu opens.
/// </summary>
public class UILoginPanel : UIPanel
{
    [SerializeField] private TMP_InputField emailInput;
    [SerializeField] private TMP_InputField passwordInput;
    [SerializeField] private TMP_InputField usernameInput;
    [SerializeField] private TMP_InputField codeInput;
    [SerializeField] private GameObject registerFields;
    [SerializeField] private Button loginButton;
    [SerializeField] private Button switchModeButton;
    [SerializeField] private TextMeshProUGUI switchModeText;
    [SerializeField] private TextMeshProUGUI errorText;

    /// <summary>
    /// Decides which fields are checked and which coroutine a submit starts.
    /// </summary>
    private bool registerMode;
    /// <summary>
    /// True from the start of a request until it finishes or fails; every exit path of Register and
    /// Login resets it.
    /// </summary>
    private bool busy;

    private void Awake()
    {
        base.Awake();
        loginButton.onClick.AddListener(OnLoginButton);
        switchModeButton.onClick.AddListener(() => SetRegisterMode(!registerMode));
        // Starts in sign-in mode with the registration fields hidden.
        SetRegisterMode(false);
    }

    private void SetRegisterMode(bool register)
    {
        registerMode = register;
        registerFields.SetActive(register);
        loginButton.GetComponentInChildren<TMP_Text>().text = register ? "Registrieren" : "Anmelden";
        switchModeText.text = register ? "Zur Anmeldung" : "Neues Konto";
        // Switching modes also clears any error shown for the other mode.
        errorText.text = "";
    }

    private void OnLoginButton()
    {
        if (busy)
            return;

        string email = emailInput.text.Trim();
        string password = passwordInput.text;
        // && binds tighter than ||, so username and code are required only in register mode; the
        // e-mail is trimmed but the password is taken as typed.
        if (email.Length == 0 || password.Length == 0 || registerMode && (usernameInput.text.Trim().Length == 0 || codeInput.text.Trim().Length == 0))
        {
            errorText.text = registerMode ? "Bitte alle Felder ausfüllen." : "Bitte E-Mail und Passwort eingeben.";
            return;
        }

        errorText.text = "";
        StartCoroutine(registerMode ? Register(email, password) : Login(email, password));
    }

    private IEnumerator Register(string email, string password)
    {
        busy = true;
        var registerData = new RegisterData
        {
            Username = usernameInput.text.Trim(),
            email = email,
            plainPassword = password,
            isActive = true,
            code = codeInput.text.Trim()
        };

        using (UnityWebRequest request = BackendUtility.CreateUnityWebRequest(JsonUtility.ToJson(registerData), Config.Instance.NetworkSettings.url + "/api/users"))
        {
            yield return request.SendWebRequest();
            // Reset before Login runs because Login sets it again for its own requests.
            busy = false;
            if (BackendUtility.IsRequestError(request))
            {
                // Maps failures to messages: no connection first, then status 422 for an e-mail
                // already in use, any other failure as a code problem.
                errorText.text = request.result == UnityWebRequest.Result.ConnectionError ? "Der Server ist nicht erreichbar."
                    : request.responseCode == 422 ? "Diese E-Mail ist bereits registriert."
                    : "Registrierung fehlgeschlagen. Bitte den Code prüfen.";
                yield break;
            }
        }

        // Leaving register mode also clears the error text before the chained sign-in.
        SetRegisterMode(false);
        yield return Login(email, password);
    }

    private IEnumerator Login(string email, string password)
    {
        busy = true;
        string url = Config.Instance.NetworkSettings.url;
        var loginData = new LoginData { username = email, password = password };
        string token;

        using (UnityWebRequest request = BackendUtility.CreateUnityWebRequest(JsonUtility.ToJson(loginData), url + "/api/login"))
        {
            yield return request.SendWebRequest();
            if (BackendUtility.IsRequestError(request))
            {
                busy = false;
                errorText.text = request.result == UnityWebRequest.Result.ConnectionError ? "Der Server ist nicht erreichbar."
                    : "E-Mail oder Passwort ist falsch.";
                yield break;
            }

            // The token is kept outside the using block because the second request needs it after
            // this one is disposed.
            token = JsonUtility.FromJson<Token>(request.downloadHandler.text).token;
        }

        // Looks the user up by e-mail with the fresh token as bearer header.
        using (UnityWebRequest request = BackendUtility.CreateUnityGetWebRequest(email, url))
        {
            request.SetRequestHeader("Authorization", "Bearer " + token);
            yield return request.SendWebRequest();
            busy = false;
            // The user list sits under the response's "hydra:member" key; a failed request, a
            // missing key or an empty list all end in the same error.
            List<UserData> users = BackendUtility.IsRequestError(request) ? null
                : JObject.Parse(request.downloadHandler.text)["hydra:member"]?.ToObject<List<UserData>>();
            if (users == null || users.Count == 0)
            {
                errorText.text = "Die Benutzerdaten konnten nicht geladen werden.";
                yield break;
            }

            // Only the first matching user is taken.
            BackendUtility.SetUserSettings(users[0]);
        }

        // The password field is cleared only after a complete sign-in; failures keep it for
        // another try.
        passwordInput.text = "";
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu));
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));
    }
}
