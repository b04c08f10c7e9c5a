// Stand-in of Unity's UnityEngine.SceneManagement: one scene is active at a time; loading only renames it and logs (the start builds scenes in code).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static partial class SceneManager
    {
        static Scene s_active = new Scene("Main", 0);

        public static Scene GetActiveScene() => s_active;

        /// <summary>
        /// mode is ignored, so even Additive replaces the active scene here, while Unity keeps the
        /// current active scene when it adds one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.Log("SceneManager.LoadScene(\"" + sceneName + "\"): the stand-in has no scene files; the active scene is renamed only.");
            s_active = new Scene(sceneName, -1);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.Log("SceneManager.LoadScene(" + sceneBuildIndex + "): the stand-in has no scene files; the active scene is renamed only.");
            s_active = new Scene("Scene " + sceneBuildIndex, sceneBuildIndex);
        }
    }
}
