/*
 * Connects the main menu to the server connection and re-raises the connection's events as its
 * own. Init subscribes four handlers to ServerConnection, and Dispose removes the same four. The
 * handlers do not call listeners directly: they pass the event to
 * EventManager.Instance.QueueEvent. A successful authentication first writes the session and
 * player into Persistence, then queues AuthenticatedEvent. Later calls to AuthenticateUser send
 * that stored session back to the server. Disconnect always produces a
 * DisconnectedFromServerEvent: it either goes through the server or, when there is no live
 * connection, raises the event itself.
 */
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.Common.Plugin.Manager.Scene;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix;
using com.zenmerix.async;
using System;
using System.Text;
using UnityEngine;
using com.zenmerix.game.push;

namespace RentaBex.PlayReal.Samples.Logic
{
    [Serializable]
    public class MainMenuLogic : LogicBase, IDisposable
    {
        /// <summary>
        /// Subscribe before calling Connect; the event is queued on EventManager, so listeners run
        /// when the queue is processed, not inside the connection's callback.
        /// </summary>
        public event Action ConnectedToServerEvent;
        public event Action DisconnectedFromServerEvent;
        public event Action<AsyncConnectedRequest> AuthenticatedEvent;

        public MainMenuLogic(ServerConnection serverConnection, Persistence persistence) :
            base(serverConnection, persistence)
        {
        }

        #region Init

        /// <summary>
        /// Must run once before Connect or AuthenticateUser to receive any events. Calling it twice
        /// adds each handler twice, so every event would be queued twice.
        /// </summary>
        public void Init()
        {
            ServerConnection.ConnectedToServerEvent += ServerConnection_ConnectedToServerEvent;
            ServerConnection.DisconnectedFromServerEvent += ServerConnection_DisconnectedFromServerEvent;
            ServerConnection.AsyncConnectedEvent += ServerConnection_AsyncConnectedEvent;
            ServerConnection.AsyncConnectionErrorEvent += ServerConnection_AsyncConnectionErrorEvent;
        }

        #endregion Init

        #region Connection

        public void Connect()
        {
            ServerConnection.Connect();
        }

        public void Disconnect()
        {
            // Depends on the declaration order of EConnectionState: Connected and every state
            // declared after it count as connected.
            if (ServerConnection.ConnectionState >= ServerConnection.EConnectionState.Connected)
            {
                ServerConnection.Disconnect();
            }
            else
            {
                // When not connected, nothing is sent to the server, but listeners still get a
                // DisconnectedFromServerEvent, so UI waiting on it is not left hanging.
                ServerConnection_DisconnectedFromServerEvent();
            }
        }

        public void AuthenticateUser(string login, string password)
        {
            // The token is the ASCII bytes of Unity's device identifier; ASCII encoding turns any
            // non-ASCII character into '?'. The device type passed is Iphone on every platform.
            // Persistence.Session is whatever the last AsyncConnected event stored.
            byte[] deviceToken = Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier);
            ServerConnection.AuthenticateUser(login, password, Persistence.Session, Devices.Type.Iphone, deviceToken);
        }

        #endregion Connection

        #region Scene manager

        public void ShowLobbyView()
        {
            // Unity loads scenes by name, so the scene "2_Lobby" must be in the build settings.
            SceneManager.LoadScene("2_Lobby");
        }

        #endregion Scene manager

        #region Server Connection Events

        private void ServerConnection_ConnectedToServerEvent()
        {
            // Skips queuing when no one is subscribed. The delegate value is captured at this
            // point, so a listener added after queuing is not called for this event.
            if (ConnectedToServerEvent != null)
            {
                EventManager.Instance.QueueEvent(ConnectedToServerEvent);
            }
        }

        private void ServerConnection_DisconnectedFromServerEvent()
        {
            if (DisconnectedFromServerEvent != null)
            {
                EventManager.Instance.QueueEvent(DisconnectedFromServerEvent);
            }
        }

        private void ServerConnection_AsyncConnectedEvent(AsyncConnectedRequest asyncConnectedRequest)
        {
            // Stored before the event is queued, so listeners that read Persistence see the new
            // session and player. The next AuthenticateUser call also sends this session.
            Persistence.Session = asyncConnectedRequest.session;
            Persistence.ConnectedPlayer = asyncConnectedRequest.player;

            if (AuthenticatedEvent != null)
            {
                EventManager.Instance.QueueEvent(AuthenticatedEvent, asyncConnectedRequest);
            }
        }

        private void ServerConnection_AsyncConnectionErrorEvent(AsyncConnectionErrorRequest asyncConnectionErrorRequest)
        {
            // Connection errors are only written to the log; no public event is raised, so the UI
            // gets no signal of the failure.
            Debug.Log(string.Format("User connection error : {0}", asyncConnectionErrorRequest.code));
        }

        #endregion Server Connection Events

        /// <summary>
        /// Removes exactly the handlers Init added. If Init never ran, each removal has no effect.
        /// </summary>
        public void Dispose()
        {
            ServerConnection.ConnectedToServerEvent -= ServerConnection_ConnectedToServerEvent;
            ServerConnection.DisconnectedFromServerEvent -= ServerConnection_DisconnectedFromServerEvent;
            ServerConnection.AsyncConnectedEvent -= ServerConnection_AsyncConnectedEvent;
            ServerConnection.AsyncConnectionErrorEvent -= ServerConnection_AsyncConnectionErrorEvent;
        }
    }
}
