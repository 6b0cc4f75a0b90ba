/*
 * Runs the dice game screen. On Start it builds a gameplay logic object that matches the persisted
 * game type (local, online or replay) and subscribes view handlers to its events. For online games
 * it also subscribes to presence, quit, connection and chat events. Button and pointer handlers
 * pass player actions (roll, end turn, pick a die, quit, forfeit, chat) to the logic, which
 * answers through events. Those events redraw the player cards, buttons, dice, info text, crowns
 * and game-over panel, with RefreshUI as the main redraw. A roll spins the chosen dice for 1.75
 * seconds before the result is shown, and OnDestroy removes the handlers and disposes the logic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Logic.Gameplay;
using RentaBex.PlayReal.Samples.UI.Game;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using RentaBex.PlayReal.Samples.Logic;
using UnityEngine.EventSystems;
using RentaBex.Common.Plugin.UI;

namespace RentaBex.PlayReal.Samples.Views
{
	public class GameView : MonoBehaviour
	{
        /// <summary>
        /// Groups the scene references assigned in the inspector; being Serializable lets Unity
        /// show it as one nested block on the component.
        /// </summary>
        [System.Serializable]
        public class UI
        {
            /// <summary>
            /// Indexed by a seat's LocalId minus one throughout the view, so LocalId 2 uses
            /// UserItems[1]; there must be one entry per possible LocalId.
            /// </summary>
            public List<UserItem> UserItems;
            
            public Button RollDiceButton;
            public Button EndTurnButton;

            /// <summary>
            /// RefreshUI and RollDiceAnimationAsync read the first three entries by position, so at
            /// least three dice must be assigned.
            /// </summary>
            public List<Die> Dice;

            public Popup PopupQuit;
            public InfoPanel InfoPanel;
            public Popup PopupConnectionError;

            [Header("GameOver")]
            public Text GameOverText;
            public Transform GameOverPanel;

            [Header("Chat")]
            public Animator AnimatorChat;
            public ScrollRect ChatItemsParent;
            public InputField ChatInputField;
            public Button ChatButton;
        }

        /// <summary>
        /// Instantiated once per incoming chat entry in AddChatItem.
        /// </summary>
        public ChatItem ChatItemPrefab;

        public UI ui;

        /// <summary>
        /// Assigned in Init to one of the three logic subclasses; every handler and button method
        /// reads it, so none of them can run before Start.
        /// </summary>
        private GameplayLogicBase _gameplayLogic;
        /// <summary>
        /// Created only for online games; in other modes the chat button is hidden so this stays
        /// unset.
        /// </summary>
        private ChatLogic _chatLogic;

        /// <summary>
        /// A die showing value v is turned to element v-1, so value 4 uses DiceFaceUpRotation[3];
        /// there must be one entry for each value the logic can report.
        /// </summary>
        public List<Vector3> DiceFaceUpRotation = new List<Vector3>();

        private void Start()
        {
            Init();
        }

        private void Init()
        {
            // The game type chosen before this scene decides which logic drives it; the online
            // logic also gets the server connection.
            switch (PlayRealManager.Instance.Persistence.GameType)
            {
                case GameType.LOCAL:
                    _gameplayLogic = new LocalGameplayLogic(PlayRealManager.Instance.Persistence, ui.Dice);
                    break;
                case GameType.ONLINE:
                    _gameplayLogic = new DistantGameplayLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence, ui.Dice);
                    break;
                case GameType.REPLAY:
                    _gameplayLogic = new ReplayGameplayLogic(PlayRealManager.Instance.Persistence, ui.Dice);
                    break;
            }

            _gameplayLogic.LogEnabled = PlayRealManager.Instance.LogLogicEnabled;

            // All handlers are attached before _gameplayLogic.Init runs at the end of this method,
            // so events raised during Init already reach the view.
            _gameplayLogic.LocalPlayerTurnEvent += GameplayLogic_LocalPlayerTurnEvent;
            _gameplayLogic.OtherPlayerTurnEvent += GameplayLogic_OtherPlayerTurnEvent;
            _gameplayLogic.RoundEndedEvent += GameplayLogic_RoundEndedEvent;
            _gameplayLogic.GameOutcomeEvent += GameplayLogic_GameOutcomeEvent;
            _gameplayLogic.DiePickedIndexEvent += GameplayLogic_DicePickedIndexEvent;
            _gameplayLogic.RollDiceAnimationEvent += GameplayLogic_RollDiceAnimationEvent;

            // The casts hold because the ONLINE case above created a DistantGameplayLogic.
            if (PlayRealManager.Instance.Persistence.GameType == GameType.ONLINE)
            {
                ((DistantGameplayLogic)_gameplayLogic).PlayerPresenceUpdatedEvent += GameplayLogic_PlayerPresenceUpdatedEvent;
                ((DistantGameplayLogic)_gameplayLogic).RefreshGameStatusEvent += GameplayLogic_RefreshGameStatusEvent;
                ((DistantGameplayLogic)_gameplayLogic).GameAbortedEvent += GameplayLogic_GameAbortedEvent;
                ((DistantGameplayLogic)_gameplayLogic).OtherPlayerQuitGameEvent += GameplayLogic_PlayerQuitGameEvent;
                ((DistantGameplayLogic)_gameplayLogic).LocalPlayerQuitGameEvent += GameplayLogic_LocalPlayerQuitGameEvent;
                ((DistantGameplayLogic)_gameplayLogic).PlayerJoinGameEvent += GameplayLogic_PlayerJoinGameEvent;
                ((DistantGameplayLogic)_gameplayLogic).DisconnectedFromServerEvent += GameplayLogic_DisconnectedFromServerEvent;
                ((DistantGameplayLogic)_gameplayLogic).ReconnectedToServerEvent += GameplayLogic_ReconnectedToServerEvent;
                ((DistantGameplayLogic)_gameplayLogic).CantReconnectToServerEvent += GameplayLogic_CantReconnectToServerEvent;

                // Chat is subscribed before its Init so entries delivered during that call are
                // shown.
                _chatLogic = new ChatLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
                _chatLogic.ClientChatEvent += ChatLogic_ClientChatEvent;
                _chatLogic.Init();
            }
            else
            {
                ui.ChatButton.gameObject.SetActive(false);
            }
            _gameplayLogic.Init();
        }

        /// <summary>
        /// Starts the spin here for the local roll; rolls from other sources start the same
        /// coroutine through RollDiceAnimationEvent.
        /// </summary>
        public void RollDice()
        {
            HideText();
            _gameplayLogic.RollSelectedDice();
            StartCoroutine(RollDiceAnimationAsync());
        }

        /// <summary>
        /// The button is disabled at once so a second click cannot send another end of turn before
        /// the logic answers; RefreshUI enables it again on a later local turn.
        /// </summary>
        public void EndTurn()
        {
            HideText();
            ui.EndTurnButton.interactable = false;
            _gameplayLogic.EndOfTurn();
        }

        /// <summary>
        /// Only asks the logic to flip the die's selection; the die's look changes later, when the
        /// logic raises DiePickedIndexEvent.
        /// </summary>
        public void Dice_PointerClicked(BaseEventData eventData)
        {
            Die die = ((PointerEventData)eventData).rawPointerPress.GetComponent<Die>();
            _gameplayLogic.TryChangeDiceSelection(die.Index, !die.Selected);
        }

        /// <summary>
        /// The popup's first button is forfeit and the second is leave. Offline games show leave
        /// only, online oneway games show both, and other online modes show forfeit only.
        /// </summary>
        public void ShowPopupQuit()
        {
            Button forfeitButton = ui.PopupQuit.ui.Buttons[0];
            Button leaveButton = ui.PopupQuit.ui.Buttons[1];

            string text = string.Empty;

            if (PlayRealManager.Instance.Persistence.GameType != GameType.ONLINE)
            {
                forfeitButton.gameObject.SetActive(false);
                leaveButton.gameObject.SetActive(true);
                text = "Are you sure you want to quit?";
            }
            else if (PlayRealManager.Instance.Persistence.CurrentGameDetails.configuration.game_mode == GameConfiguration.GameMode.oneway)
            {
                forfeitButton.gameObject.SetActive(true);
                leaveButton.gameObject.SetActive(true);
                text = "Do you want to leave or to forfeit?";
            }
            else
            {
                forfeitButton.gameObject.SetActive(true);
                leaveButton.gameObject.SetActive(false);
                text = "Are you sure you want to forfeit?";
            }

            ui.PopupQuit.Show("QUIT", text); 
        }

        public void ShowMainMenuView()
        {
            _gameplayLogic.ShowMainMenuView();
        }

        public void ShowLobbyView()
        {
            _gameplayLogic.ShowLobbyView();
        }

        /// <summary>
        /// Casts to the online logic; ShowPopupQuit shows the forfeit button only for online games.
        /// </summary>
        public void Forfeit()
        {
            ((DistantGameplayLogic)_gameplayLogic).Forfeit();
            ui.PopupQuit.Hide();
        }

        public void LeaveGame()
        {
            _gameplayLogic.LeaveGame();
        }

        public void ToggleChat()
        {
            // Flips the animator's "Unfold" flag, so each call opens or closes the chat panel.
            bool isUnfold = ui.AnimatorChat.GetBool("Unfold");
            ui.AnimatorChat.SetBool("Unfold", !isUnfold);
        }

        public void ChatInput_OnEndEdit(string value)
        {
            // Reads the field's own text rather than the argument; empty text sends nothing.
            if (string.IsNullOrEmpty(ui.ChatInputField.text))
                return;

            _chatLogic.SendChatToCurrentGame(ui.ChatInputField.text);

            // Clearing and refocusing the field lets the player type the next message without
            // clicking it again.
            ui.ChatInputField.text = string.Empty;
            ui.ChatInputField.Select();
            ui.ChatInputField.ActivateInputField();
        }

        private void RefreshDiceSelectionAnimation(Die die)
        {
            die.Animator.SetBool("Selected", die.Selected);
            
            // Checks only whether some die is selected; RefreshUI also requires CanRollDice before
            // enabling this button.
            ui.RollDiceButton.interactable = ui.Dice.Exists(d => d.Selected);
        }

        /// <summary>
        /// Spins the selected dice toward their new values, waits, then redraws and announces the
        /// result. Dice are chosen by position among the first three, but the new values are looked
        /// up by each die's Index.
        /// </summary>
        private IEnumerator RollDiceAnimationAsync()
        {
            List<int> dicesToRoll = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                if (ui.Dice[i].Selected)
                    dicesToRoll.Add(ui.Dice[i].Index);
            }

            // Read after the roll has been requested, so these are the new values the spin ends
            // on.
            List<int> lastDiceValues = _gameplayLogic.GetLastDiceValues(-1);

            foreach (int index in dicesToRoll)
            {
                Die d = ui.Dice.Find(die => die.Index == index);
                // Each rolled die is deselected through the logic before it spins, so it is
                // unselected for the next reroll choice.
                _gameplayLogic.ChangeDiceSelection(d.Index, false);
                d.AutoRotation.StartAutoritation(1, DiceFaceUpRotation[lastDiceValues[index] - 1]);
            }
            // Both buttons stay disabled while the dice spin; RefreshUI after the wait sets them
            // again from the game state.
            ui.RollDiceButton.interactable = false;
            ui.EndTurnButton.interactable = false;
            
            // The wait covers the spin, so sums and prompts appear only once the dice settle.
            yield return new WaitForSeconds(1.75f);

            RefreshUI();

            ShowDiceSum();

            // A prompt is shown only on a live local turn, never in replays; its wording depends
            // on whether another roll is allowed.
            if (_gameplayLogic.CurrentPlayer is LocalPlayerSeat && !(_gameplayLogic is ReplayGameplayLogic))
            {
                if (_gameplayLogic.CanRollDice())
                {
                    ShowText("Pick dice and reroll them or end your turn", false);
                }
                else
                {
                    ShowText("End your turn", false);
                }
            }
        }

        private void ShowDiceSum()
        {
            // A sum of -1 leaves the current player's card sum blank, but the message below still
            // prints the number.
            int sum = _gameplayLogic.GetLastDiceSum(-1);
            UserItem userItem = ui.UserItems[_gameplayLogic.CurrentPlayer.LocalId - 1];
            userItem.ui.Sum.text = sum == -1 ? string.Empty : sum.ToString();

            if (_gameplayLogic.CurrentPlayer is LocalPlayerSeat)
            {
                ShowText($"You have {sum} pts");
            }
            else
            {
                ShowText($"{_gameplayLogic.CurrentPlayer.Name} has {sum} pts");
            }
        }

        /// <summary>
        /// The flag is passed to the info panel; calls here use false for prompts that ask the
        /// player to act.
        /// </summary>
        private void ShowText(string text, bool showOnly1Second = true)
        {
            ui.InfoPanel.AddTooltip(text, showOnly1Second);
        }

        private void HideText()
        {
            ui.InfoPanel.Hide();
        }

        private void ShowGameOver(string text)
        {
            ui.GameOverPanel.gameObject.SetActive(true);
            ui.GameOverText.text = text;
        }

        /// <summary>
        /// Redraws every seat's card, the turn buttons and the dice faces from the logic's current
        /// state; most events end by calling it.
        /// </summary>
        private void RefreshUI()
        {
            foreach (IPlayerSeat playerSeat in _gameplayLogic.PlayersSeats)
            {
                bool isCurrentPlayer = playerSeat.LocalId == _gameplayLogic.CurrentPlayer.LocalId;
                UserItem userItem = ui.UserItems[playerSeat.LocalId - 1];
                // Stays null for seats that are not distant players, so their cards get no online
                // state.
                bool? online = null;
                if (playerSeat is DistantPlayerSeat)
                {
                    online = ((DistantPlayerSeat)playerSeat).Online;
                }
                // A card is initialized only while its object is inactive; later calls just
                // refresh it.
                if (!userItem.gameObject.activeSelf)
                {
                    userItem.Init(playerSeat, online);
                }
                userItem.Refresh(isCurrentPlayer, online);
                // Shows 0 until a game state exists; after that a sum of -1 blanks the text.
                int sum = _gameplayLogic.GameState == null ? 0 : _gameplayLogic.GetLastDiceSum(playerSeat.LocalId);
                userItem.ui.UserName.text = playerSeat.Name;
                userItem.ui.Sum.text = sum == -1 ? string.Empty : sum.ToString();
            }

            // Roll and end-turn buttons are visible only during a local player's turn outside
            // replays.
            bool isLocalPlayerTurn = _gameplayLogic.CurrentPlayer is LocalPlayerSeat && !(_gameplayLogic is ReplayGameplayLogic);

            ui.RollDiceButton.gameObject.SetActive(isLocalPlayerTurn);
            ui.EndTurnButton.gameObject.SetActive(isLocalPlayerTurn);

            if (isLocalPlayerTurn)
            {
                ui.RollDiceButton.interactable = _gameplayLogic.CanRollDice() && ui.Dice.Exists(d => d.Selected);
                // End turn stays disabled until the player has made their first roll of the turn.
                ui.EndTurnButton.interactable = !_gameplayLogic.IsFirtDiceRoll();
            }

            // Turns each die straight to its last value; values of 0 or less are skipped, so those
            // dice keep their current rotation.
            List<int> lastDiceValues = _gameplayLogic.GetLastDiceValues(-1);
            if (lastDiceValues != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (lastDiceValues[i] > 0)
                    {
                        ui.Dice[i].AutoRotation.StartAutoritation(0, DiceFaceUpRotation[lastDiceValues[i] - 1]);
                    }
                }
            }
        }

        public void AddChatItem(ChatEntry chatEntry)
        {
            // In a ScrollRect, 0 is the bottom, so the view follows new messages only when the
            // player is already within 1% of the bottom.
            bool autoScroll = ui.ChatItemsParent.verticalNormalizedPosition < 0.01f;

            ChatItem chatItem = Instantiate(ChatItemPrefab);
            chatItem.Init(chatEntry, ui.ChatItemsParent.content);

            if (autoScroll)
            {
                // Forcing a canvas update first makes the content include the new item, so
                // scrolling to 0 lands below it.
                Canvas.ForceUpdateCanvases();
                ui.ChatItemsParent.verticalNormalizedPosition = 0f;
            }
        }

        #region Events

        /// <summary>
        /// Runs once the logic has applied a selection change; the die's animation and the roll
        /// button follow the new state.
        /// </summary>
        private void GameplayLogic_DicePickedIndexEvent(int index)
        {
            Die die = ui.Dice.Find(d => d.Index == index);
            RefreshDiceSelectionAnimation(die);
        }

        private void GameplayLogic_RollDiceAnimationEvent()
        {
            StartCoroutine(RollDiceAnimationAsync());
        }

		private void GameplayLogic_LocalPlayerTurnEvent(IPlayerSeat playerSeat)
		{
			ShowText("It's your turn. Please roll the dice", false);
			RefreshUI();
		}

		private void GameplayLogic_OtherPlayerTurnEvent(IPlayerSeat playerSeat)
		{
            ShowText(playerSeat.Name + "'s turn");
			RefreshUI();
		}

		/// <summary>
		/// Crown index is the winner's score minus one, so a player whose score becomes 2 lights
		/// AnimatorCrowns[1]. Names end with line breaks, giving "A\r\nB\r\nwin the round".
		/// </summary>
		private void GameplayLogic_RoundEndedEvent(List<IPlayerSeat> winners)
		{
			string names = string.Empty;
			foreach (IPlayerSeat player in winners)
			{
                names += player.Name + "\r\n";
                UserItem userItem = ui.UserItems[player.LocalId - 1];
                int round = _gameplayLogic.GetScore(player.LocalId, null);
                userItem.ui.AnimatorCrowns[round - 1].SetTrigger("Active");
            }
            ShowText(string.Format("{0}win the round", names));
            RefreshUI();
        }

		private void GameplayLogic_GameOutcomeEvent(List<IPlayerSeat> winners)
		{
            // Redraws before the game-over panel so final sums are visible behind it.
            RefreshUI();
            string names = string.Empty;
			foreach (IPlayerSeat player in winners)
			{
                // Each name is preceded by a line break, so every winner sits on its own line
                // after "Winner : ".
                names += "\r\n" + player.Name;
            }
            ShowGameOver("Winner : " + names);
        }

        #region GameplayLogic_DistantGameplayLogic

		/// <summary>
		/// Presence changes only need a redraw, which updates each distant card's online state.
		/// </summary>
		private void GameplayLogic_PlayerPresenceUpdatedEvent()
		{
			RefreshUI();
		}

		private void GameplayLogic_RefreshGameStatusEvent(StatusReport statusReport)
		{
			RefreshUI();
		}

		private void GameplayLogic_GameAbortedEvent(GameAbortedRequest gameAbortedRequest)
		{
			ShowGameOver("Game aborted");
		}

		private void GameplayLogic_PlayerQuitGameEvent(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus)
		{
            ShowText(string.Format("{0} leave the game\r\nand is replaced by a bot", playerSeat.Name));
        }

        private void GameplayLogic_LocalPlayerQuitGameEvent(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus)
		{
			// Each quit reason has its own game-over message; any other status shows nothing.
			switch (playerStatus)
			{
				case PlayerTimeoutRequest.PlayerStatus.timedout:
					ShowGameOver("You timed out");
					break;
				case PlayerTimeoutRequest.PlayerStatus.forfeit:
					ShowGameOver("You forfeited");
					break;
				case PlayerTimeoutRequest.PlayerStatus.quit:
					ShowGameOver("You left");
					break;
				case PlayerTimeoutRequest.PlayerStatus.replaced:
					ShowGameOver("You are replaced by a robot");
					break;
				default:
					break;
			}
		}

		private void GameplayLogic_PlayerJoinGameEvent(IPlayerSeat playerSeat)
		{
			ShowText(string.Format("{0} join the game", playerSeat.Name));
		}

        #endregion

        #region ChatLogic

        private void ChatLogic_ClientChatEvent(ChatEntry chatEntry)
        {
            AddChatItem(chatEntry);
        }

		#endregion
		
        #region ServerConnection

		/// <summary>
		/// The popup stays up until the reconnect event hides it or the failed-reconnect event
		/// replaces its text.
		/// </summary>
		private void GameplayLogic_DisconnectedFromServerEvent()
		{
			ui.PopupConnectionError.Show("CONNECTION ERROR", "The connection to the server is lost. Attempting to reconnect automatically.\r\n\r\nPress the Leave button to return to the main menu or wait until the connection is established");
		}

		private void GameplayLogic_ReconnectedToServerEvent()
		{
			ui.PopupConnectionError.Hide();
		}

		private void GameplayLogic_CantReconnectToServerEvent()
		{
			ui.PopupConnectionError.Show("CONNECTION ERROR", "Can't reconnect to the server.\r\n\r\nPlease press the Leave button to return to the main menu");
		}

        #endregion

        #endregion

        /// <summary>
        /// Removes the same handlers Init added; the online ones and the chat handler are removed
        /// only when the logic is the distant type, which is the only case where chat was created.
        /// </summary>
        private void OnDestroy()
        {
            _gameplayLogic.LocalPlayerTurnEvent -= GameplayLogic_LocalPlayerTurnEvent;
            _gameplayLogic.OtherPlayerTurnEvent -= GameplayLogic_OtherPlayerTurnEvent;
            _gameplayLogic.DiePickedIndexEvent -= GameplayLogic_DicePickedIndexEvent;
            _gameplayLogic.RoundEndedEvent -= GameplayLogic_RoundEndedEvent;
            _gameplayLogic.GameOutcomeEvent -= GameplayLogic_GameOutcomeEvent;
            _gameplayLogic.RollDiceAnimationEvent -= GameplayLogic_RollDiceAnimationEvent;

            if (_gameplayLogic is DistantGameplayLogic)
            {
                ((DistantGameplayLogic)_gameplayLogic).PlayerPresenceUpdatedEvent -= GameplayLogic_PlayerPresenceUpdatedEvent;
                ((DistantGameplayLogic)_gameplayLogic).RefreshGameStatusEvent -= GameplayLogic_RefreshGameStatusEvent;
                ((DistantGameplayLogic)_gameplayLogic).GameAbortedEvent -= GameplayLogic_GameAbortedEvent;
                ((DistantGameplayLogic)_gameplayLogic).OtherPlayerQuitGameEvent -= GameplayLogic_PlayerQuitGameEvent;
                ((DistantGameplayLogic)_gameplayLogic).LocalPlayerQuitGameEvent -= GameplayLogic_LocalPlayerQuitGameEvent;
                ((DistantGameplayLogic)_gameplayLogic).PlayerJoinGameEvent -= GameplayLogic_PlayerJoinGameEvent;
                ((DistantGameplayLogic)_gameplayLogic).DisconnectedFromServerEvent -= GameplayLogic_DisconnectedFromServerEvent;
                ((DistantGameplayLogic)_gameplayLogic).ReconnectedToServerEvent -= GameplayLogic_ReconnectedToServerEvent;
                ((DistantGameplayLogic)_gameplayLogic).CantReconnectToServerEvent -= GameplayLogic_CantReconnectToServerEvent;

                _chatLogic.ClientChatEvent -= ChatLogic_ClientChatEvent;
            }

            // Dispose comes last, after every handler is removed.
            _gameplayLogic.Dispose();
        }
    }
}
