/*
 * Drives screenshot mode from the HUD. Opening it sets ScreenShotMode, and Escape or Back returns
 * to Normal. A picture can only be taken after a folder is picked through the directory dialog. A
 * coroutine watches the HUD's CanvasGroup alpha in the frame the file appears, showing the HUD is
 * hidden only for the capture.
 */
using System;
using System.IO;
using _Miveno.Scripts.UI;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Screenshot mode from the HUD: open, pick a folder, take a picture without the UI, close.</summary>
    public class ScreenshotTests : RoomWorld
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string folder = TempFolder("miveno-shots-");

        private ScreenshotController Window => (ScreenshotController)Room.ScreenshotWindow;

        [Fact]
        public void OpeningSwitchesToScreenshotModeAndEscapeOrBackToNormal()
        {
            Do("click ScreenshotButton");
            Assert.True(Window.Active);
            Assert.Equal(GameState.ScreenShotMode, GameStateManager.Instance.CurrentState);

            Do("key Escape");
            Assert.False(Window.Active);
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);

            Do("click ScreenshotButton");
            Do("click BackButton");
            Assert.False(Window.Active);
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);
        }

        [Fact]
        public void AShotGoesIntoThePickedFolderWithTheHudHiddenOnlyForIt()
        {
            Do("click ScreenshotButton");
            // Before a folder is chosen, the take button cannot be clicked, and Do returns a
            // message saying so.
            Assert.StartsWith("cannot click", Do("click TakeScreenshotButton"));
            // Sets the path the next directory dialog returns. DirectoryButton then opens that
            // dialog.
            Do("pick " + folder);
            Do("click DirectoryButton");
            CanvasGroup hud = Room.Hud.GetComponent<CanvasGroup>();
            // -1 marks that the HUD was never read, so the check below fails if no file appeared.
            float hudAlphaAtShot = -1;
            Window.StartCoroutine(WatchHud(() => hudAlphaAtShot = hud.alpha));

            Do("click TakeScreenshotButton");

            string shot = Assert.Single(Directory.GetFiles(folder));
            // The name carries the time down to milliseconds, so a second shot right after the
            // first gets its own file.
            Assert.Matches(@"Screenshot_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d-\d{3}\.png$", shot);
            Assert.Equal(0f, hudAlphaAtShot);
            // The HUD goes back to full alpha after the capture.
            Assert.Equal(1f, hud.alpha);
            Assert.Contains("Screenshot unter " + folder + " gespeichert", ConsolePlayer.Show());
            // A second shot right after keeps the first.
            Do("click TakeScreenshotButton");
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void ACancelledDialogKeepsTheFolder()
        {
            Do("click ScreenshotButton");
            Do("pick " + folder);
            Do("click DirectoryButton");
            // No pick is queued for this second opening, so the dialog is cancelled and the folder
            // chosen before stays set.
            Do("click DirectoryButton");

            Do("click TakeScreenshotButton");
            Assert.Single(Directory.GetFiles(folder));
        }

        /// <summary>Reads the HUD at the frame the file appears.</summary>
        private System.Collections.IEnumerator WatchHud(Action read)
        {
            // Yielding null waits one frame, so the HUD is read in the first frame the file
            // exists.
            while (Directory.GetFiles(folder).Length == 0)
                yield return null;
            read();
        }
    }
}
