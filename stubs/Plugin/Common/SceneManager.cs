// Stand-in for the game plugin's SceneManager: a thin wrapper of the engine's scene loading.
namespace RentaBex.Common.Plugin.Manager.Scene
{
    /// <summary>Loads scenes through the engine and tells which one is shown.</summary>
    public static class SceneManager
    {
        /// <summary>Requests the load of the named scene (done by the engine at the end of the frame).</summary>
        public static void LoadScene(string name) => UnityEngine.SceneManagement.SceneManager.LoadScene(name);

        /// <summary>True when the named scene is the active one.</summary>
        public static bool IsCurrentScene(string name) => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name;
    }
}
