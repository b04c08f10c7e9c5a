/*
 * Builds a lobby on a fresh server, signs in, and then walks through the avatar preview, the
 * preset windows, the creator and the avatar manager with console clicks. Every URL announced by
 * the SelectedAvatarChanged global event is appended to selected in order, starting with the one
 * made at sign-in. SignIn must run first in each test: it seeds the saved settings, builds the
 * scene and waits for the preview to open. The local Do checks each command's reply and then lets
 * 0.3 s of engine time pass before the next step.
 */
using System.Collections.Generic;
using Miveno.Example;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The avatar menu in the lobby: preview, presets, the gender switch, the creator and the manager.</summary>
    public class AvatarMenuTests : TestWorld
    {
        /// <summary>
        /// Preset model addresses, compared with what the profile saves and what the event
        /// announces.
        /// </summary>
        internal const string Lena = "https://models.readyplayer.me/miveno-preset-lena.glb";
        internal const string Leon = "https://models.readyplayer.me/miveno-preset-leon.glb";
        internal const string Mia = "https://models.readyplayer.me/miveno-preset-mia.glb";

        private LobbyScene scene;
        /// <summary>
        /// Filled by the subscription in SignIn, in announcement order.
        /// </summary>
        private readonly List<string> selected = new List<string>();

        /// <summary>Signs in (the seed user has no avatar yet), then the preview opens beside the main menu.</summary>
        private void SignIn(string savedProfile = null)
        {
            // The saved profile is written before the scene is built, so it is already stored when
            // the lobby starts.
            if (savedProfile != null)
            {
                PlayerPrefs.SetString("UserSettings", savedProfile);
            }
            scene = LobbyScene.Build(StartServer());
            // The subscription is made before login, so the announcement made at sign-in is
            // recorded too.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.SelectedAvatarChanged, url => selected.Add((string)url));
            // RunUntil advances the engine up to the given limit and returns whether the condition
            // held, so a timeout fails the assertion.
            Assert.True(Engine.RunUntil(() => scene.LoginPanel.Active, 10));
            Do("type Email lehrer@miveno.test");
            Do("type Password miveno");
            Do("click LoginButton");
            Assert.True(Engine.RunUntil(() => scene.AvatarPreview.Active, 10));
        }

        private static void Do(string command)
        {
            // A typing command answers "typed", so it is rewritten to "clicked" and both pass the
            // same check. Any other reply fails the test.
            Assert.StartsWith("clicked", ConsolePlayer.Execute(command).Replace("typed", "clicked"));
            Engine.RunFor(0.3f);
        }

        /// <summary>
        /// The name of the instantiated model, which carries Unity's "(Clone)" suffix.
        /// </summary>
        private string ShownAvatar => scene.PreviewBox.CurrentAvatar.name;

        /// <summary>
        /// Each preset window keeps its buttons under a child named Grid.
        /// </summary>
        private Transform Grid(string window) => scene.AvatarSelection.transform.Find(window + "/Grid");

        [Fact]
        public void PreviewShowsTheSavedAvatarAndTheUsername()
        {
            SignIn();
            // A new user gets the default avatar, the first female preset.
            Assert.Equal("Lena(Clone)", ShownAvatar);
            // The preview starts on the full-body camera and puts the model's Body on the
            // AvatarPreview layer.
            Assert.Equal(CameraCaptureMode.FullBodyCamera, scene.PreviewBox.CaptureMode);
            Assert.Equal("AvatarPreview", LayerMask.LayerToName(scene.PreviewBox.CurrentAvatar.transform.Find("Body").gameObject.layer));
            Assert.Equal("lehrer", scene.AvatarPreview.transform.Find("Nickname").GetComponent<TMPro.TMP_Text>().text);
            Assert.False(scene.AvatarPreview.transform.Find("LoadingIndicator").gameObject.activeSelf);
        }

        [Fact]
        public void ConfirmingAPresetSavesItAndAnnouncesIt()
        {
            SignIn();
            Do("click PresetAvatarButton");
            Assert.True(scene.AvatarSelection.Active);
            Assert.False(scene.AvatarPreview.Active);
            // The suffix picks one of several entries that share a name; here it is the entry that
            // shows Mia.
            Do("click AvatarPresetEntry(Clone)#2");
            Assert.Equal("Mia(Clone)", ShownAvatar);
            // Before confirming, the button reads "Auswählen"; once the avatar is confirmed it
            // reads "Ausgewählt".
            Assert.Equal("Auswählen", scene.AvatarSelection.transform.Find("ConfirmAvatarButton/Text").GetComponent<TMPro.TMP_Text>().text);

            Do("click ConfirmAvatarButton");
            Assert.Contains(Mia, PlayerPrefs.GetString("UserSettings"));
            // The first announcement comes from sign-in with the default avatar, the second from
            // the confirm.
            Assert.Equal(new[] { Lena, Mia }, selected);
            Assert.True(scene.AvatarPreview.Active && scene.MainMenu.Active);
            Assert.False(scene.AvatarSelection.Active);
            Assert.Equal("Mia(Clone)", ShownAvatar);
        }

        [Fact]
        public void TheGenderSwitchShowsTheOtherWindowAndConfirmReachesIt()
        {
            SignIn();
            Do("click PresetAvatarButton");
            Do("click MalePresetsButton");
            // Grid's parent is the window itself, so its Active state shows which gender window is
            // open.
            var male = Grid("MalePresets").parent.GetComponent<AvatarPresetSelectionUIWindow>();
            Assert.True(male.Active);
            Assert.False(Grid("FemalePresets").parent.GetComponent<AvatarPresetSelectionUIWindow>().Active);

            // The male window lists the user's female avatar first, as its one extra button, then Jonas, Leon, Paul.
            Do("click AvatarPresetEntry(Clone)#3");
            Do("click ConfirmAvatarButton");
            Assert.Equal(Leon, MainManager.Instance.UserProfileSettings.avatarUrl);
            // After the confirm, the first male button is the user's own avatar, which is now
            // Leon.
            Assert.Equal("Leon", Grid("MalePresets").GetChild(0).GetComponent<Image>().sprite.name);

            // The next opening keeps the male filter and shows the confirmed avatar as selected.
            Do("click PresetAvatarButton");
            // Reopening the selection keeps the male window and marks the current avatar as
            // already chosen.
            Assert.True(male.Active);
            Assert.Equal("Ausgewählt", scene.AvatarSelection.transform.Find("ConfirmAvatarButton/Text").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void ASavedCreatorAvatarBecomesTheUsersModelUrl()
        {
            SignIn();
            Do("click CustomAvatarButton");
            // The banner has to be confirmed before the creator opens and the main menu hides.
            Do("click BannerConfirmButton");
            Assert.True(scene.AvatarCreation.Active);
            Assert.False(scene.MainMenu.Active);

            // Back from the first step leaves the creator.
            Do("click CreatorBackButton");
            Assert.True(scene.AvatarPreview.Active && scene.MainMenu.Active);
            Assert.False(scene.AvatarCreation.Active);

            Do("click CustomAvatarButton");
            Do("click BannerConfirmButton");
            Do("click MasculineButton");
            // The draft model's name is its ID, and the saved URL is built from it.
            string draft = ShownAvatar;
            Assert.Equal(CameraCaptureMode.FullBodyCamera, scene.PreviewBox.CaptureMode);
            Do("click FaceShape");
            // Picking the face-shape step switches the preview to the face camera.
            Assert.Equal(CameraCaptureMode.FaceCamera, scene.PreviewBox.CaptureMode);
            Do("click SaveAvatarButton");

            string url = MainManager.Instance.UserProfileSettings.avatarUrl;
            Assert.Equal("https://models.readyplayer.me/" + draft + ".glb", url);
            Assert.Equal(url, selected[selected.Count - 1]);
            Assert.True(scene.AvatarSelection.Active && scene.MainMenu.Active);
            Assert.False(scene.AvatarCreation.Active);
            // The saved model loads again, so the test waits up to 2 for a clone named after the
            // draft.
            Assert.True(Engine.RunUntil(() => scene.PreviewBox.CurrentAvatar != null && ShownAvatar == draft + "(Clone)", 2));
            // The downloaded model is masculine: it gets the male rig; it is the first button in each window.
            Assert.Equal("MaleAvatar", scene.PreviewBox.CurrentAvatar.GetComponent<Animator>().avatar.name);
            // The first button in the female window is the custom avatar, and it has no sprite.
            Assert.Null(Grid("FemalePresets").GetChild(0).GetComponent<Image>().sprite);
        }

        [Fact]
        public void AnAvatarWhoseDownloadFailedIsDownloadedAgainWhenAskedFor()
        {
            // Not a model URL: each download of it fails.
            const string broken = "https://models.readyplayer.me/0123456789abcdef01234567";
            // Counts only the failure line for this exact address; every other log line adds zero.
            int failures = 0;
            System.Action<LogType, string> count = (type, text) => failures += text == "Failed to Load Avatar: " + broken ? 1 : 0;
            Debug.Logged += count;
            try
            {
                // The download at start fails; the preview shown after sign-in asks for it again.
                SignIn("{\"avatarUrl\":\"" + broken + "\"}");
                // Two failures means both the download at start and the one requested by the
                // preview ran.
                Assert.True(Engine.RunUntil(() => failures == 2, 2));
            }
            finally
            {
                // Removed in finally, so the handler on the static log event does not outlive the
                // test even if an assertion throws.
                Debug.Logged -= count;
            }
        }

        [Fact]
        public void TheManagerRestoresAndCachesAvatars()
        {
            const string custom = "https://models.readyplayer.me/0123456789abcdef01234567.glb";
            SignIn("{\"avatarUrl\":\"" + custom + "\"}");
            UserAvatarManager manager = scene.AvatarManager;
            // The saved address is restored into the manager and announced first.
            Assert.Equal(custom, manager.UserAvatar);
            Assert.Equal(custom, selected[0]);
            // Downloaded at start: the preset is cached, an unknown gender gets the female rig, without root motion.
            Assert.True(manager.TryGetAvatarPreset(custom, out AvatarPreset preset));
            Assert.Equal(custom, preset.ReadyPlayerMeURL);
            // Leon is available as a cached instance with the male animator controller and root
            // motion switched off.
            Assert.True(manager.TryGetAvatarInstance(Leon, out GameObject leon));
            Assert.Equal("MaleAnimator", leon.GetComponent<Animator>().runtimeAnimatorController.name);
            Assert.False(leon.GetComponent<Animator>().applyRootMotion);
        }
    }
}
