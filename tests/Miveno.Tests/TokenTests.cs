/*
 * Exercises the player token through two UIs: the options menu's token tab and the team token
 * prompt. Do runs one console command and then 0.3 s of engine time, so clicks and typing settle
 * before the next check; Status reads a named text field. A token is checked locally for its
 * prefix and then by the service. There it is valid only for the character or team it belongs to.
 * Each test ends by asserting on PlayerTokenStore.Default.
 */
using Miveno.Chatbots;
using Miveno.Chatbots.Team.Core;
using Miveno.Example;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The chatbot token: the options' token tab and the token popup, checked by the chatbot service stand-in.</summary>
    public class TokenTests : TestWorld
    {
        private static void Do(string command)
        {
            ConsolePlayer.Execute(command);
            // The 0.3 s lets the UI react; waits for the service still go through RunUntil.
            Engine.RunFor(0.3f);
        }

        private static string Status(string name) => ConsolePlayer.Find(name, out _).GetComponent<TMP_Text>().text;

        /// <summary>Signs in and opens the options menu's token tab.</summary>
        private void OpenTokenTab()
        {
            SignIn();
            Do("click OptionsButton");
            Do("click BearerTab");
            // Precondition: the tab starts with no stored token.
            Assert.Equal("Noch kein Token gespeichert.", Status("TokenStatus"));
        }

        [Fact]
        public void TheTokenTabSavesATokenTheServiceAcceptsForTheDefaultCharacterAndClearsIt()
        {
            OpenTokenTab();
            Do("type TokenInput kb_sk_gast");
            // Showing the token unmasks the field, so the console view shows the typed value.
            Do("click ShowToken");
            Assert.Contains("[input \"kb_sk_gast\"", ConsolePlayer.Show());
            Do("submit TokenInput");
            Assert.True(Engine.RunUntil(() => Status("TokenStatus") == "✓ Token gespeichert", 10));
            // The stored pref is non-empty but lacks the token's prefix, so the token is not
            // stored in plain text. The store still returns the original token.
            string stored = PlayerPrefs.GetString("kia_player_token");
            Assert.NotEqual("", stored);
            Assert.DoesNotContain("kb_sk_", stored);
            Assert.Equal("kb_sk_gast", PlayerTokenStore.Default.CurrentToken);
            // After saving, the field is emptied back to its placeholder.
            Assert.Contains("[input \"\", placeholder", ConsolePlayer.Show());

            Do("click ClearTokenButton");
            Assert.Equal("Token gelöscht.", Status("TokenStatus"));
            Assert.False(PlayerTokenStore.Default.HasToken);
        }

        [Fact]
        public void TheTokenTabRefusesAMalformedTokenBeforeAnyRequestAndOneTheServiceRejects()
        {
            OpenTokenTab();
            Do("type TokenInput sk_gast");
            // Execute runs without engine time, yet the status is already set, so the prefix check
            // happens before any request.
            ConsolePlayer.Execute("click SaveTokenButton");
            Assert.Equal("Token muss mit \"kb_sk_\" beginnen.", Status("TokenStatus"));

            // kb_sk_debatte is only the debate team's token, not the default character's.
            Do("type TokenInput kb_sk_debatte");
            Do("click SaveTokenButton");
            // The service refuses kb_sk_debatte for the default character.
            Assert.True(Engine.RunUntil(() => Status("TokenStatus") == "Ungültig: Invalid API key", 10));
            Assert.False(PlayerTokenStore.Default.HasToken);
            // The save button is still present after the rejection, so the user can retry.
            Assert.Contains("SaveTokenButton [button]", ConsolePlayer.Show());
        }

        [Fact]
        public void ThePromptForATeamValidatesAgainstThatTeamThenHidesAndCallsBack()
        {
            var root = new GameObject("Room");
            // The root stays inactive while the validator and prompt are added, so their Awake
            // runs on activation with both already in place.
            root.SetActive(false);
            TokenPrompt.AddValidator(root, StartServer());
            BearerTokenPromptUI prompt = TokenPrompt.Build(SceneBuilder.Add<Canvas>("Canvas", root.transform).transform);
            root.SetActive(true);

            int saved = 0;
            // The callback counts successful saves.
            BearerTokenPromptUI.Instance.PromptForTeam("forschungsteam", () => saved++);
            Assert.Contains("Bearer-Token eingeben", ConsolePlayer.Show());
            // The subheader stays hidden until More Info is clicked.
            Assert.Null(ConsolePlayer.Find("Subheader Text (TMP)", out _));
            Do("click MoreInfo Button");
            Assert.NotNull(ConsolePlayer.Find("Subheader Text (TMP)", out _));

            // kb_sk_gast is accepted by the character Lumi, not by the team.
            Do("type TokenInput kb_sk_gast");
            Do("click Confirm Button");
            Assert.True(Engine.RunUntil(() => Status("UserID error message text (TMP) (1)") == "Ungültig: Invalid API key", 10));
            // A rejected token never calls back.
            Assert.Equal(0, saved);

            Do("type TokenInput kb_sk_klasse7a");
            Do("click Confirm Button");
            // The accepted team token calls back exactly once and is stored.
            Assert.True(Engine.RunUntil(() => saved == 1, 10));
            Assert.Equal("kb_sk_klasse7a", PlayerTokenStore.Default.CurrentToken);
            Assert.DoesNotContain("Bearer-Token eingeben", ConsolePlayer.Show());

            // Re-entry shows the caller's message; closing calls nothing.
            prompt.PromptReentryForTeam("forschungsteam", "Dein Token ist nicht mehr gültig.", () => saved++);
            // Re-entry writes the caller's text into the error field.
            Assert.Equal("Dein Token ist nicht mehr gültig.", Status("UserID error message text (TMP) (1)"));
            Do("click CloseButton");
            Assert.DoesNotContain("Bearer-Token eingeben", ConsolePlayer.Show());
            // Closing leaves the count at one.
            Assert.Equal(1, saved);
        }
    }
}
