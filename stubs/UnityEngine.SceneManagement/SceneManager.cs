// Stand-in for UnityEngine.SceneManagement: a load happens at the end of the frame (see Engine), where
// everything not kept by DontDestroyOnLoad goes and the scene's builder, registered by the host, runs.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
