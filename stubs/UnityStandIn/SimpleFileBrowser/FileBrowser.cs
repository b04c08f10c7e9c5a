// Stand-in of SimpleFileBrowser: the load dialog as a coroutine. The answer is what the host queued (the console
// player's pick command); with none queued, or with a file where a folder is asked or the other way round, the
// dialog is cancelled.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;

namespace SimpleFileBrowser
{
    public static partial class FileBrowser
    {
        public enum PickMode
        {
            Files,
            Folders
        }

        static readonly Queue<string[]> s_answers = new Queue<string[]>();

        static FileBrowser()
        {
            Engine.OnReset += s_answers.Clear;
        }

        /// <summary>Whether the last dialog ended with a choice.</summary>
        public static bool Success { get; private set; }

        /// <summary>The paths chosen in the last dialog; null if it was cancelled.</summary>
        public static string[] Result { get; private set; }

        /// <summary>Host API: the next dialog answers with these paths.</summary>
        public static void QueueAnswer(params string[] paths)
        {
            s_answers.Enqueue(paths);
        }

        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection = false, string initialPath = null,
            string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            Success = false;
            Result = null;
            yield return null;
            if (s_answers.Count > 0)
            {
                Result = s_answers.Dequeue();
                Success = Result != null && Result.Length > 0
                    && Result.All(p => pickMode == PickMode.Folders ? Directory.Exists(p) : File.Exists(p));
                Result = Success ? Result : null;
            }
            Debug.Log("[FileBrowser] " + title + ": " + (Success ? string.Join(", ", Result) : "cancelled"));
        }
    }
}
