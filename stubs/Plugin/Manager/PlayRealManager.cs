// Stand-in for the game plugin's PlayRealManager: settings, shared data and the server connection.
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;

namespace RentaBex.PlayReal.Plugin.Manager
{
    /// <summary>Kept across scenes: holds the settings, the Persistence and the server connection.</summary>
    public class PlayRealManager : MonoBehaviour
    {
        /// <summary>The manager made last.</summary>
        public static PlayRealManager Instance { get; private set; }

        /// <summary>The server's host name.</summary>
        public string ServerHost = "localhost";

        /// <summary>The server's port.</summary>
        public int ServerPort = 5000;

        /// <summary>Whether the logic classes log.</summary>
        public bool LogLogicEnabled;

        private ServerConnection serverConnection;

        /// <summary>The data shared across scenes.</summary>
        public Persistence.Persistence Persistence { get; } = new Persistence.Persistence();

        /// <summary>The connection to ServerHost:ServerPort, made on first use.</summary>
        public ServerConnection ServerConnection => this.serverConnection ??= new ServerConnection(this.ServerHost, this.ServerPort);

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>Raises the messages received from the server on the main thread.</summary>
        private void Update()
        {
            this.serverConnection?.Update();
        }
    }
}
