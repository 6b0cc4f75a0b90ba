using System;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Samples.Logic;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using com.zenmerix.async;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.Views
{
    /// <summary>
    /// Main menu screen. It connects to and disconnects from the server, signs in with the chosen
    /// PlayerToggle's login and the typed password, and opens the lobby once signed in.
    /// </summary>
    public class MainMenuView : MonoBehaviour
    {
        /// <summary>
        /// Scene references wired in the inspector. Each PlayerToggle's Login is set in the scene.
        /// </summary>
        [Serializable]
        public class UI
        {
            public Text StatusText;

            [Header("Buttons")]
            public Button ConnectButton;
            public Button DisconnectButton;
            public Button SignInButton;
            public Button LobbyButton;

            [Header("Sign in")]
            public List<PlayerToggle> PlayerToggles;
            public InputField PasswordInputField;
        }

        public UI ui;

        private MainMenuLogic _mainMenuLogic;
        private PlayerToggle _selectedPlayerToggle;
        private bool _isConnected;
        /// <summary>
        /// Name of the signed-in player, null while not signed in.
        /// </summary>
        private string _signedInPlayerName;
        private bool _isDestroyed;

        #region MonoBehaviour

        private void Start()
        {
            Init();
        }

        private void OnDestroy()
        {
            // Set before detaching, so events already queued for this view are ignored.
            _isDestroyed = true;
            // Destroyed before its Start ran (its scene was left at once): nothing to detach.
            if (_mainMenuLogic == null)
            {
                return;
            }
            _mainMenuLogic.ConnectedToServerEvent -= MainMenuLogic_ConnectedToServerEvent;
            _mainMenuLogic.DisconnectedFromServerEvent -= MainMenuLogic_DisconnectedFromServerEvent;
            _mainMenuLogic.AuthenticatedEvent -= MainMenuLogic_AuthenticatedEvent;
            _mainMenuLogic.Dispose();
        }

        #endregion

        #region Init

        private void Init()
        {
            _mainMenuLogic = new MainMenuLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
            _mainMenuLogic.LogEnabled = PlayRealManager.Instance.LogLogicEnabled;
            _mainMenuLogic.ConnectedToServerEvent += MainMenuLogic_ConnectedToServerEvent;
            _mainMenuLogic.DisconnectedFromServerEvent += MainMenuLogic_DisconnectedFromServerEvent;
            _mainMenuLogic.AuthenticatedEvent += MainMenuLogic_AuthenticatedEvent;
            _mainMenuLogic.Init();

            // Coming back from the lobby the connection is still open, so the menu starts in the
            // state the connection is in.
            ServerConnection.EConnectionState state = PlayRealManager.Instance.ServerConnection.ConnectionState;
            _isConnected = state >= ServerConnection.EConnectionState.Connected;
            if (state == ServerConnection.EConnectionState.Authenticated && PlayRealManager.Instance.Persistence.ConnectedPlayer != null)
            {
                _signedInPlayerName = PlayRealManager.Instance.Persistence.ConnectedPlayer.name;
                // The signed-in player's toggle shows as chosen again; switching it on selects it.
                PlayerToggle signedInToggle = ui.PlayerToggles.Find(pt => pt.Login == _signedInPlayerName);
                if (signedInToggle != null)
                {
                    signedInToggle.ui.Toggle.isOn = true;
                }
            }
            RefreshState();
        }

        /// <summary>
        /// Shows the disconnected, connected or signed-in state in the status text and buttons.
        /// </summary>
        private void RefreshState()
        {
            bool signedIn = _signedInPlayerName != null;
            if (!_isConnected)
            {
                ui.StatusText.text = "Disconnected";
            }
            else if (signedIn)
            {
                ui.StatusText.text = string.Format("Signed in as {0}", _signedInPlayerName);
            }
            else
            {
                ui.StatusText.text = "Connected";
            }
            ui.ConnectButton.interactable = !_isConnected;
            ui.DisconnectButton.interactable = _isConnected;
            // Signing in needs a chosen player.
            ui.SignInButton.interactable = _isConnected && !signedIn && _selectedPlayerToggle != null;
            ui.LobbyButton.interactable = signedIn;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Connect button.
        /// </summary>
        public void Connect()
        {
            _mainMenuLogic.Connect();
        }

        /// <summary>
        /// Disconnect button.
        /// </summary>
        public void Disconnect()
        {
            _mainMenuLogic.Disconnect();
        }

        /// <summary>
        /// Change handler of every PlayerToggle's Toggle: the toggle switched on is chosen.
        /// </summary>
        public void PlayerToggle_OnChanged(bool isOn)
        {
            // Switching a toggle off also raises this handler; only the switch-on is handled.
            if (!isOn)
            {
                return;
            }
            // The previous choice may still be on when a group switches it off after this call.
            PlayerToggle playerToggle = ui.PlayerToggles.Find(pt => pt.ui.Toggle.isOn && pt != _selectedPlayerToggle);
            if (playerToggle != null)
            {
                SelectPlayer(playerToggle);
            }
        }

        /// <summary>
        /// Chooses the player to sign in with: that toggle is selected, the others are deselected
        /// and switched off.
        /// </summary>
        public void SelectPlayer(PlayerToggle playerToggle)
        {
            _selectedPlayerToggle = playerToggle;
            foreach (PlayerToggle other in ui.PlayerToggles)
            {
                if (other == playerToggle)
                {
                    other.Select();
                }
                else
                {
                    // Switching off raises the change handler with false, which returns at once.
                    other.ui.Toggle.isOn = false;
                    other.Deselect();
                }
            }
            RefreshState();
        }

        /// <summary>
        /// Sign in button: signs in with the chosen toggle's login and the password field. A wrong
        /// password is only logged by the logic, so the menu stays connected.
        /// </summary>
        public void SignIn()
        {
            _mainMenuLogic.AuthenticateUser(_selectedPlayerToggle.Login, ui.PasswordInputField.text);
        }

        /// <summary>
        /// Lobby button.
        /// </summary>
        public void ShowLobby()
        {
            _mainMenuLogic.ShowLobbyView();
        }

        #endregion

        #region Callback from logic

        private void MainMenuLogic_ConnectedToServerEvent()
        {
            if (_isDestroyed)
            {
                return;
            }
            _isConnected = true;
            RefreshState();
        }

        private void MainMenuLogic_DisconnectedFromServerEvent()
        {
            if (_isDestroyed)
            {
                return;
            }
            _isConnected = false;
            _signedInPlayerName = null;
            RefreshState();
        }

        private void MainMenuLogic_AuthenticatedEvent(AsyncConnectedRequest asyncConnectedRequest)
        {
            if (_isDestroyed)
            {
                return;
            }
            _isConnected = true;
            _signedInPlayerName = asyncConnectedRequest.player.name;
            RefreshState();
        }

        #endregion
    }
}
