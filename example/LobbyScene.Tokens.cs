/*
 * Puts the token check on the managers object and builds the token entry inside the options menu's
 * BearerWindow tab, wiring in its save and clear buttons and its status line.
 */
using Miveno.Chatbots;
using UnityEngine;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    public partial class LobbyScene
    {
        public BearerTokenEntryController TokenEntry;

        /// <summary>The token check on the managers, and the options menu's fourth tab: the token entry in Settings mode.</summary>
        void BuildTokens(GameObject managers, string serverUrl)
        {
            var config = TokenPrompt.AddValidator(managers, serverUrl);
            // The options menu must already hold a child named BearerWindow; otherwise Find
            // returns null and the next lines fail.
            Transform tab = OptionsMenu.transform.Find("BearerWindow");
            Text("Info", tab, "Dein persönlicher Token für die KI-Assistenten (beginnt mit kb_sk_).");
            // The entry gets the config the validator was added with.
            TokenEntry = TokenPrompt.Entry(tab.gameObject, tab, config);
            Set(TokenEntry, "saveButton", Button("SaveTokenButton", tab, "Speichern"));
            Set(TokenEntry, "clearButton", Button("ClearTokenButton", tab, "Token löschen"));
            Set(TokenEntry, "statusText", Text("TokenStatus", tab, ""));
        }
    }
}
