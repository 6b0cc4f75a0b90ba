// Stand-in for the engine's UnityEngine.SceneManagement: scene load requests (done at the end of the frame) and the active scene's name.
namespace UnityEngine.SceneManagement;

/// <summary>A loaded scene.</summary>
public struct Scene
{
    /// <summary>The scene's name.</summary>
    public string name { get; internal set; }
}

/// <summary>Scene loading.</summary>
public static class SceneManager
{
    /// <summary>Requests the load; at the end of the frame the scene's objects are destroyed and its builder runs.</summary>
    public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);

    /// <summary>The scene loaded last.</summary>
    public static Scene GetActiveScene() => new Scene { name = EngineHost.ActiveSceneName };
}
