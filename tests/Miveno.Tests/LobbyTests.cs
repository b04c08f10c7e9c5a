/*
 * Drives the lobby end to end through console commands, as a user would, and checks the results on
 * panels, on the profile in MainManager, in PlayerPrefs and in the server's data file. The
 * constructor seeds the server's first user with stored settings and builds the lobby against that
 * server. It then waits for the login panel, so every test starts at login. Do follows each
 * command with a short run of the engine, so direct checks see settled panels. Results that depend
 * on a server reply are polled with Engine.RunUntil instead.
 */
using System.IO;
using _Miveno.Scripts.UI;
using Miveno.Example;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The lobby, driven through the console player as the user would.</summary>
    public class LobbyTests : TestWorld
    {
        private LobbyScene scene;

        public LobbyTests()
        {
            // The callback edits the server's seed data before it starts. The first user gets a
            // stored chatVolume of 0.2, which the login test later expects to survive.
            scene = LobbyScene.Build(StartServer(data => data["users"][0]["userSettings"] = "{\"chatVolume\":0.2}"));
            // The constructor fails if the login panel is not active within the limit of 10, so no
            // test runs against a half-built lobby.
            Assert.True(Engine.RunUntil(() => scene.LoginPanel.Active, 10));
        }

        /// <summary>A console command, then the time a user takes (panels finish fading).</summary>
        private static void Do(string command)
        {
            ConsolePlayer.Execute(command);
            // Most assertions after a Do read state at once, with no polling, so they rely on this
            // pause.
            Engine.RunFor(0.3f);
        }

        /// <summary>
        /// Reads the login panel's Error child each time. It throws if that child or its text
        /// component is missing.
        /// </summary>
        private string Error => scene.LoginPanel.transform.Find("Error").GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// In register mode the same LoginButton submits the registration, which is why
        /// RegisterNeedsAValidCodeThenSignsIn reuses this helper.
        /// </summary>
        private void LogIn(string email = "lehrer@miveno.test", string password = "miveno")
        {
            Do("type Email " + email);
            Do("type Password " + password);
            Do("click LoginButton");
        }

        [Fact]
        public void LogInFillsTheProfileAndOpensTheMainMenu()
        {
            LogIn();
            Assert.True(Engine.RunUntil(() => scene.MainMenu.Active, 10));
            Assert.False(scene.LoginPanel.Active);
            UserProfileSettings profile = MainManager.Instance.UserProfileSettings;
            // Comparing one tuple checks all four profile fields at once, and a failure shows
            // every value.
            Assert.Equal(("ROLE_PROFESSOR", "lehrer", "lehrer@miveno.test", "1"), (profile.role, profile.username, profile.email, profile.userId));
            // Announcement rights follow the role: ROLE_PROFESSOR here has them, and the ROLE_USER
            // account in the register test does not.
            Assert.True(MainManager.Instance.HasAnnouncementRights());
            // Settings saved on the server are kept, not overwritten by the local profile.
            Assert.Equal(0.2f, profile.chatVolume);
            // The profile is persisted as JSON under the "UserSettings" key, including the userId
            // of "1" received at login.
            Assert.Contains("\"userId\":\"1\"", PlayerPrefs.GetString("UserSettings"));
        }

        [Fact]
        public void LoginIsRefusedWithEmptyFieldsOrAWrongPassword()
        {
            Do("click LoginButton");
            // The message is read right after the pause, not polled, so it is shown without
            // waiting on a server reply.
            Assert.Equal("Bitte E-Mail und Passwort eingeben.", Error);

            LogIn(password: "falsch");
            Assert.True(Engine.RunUntil(() => Error == "E-Mail oder Passwort ist falsch.", 10));
            // The extra half run gives a late transition time to happen before the test asserts
            // that the main menu stayed closed.
            Engine.RunFor(0.5f);
            Assert.False(scene.MainMenu.Active);
            // A refused login leaves the profile unfilled, so its role stays null.
            Assert.Null(MainManager.Instance.UserProfileSettings.role);
        }

        [Fact]
        public void RegisterNeedsAValidCodeThenSignsIn()
        {
            // Switching the mode reveals the Username and Code fields used by registration.
            Do("click SwitchModeButton");
            Do("type Username neu");
            Do("type Code FALSCH");
            LogIn("neu@miveno.test", "geheim");
            Assert.True(Engine.RunUntil(() => Error == "Registrierung fehlgeschlagen. Bitte den Code prüfen.", 10));

            Do("type Code MIVENO-2026");
            // Only the code is retyped. Email, password and username keep the values from the
            // failed attempt.
            Do("click LoginButton");
            Assert.True(Engine.RunUntil(() => scene.MainMenu.Active, 10));
            Assert.Equal(("ROLE_USER", "neu"), (MainManager.Instance.UserProfileSettings.role, MainManager.Instance.UserProfileSettings.username));
            // A new registration gets ROLE_USER and so has no announcement rights.
            Assert.False(MainManager.Instance.HasAnnouncementRights());
        }

        [Fact]
        public void OptionChangesAreSavedLocallyAndOutsideTheLobbyOnTheServer()
        {
            LogIn();
            // The wait result is not asserted here. A login failure shows up as the OptionsMenu
            // assertion below.
            Engine.RunUntil(() => scene.MainMenu.Active, 10);
            Do("click OptionsButton");
            Assert.True(scene.OptionsMenu.Active);

            Do("type SfxVolume 0.8");
            // The local save happens at once, so PlayerPrefs is read without polling.
            Assert.Contains("\"sfxVolume\":0.8", PlayerPrefs.GetString("UserSettings"));
            Config.Instance.MainAudioMixer.GetFloat("sfxVolume", out float mixed);
            // The mixer's "sfxVolume" parameter receives the slider value 0.8 unchanged.
            Assert.Equal(0.8f, mixed);

            // Dispatching GameStateChanged with GameState.Normal puts the client in the in-room
            // state. Only after that does a change reach the server's data file, polled below.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
            Do("type ChatVolume 0.3");
            Assert.True(Engine.RunUntil(() => UserSettingsOnServer().Contains("\"chatVolume\":0.3"), 10));
        }

        [Fact]
        public void AMicrophonePluggedInLaterIsUnmutedInTheOptionsAndStaysSoAfterARestart()
        {
            LogIn();
            Engine.RunUntil(() => scene.MainMenu.Active, 10);
            Do("click OptionsButton");
            // With no microphone devices, the options show this message.
            Assert.Contains("Kein Mikrofon gefunden.", ConsolePlayer.Show());
            Do("click BackButton");

            // The device is added while the options are closed, and reopening them picks it up.
            Microphone.SetDevices("Mikrofon");
            Do("click OptionsButton");
            Do("click MuteMicrophone");
            // The click on the mute toggle leaves muteMicrophone false, so the microphone is
            // unmuted.
            Assert.False(MainManager.Instance.UserProfileSettings.muteMicrophone);

            Engine.Reset();
            LobbyScene.Build(Server.Url);
            // After the reset, a single step against the same server must already yield the
            // unmuted setting in the rebuilt profile.
            Engine.Step();
            Assert.False(MainManager.Instance.UserProfileSettings.muteMicrophone);
        }

        [Fact]
        public void MainMenuNavigatesToOptionsAndAboutAndBack()
        {
            LogIn();
            Engine.RunUntil(() => scene.MainMenu.Active, 10);

            Do("click OptionsButton");
            // Options opens over the main menu, so both are active together.
            Assert.True(scene.OptionsMenu.Active && scene.MainMenu.Active);
            Do("click ControlTab");
            Assert.Equal("Steuerung", scene.OptionsMenu.transform.Find("Header").GetComponent<TMPro.TMP_Text>().text);
            Do("click BackButton");
            Assert.False(scene.OptionsMenu.Active);

            Do("click AboutButton");
            Assert.True(scene.AboutApp.Active);
            Do("click CloseButton");
            Assert.False(scene.AboutApp.Active);
            Assert.True(scene.MainMenu.Active);
        }

        [Fact]
        public void ADestroyedMenuButtonNoLongerFollowsItsPanel()
        {
            LogIn();
            Engine.RunUntil(() => scene.MainMenu.Active, 10);
            Transform about = scene.MainMenu.transform.Find("AboutButton");
            UnityEngine.UI.Image outline = about.Find("Outline").GetComponent<UnityEngine.UI.Image>();
            // Object.Destroy takes effect at the end of the frame, so a step is needed before the
            // button is really gone.
            Object.Destroy(about.gameObject);
            Engine.Step();

            // Opening the panel by event must skip the destroyed button. The test keeps the
            // button's Outline image, which must stay at alpha 0 while the panel still opens.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AboutApp, null, false));
            Assert.True(scene.AboutApp.Active);
            Assert.Equal(0f, outline.color.a);
        }

        private string UserSettingsOnServer()
        {
            // Reads the file afresh on every call, so polling sees each server write. userSettings
            // is a JSON string, so callers match raw text.
            return (string)JObject.Parse(File.ReadAllText(ServerDataFile))["users"][0]["userSettings"];
        }
    }
}
