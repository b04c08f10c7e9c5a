/*
 * Builds the screenshot window on the canvas and wires the controller's serialized fields by name
 * through Set, using a canvas group, four buttons and a tooltip built beside it; the finished
 * window then goes to ScreenshotWindow.
 */
using _Miveno.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    public partial class RoomScene
    {
        /// <summary>
        /// The screenshot window the HUD opens: choose a folder, take a shot, close; a tooltip says
        /// where the picture went.
        /// </summary>
        void BuildScreenshot()
        {
            var window = Add<ScreenshotController>("ScreenshotWindow", Canvas);
            Set(window, "ScrCanvasGroup", window.GetComponent<CanvasGroup>());
            Text("Title", window.transform, "Screenshot");
            Set(window, "directoryButton", Button("DirectoryButton", window.transform, "Ordner wählen"));
            Set(window, "screenshotButton", Button("TakeScreenshotButton", window.transform, "Aufnehmen"));
            Set(window, "closeButton", Button("BackButton", window.transform, "Zurück"));
            Set(window, "globalCloseButton", Button("ScreenshotCloseButton", window.transform, "Schließen"));
            // The tooltip is parented to the canvas rather than the window, so it is a sibling of
            // the window, not one of its children.
            var tooltip = Add<UITooltip>("ScreenshotTooltip", Canvas);
            tooltip.value = Text("Text", tooltip.transform, "");
            Set(window, "screenshotFeedbackTooltip", tooltip);
            // One text object serves as both the tooltip's value and the controller's feedback
            // text.
            Set(window, "screenshotTakenTextGUI", tooltip.value);
            ScreenshotWindow = window;
        }
    }
}
