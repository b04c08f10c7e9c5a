using KIAssistent;
using Miveno.Chatbots;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The chatbot token parts of a scene as it and its prefabs would hold them: the token check
    /// with the chatbot settings asset, a token entry's fields, and the token popup, laid out like
    /// the credentials window whose child names BearerTokenMoreInfo looks for.
    /// </summary>
    public static class TokenPrompt
    {
        /// <summary>The token check on host, with the chatbot settings asset pointed at serverUrl when given.</summary>
        public static KIAssistentConfig AddValidator(GameObject host, string serverUrl)
        {
            var config = Resources.Load<KIAssistentConfig>("KIAssistentConfig");
            if (serverUrl != null)
                config.apiBaseUrl = serverUrl.TrimEnd('/');
            Set(host.AddComponent<TokenValidator>(), "config", config);
            return config;
        }

        /// <summary>The popup under canvas, its window closed until a prompt opens it.</summary>
        public static BearerTokenPromptUI Build(Transform canvas)
        {
            var prompt = Add<BearerTokenPromptUI>("BearerTokenPrompt", canvas);
            GameObject window = Node("BearerTokenWindow", prompt.transform);
            window.SetActive(false);
            window.AddComponent<BearerTokenMoreInfo>();
            Transform container = Node("WindowContainer", window.transform).transform;
            Transform input = Node("CredentialsInput", container).transform;
            Text("Header Text (TMP)", input, "Bearer-Token eingeben");
            Text("Subheader Text (TMP)", input,
                "Für die KI-Assistenten brauchst du deinen persönlichen Token. Er beginnt mit kb_sk_; "
                + "du bekommst ihn von deiner Lehrkraft. Er wird nur auf diesem Gerät gespeichert.");
            Add<Image>("Guide Image", input);
            var config = Resources.Load<KIAssistentConfig>("KIAssistentConfig");
            BearerTokenEntryController entry = Entry(window, Node("Middle Content", input).transform, config);
            Set(entry, "statusText", Text("UserID error message text (TMP) (1)", input, ""));
            Set(entry, "saveButton", Button("Confirm Button", input, "Speichern"));
            Set(prompt, "entry", entry);
            Set(prompt, "closeButtons", new[] { Button("CloseButton", Node("Close Buttons", container).transform, "Abbrechen") });
            return prompt;
        }

        /// <summary>A token entry on go with its masked input and eye toggle under fields; the caller adds the buttons and status.</summary>
        public static BearerTokenEntryController Entry(GameObject go, Transform fields, KIAssistentConfig config)
        {
            var entry = go.AddComponent<BearerTokenEntryController>();
            Set(entry, "tokenInput", Input("TokenInput", fields, "kb_sk_…", true));
            Set(entry, "showToggle", WithLabel(Add<Toggle>("ShowToken", fields), "Token anzeigen"));
            Set(entry, "config", config);
            return entry;
        }
    }
}
