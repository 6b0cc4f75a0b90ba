using RentaBex.Common.Plugin.Manager.Coroutine;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;

namespace Example;

/// <summary>The host's part: the objects kept across scenes, the scene builders and the first scene.</summary>
public static class Host
{
    /// <summary>
    /// Makes the managers (server host and port, logic logging), registers the builders of
    /// 1_MainMenu, 2_Lobby and 3_Game, and asks for 1_MainMenu (loaded at the end of the next
    /// frame). Saves go under saveDir.
    /// </summary>
    public static void Start(string host, int port, string saveDir, bool log)
    {
        EngineHost.PersistentDataPath = saveDir;
        GameObject managers = new GameObject("Managers");
        PlayRealManager manager = managers.AddComponent<PlayRealManager>();
        manager.ServerHost = host;
        manager.ServerPort = port;
        manager.LogLogicEnabled = log;
        managers.AddComponent<EventManager>();
        managers.AddComponent<CoroutineManager>();
        Object.DontDestroyOnLoad(managers);

        EngineHost.RegisterScene("1_MainMenu", MainMenuScene.Build);
        EngineHost.RegisterScene("2_Lobby", LobbyScene.Build);
        EngineHost.RegisterScene("3_Game", GameScene.Build);
        UnityEngine.SceneManagement.SceneManager.LoadScene("1_MainMenu");
    }
}
