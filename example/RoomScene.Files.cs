using _Miveno.Scripts.AssetLibrary;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's files from the server: the access manager with the shared browser linked files
    /// open in (the brainstorming browser, given a toolbar), the file list the library's
    /// Dokumente tab opens, with its row prefab and delete toggle, and the ray of normal mode reaching
    /// placed objects, as a linked one opens on a click.
    /// </summary>
    public partial class RoomScene
    {
        void BuildFiles()
        {
            var access = Thing("DatabaseFileAccessManager", Root.transform, Vector3.zero).AddComponent<DatabaseFileAccessManager>();
            var shared = Browsers.transform.Find("VuplexBrowserToBeShared/CanvasWebViewPrefab").GetComponent<CanvasWebViewPrefab>();
            Set(access, "webBrowser", shared);
            Toolbar(shared);

            var list = Canvas.Find("DatabaseFileList").GetComponent<DatabaseFileListUI>();
            Set(list, "fileListContent", Node("Files", list.transform).transform);
            Set(list, "deleteFileAssignmentToggle", WithLabel(Add<Toggle>("DeleteFileAssignmentToggle", list.transform), "Verknüpfung entfernen"));
            Set(list, "databaseFilePrefab", FileRow(Prefabs));
        }

        /// <summary>The row prefab: its button on a black background, id, name and extension, and the hidden warning of an unsupported type.</summary>
        static DatabaseFile FileRow(Transform prefabs)
        {
            Button button = Add<Button>("DatabaseFileRow", prefabs);
            Image background = button.gameObject.AddComponent<Image>();
            background.color = Color.black;
            DatabaseFile row = button.gameObject.AddComponent<DatabaseFile>();
            Set(row, "dbFileButton", button);
            Set(row, "background", background);
            Set(row, "UIId", Text("Id", row.transform, ""));
            Set(row, "UIFileName", Text("Name", row.transform, ""));
            Set(row, "UIFileExtension", Text("Extension", row.transform, ""));
            var warning = Text("Warning", row.transform, "Videos werden nicht unterstützt");
            warning.gameObject.SetActive(false);
            Set(row, "UIFileExtensionWarning", warning);
            Set(row, "blackColor", Color.black);
            Set(row, "whiteColor", Color.white);
            Set(row, "UnsupportedTypeColor", Color.red);
            return row;
        }
    }
}
