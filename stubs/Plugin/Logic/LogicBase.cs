// Stand-in for the game plugin's LogicBase: what every logic class shares.
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;

namespace RentaBex.PlayReal.Plugin.Logic
{
    /// <summary>Base of the logic classes: the server connection, the shared data and a log.</summary>
    public abstract class LogicBase
    {
        /// <summary>Keeps the connection (may be null offline) and the shared data.</summary>
        protected LogicBase(ServerConnection serverConnection, Persistence persistence)
        {
            this.ServerConnection = serverConnection;
            this.Persistence = persistence;
        }

        /// <summary>The connection to the game server.</summary>
        public ServerConnection ServerConnection { get; }

        /// <summary>The data shared across scenes.</summary>
        public Persistence Persistence { get; }

        /// <summary>Whether Log writes anything.</summary>
        public bool LogEnabled { get; set; }

        /// <summary>Writes the message to the engine's log when LogEnabled.</summary>
        public void Log(string message, LogType logType)
        {
            if (this.LogEnabled)
                Debug.Log($"[{logType}] {this.GetType().Name}: {message}");
        }
    }
}
