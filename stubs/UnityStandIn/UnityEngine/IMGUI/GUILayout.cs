// Stand-in of Unity's immediate-mode GUILayout (UnityEngine): OnGUI is not called by the stand-in, so these draw nothing.
namespace UnityEngine
{
    public static partial class GUILayout
    {
        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }

        public static void Label(string text)
        {
        }
    }
}
