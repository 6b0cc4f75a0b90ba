using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Manager.Coroutine;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.Common.Plugin.Utils;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.Common.Plugin.Utils.Extensions;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Logic.Gameplay;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using RentaBex.PlayReal.Samples.Domain.Message;
using com.zenmerix.async;

namespace RentaBex.PlayReal.Samples.Logic.Gameplay
{
    /// <summary>
    /// Distant gameplay logic.
    /// </summary>
    [Serializable]
    public class DistantGameplayLogic : GameplayLogicBase, IDistantGameplayLogic<GameStateBase, Message>
    {
        #region EVENTS

        /// <summary>
        /// Happens when the player's presence is changed on the server
        /// </summary>
        public event Action PlayerPresenceUpdatedEvent;
        
        /// <summary>
        /// Happens when the game status is refreshed from the server.
        /// </summary>
        public event Action<StatusReport> RefreshGameStatusEvent;

        /// <summary>
        /// Happens when the game is aborted.
        /// </summary>
        public event Action<GameAbortedRequest> GameAbortedEvent;
        
        /// <summary>
        /// Happens when local player quit the game.
        /// </summary>
        public event Action<IPlayerSeat, PlayerTimeoutRequest.PlayerStatus> LocalPlayerQuitGameEvent;
        
        /// <summary>
        /// Happens when remote player quit the game.
        /// </summary>
        public event Action<IPlayerSeat, PlayerTimeoutRequest.PlayerStatus> OtherPlayerQuitGameEvent;
        
        /// <summary>
        /// Happens when a new player joins the game.
        /// </summary>
        public event Action<IPlayerSeat> PlayerJoinGameEvent;
        
        /// <summary>
        /// Happens when client is disconnected from server
        /// </summary>
        public event Action DisconnectedFromServerEvent;
        
        /// <summary>
        /// Happens when client is reconnected to the server
        /// </summary>
        public event Action ReconnectedToServerEvent;
        
        /// <summary>
        /// Happens when client cannot reconnect back to the server.
        /// </summary>
        public event Action CantReconnectToServerEvent;
        
        #endregion
        
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the component manage distant messages handling.
        /// </summary>
        public DistantGameplayComponent<GameStateBase, Message> DistantGameplayComponent { get; set; }

        /// <summary>
        /// Gets the players ids.
        /// </summary>
        public List<int> GetPlayersIds => PlayersSeats.ConvertAll(ps => ps.LocalId);

        /// <summary>
        /// Gets the players ids except current player.
        /// </summary>
        public List<int> GetPlayersIdsExceptCurrentPlayer =>
            PlayersSeats.FindAll(ps => !(ps is LocalPlayerSeat)).ConvertAll(ps => ps.LocalId);
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Initializes a new instance of the <see cref="DistantGameplayLogic"/> class.
        /// </summary>
        /// <param name="srvCnx">Server cnx.</param>
        /// <param name="persistence">Persistence.</param>
        /// <param name="dice">Dice.</param>
        public DistantGameplayLogic(ServerConnection srvCnx, Persistence persistence, List<Die> dice) : base(srvCnx, persistence, dice)
        {
            // The component is given this instance so it can pass server messages back to it.
            DistantGameplayComponent = new DistantGameplayComponent<GameStateBase, Message>(srvCnx, persistence, this);
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public override void Init()
        {
            base.Init();
            DistantGameplayComponent.Init();
            ServerConnection.DisconnectedFromServerEvent += ServerConnection_DisconnectedFromServerEvent;
            ServerConnection.ReconnectedToServerEvent += ServerConnection_ReconnectedToServerEvent;
            ServerConnection.CantReconnectToServerEvent += ServerConnection_CantReconnectToServerEvent;

            // Done after the disconnect and reconnect handlers are subscribed.
            ServerConnection.SwitchedToGameRequest(Persistence.CurrentGameDetails.game_id);
            ServerConnection.WhatsNewPussycat();
        }

        private void ServerConnection_DisconnectedFromServerEvent()
        {
            DisconnectedFromServerEvent?.Invoke();
        }

        private void ServerConnection_ReconnectedToServerEvent()
        {
            // These are the same two requests as Init, made again before listeners hear of the
            // reconnect, so the new connection is switched back to this game first.
            ServerConnection.SwitchedToGameRequest(Persistence.CurrentGameDetails.game_id);
            ServerConnection.WhatsNewPussycat();
            ReconnectedToServerEvent?.Invoke();
        }
        
        private void ServerConnection_CantReconnectToServerEvent()
        {
            CantReconnectToServerEvent?.Invoke();
        }

        /// <summary>
        /// Refresh game status.
        /// </summary>
        /// <param name="statusReport">Status report.</param>
        public void RefreshGameStatus(StatusReport statusReport)
        {
            // Events go through the EventManager queue instead of being invoked directly. The null
            // check skips queuing when nobody listens. The delegate passed holds the handlers
            // present now, so a handler added later does not get this report.
            if (RefreshGameStatusEvent != null)
                EventManager.Instance.QueueEvent(RefreshGameStatusEvent, statusReport);
        }

        /// <summary>
        /// Updates the player presence.
        /// </summary>
        public void PlayerPresenceUpdated()
        {
            if (PlayerPresenceUpdatedEvent != null) 
                EventManager.Instance.QueueEvent(PlayerPresenceUpdatedEvent);
        }
        
        /// <summary>
        /// Aborts the game.
        /// </summary>
        /// <param name="gameAbortedRequest">Game aborted request.</param>
        public void GameAborted(GameAbortedRequest gameAbortedRequest)
        {
            // State is set before the event is queued, so a later ShowLobbyView sends the abort
            // confirmation.
            State = States.GameAborted;
            if (GameAbortedEvent != null)
                EventManager.Instance.QueueEvent(GameAbortedEvent, gameAbortedRequest);
        }
        
        /// <summary>
        /// Player quit the game.
        /// </summary>
        /// <param name="playerSeat">Player seat.</param>
        /// <param name="playerStatus">Player status.</param>
        public void LocalPlayerQuitGame(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus)
        {
            if (LocalPlayerQuitGameEvent != null)
                EventManager.Instance.QueueEvent(LocalPlayerQuitGameEvent, playerSeat, playerStatus);
        }
        
        /// <summary>
        /// Other player quit the game.
        /// </summary>
        /// <param name="playerSeat">Player seat.</param>
        /// <param name="playerStatus">Player status.</param>
        public void OtherPlayerQuitGame(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus)
        {
            if (OtherPlayerQuitGameEvent != null)
                EventManager.Instance.QueueEvent(OtherPlayerQuitGameEvent, playerSeat, playerStatus);
        }

        /// <summary>
        /// A new player joined the game.
        /// </summary>
        /// <param name="distantPlayerSeat">Distant player seat.</param>
        public void PlayerJoinGame(DistantPlayerSeat distantPlayerSeat)
        {
            if (PlayerJoinGameEvent != null)
                EventManager.Instance.QueueEvent<IPlayerSeat>(PlayerJoinGameEvent,distantPlayerSeat);
        }
        
        /// <summary>
        /// Messages the received.
        /// </summary>
        /// <param name="message">Message.</param>
        public void MessageReceived(Message message)
        {
            switch (message.MessageType)
            {
                case MessageType.ENDROUND :
                    // The round-ended state is adopted before the end-of-round coroutine starts,
                    // so that coroutine sees it.
                    GameState = message.GameState;
                    CoroutineManager.StartCoroutine(EndOfRound());
                    break;
                case MessageType.SELECTDICE :
                    // A SELECTDICE message carries a fresh state holding only one DiceSelected
                    // event (see SendSelectedDiceMessage). That is why GameState is not replaced
                    // here; doing so would wipe the local event history.
                    var diceSelected = message.GameState.Events.Last() as DiceSelected ;
                    if (diceSelected == null || diceSelected.SelectedDice == null)
                        break;
                    // Bounded by both lengths, so a selection list that is longer or shorter than
                    // the local dice is applied only for the indices both have.
                    for (var i=0; i < diceSelected.SelectedDice.Count && i < Dice.Count; i++)
                    {
                        // This calls ChangeDiceSelection, not TryChangeDiceSelection, whose
                        // override in this class multicasts a SELECTDICE message. Going through it
                        // would send the remote pick back out again.
                        ChangeDiceSelection(i, diceSelected.SelectedDice[i]);
                    }
                    break;
                case MessageType.ROLLDICE :
                    // The state is taken before the last event is checked, so it is kept even when
                    // that event is not a DiceRolled.
                    GameState = message.GameState;
                    var diceRolled = message.GameState.Events.Last() as DiceRolled;
                    if (diceRolled == null || diceRolled.DiceIndicesRolled == null)
                        break;
                    for(int i = 0; i < diceRolled.DiceIndicesRolled.Count ; i++)
                    {
                        var dieIndex = diceRolled.DiceIndicesRolled[i];
                        // Indices outside the local dice are skipped rather than applied.
                        if (dieIndex < 0 || dieIndex >= Dice.Count)
                            continue;
                        ChangeDiceSelection(dieIndex, true);
                    }
                    RollDiceAnimation();
                    break;
                case MessageType.NEXTPLAYER :
                    // Only adopt the incoming state if it has at least as many events as the local
                    // one, so an older snapshot never replaces a longer local history. The
                    // next-player update below runs either way.
                    if (GameState.Events.Count <= message.GameState.Events.Count)
                    {
                        GameState = message.GameState;
                    }
                    UpdateNextPlayer(message.GameState.NextPlayers, false);
					break;	
                default:
                    break;
            }
        }

        /// <summary>
        /// The game is over
        /// </summary>
        public override void GameOver()
        {
            var ranked = GetOrderedWinnerGame();
            if(ranked != null)
            {
                // The pairs are (LocalId, score) in the order GetOrderedWinnerGame returns. A null
                // ranking sends no game-over request.
                var scores = ranked.ConvertAll(ow => new RentaBex.Common.Plugin.Utils.Tuple<int, int>(ow.LocalId, GetScore(ow.LocalId)));
                ServerConnection.GameOverRequest(Persistence.CurrentGameDetails.game_id,scores,
                    GameState);
            }
        }
        
        #region END OF GAME
        /// <summary>
        /// Set to Game Over
        /// </summary>
        public void SetGameOver()
        {
            State = States.GameOver;
        }
        #endregion
        #region SEND MESSAGE

        void SendSelectedDiceMessage(List<bool> diceSelectionState)
        {
            var gameState = new GameStateBase();
            gameState.Events = new List<IEvent>();
            gameState.Events.Add(new DiceSelected(CurrentPlayer.LocalId, diceSelectionState));
          
            var msg = new Message(gameState, MessageType.SELECTDICE);
            // Sent only to the other seats; the sender has already applied its own selection.
            ServerConnection.MultiCastDataRequest(Persistence.CurrentGameDetails.game_id, GetPlayersIdsExceptCurrentPlayer, msg);
        }

        void SendRolledDiceMessage(List<int> diceIndiceSelected)
        {
            // The whole current GameState is sent; receivers replace theirs with it.
            var msg = new Message(GameState, MessageType.ROLLDICE);
            ServerConnection.MultiCastDataRequest(Persistence.CurrentGameDetails.game_id, GetPlayersIdsExceptCurrentPlayer, msg);
        }

        void SendNextPlayerMessage()
        {
            var msg = new Message(GameState, MessageType.NEXTPLAYER);
            // Unlike the other sends, this targets every seat, including the local one. A
            // NEXTPLAYER message can therefore reach this client too, and the event-count check in
            // MessageReceived then keeps the local state.
            ServerConnection.MultiCastDataRequest(Persistence.CurrentGameDetails.game_id, GetPlayersIds, msg);
        }

        void SendEndOfRoundMessage()
        {
            var msg = new Message(GameState , MessageType.ENDROUND);
            // Sent only to the other seats; the local client has already created the round-ended
            // event.
            ServerConnection.MultiCastDataRequest(Persistence.CurrentGameDetails.game_id, GetPlayersIdsExceptCurrentPlayer, msg);
        }

        #endregion

        /// <summary>
        /// Tries to change dice's selection.
        /// </summary>
		/// <returns><c>true</c> if dice's selection have changed , <c>false</c> otherwise.</returns>
        /// <param name="index">Index.</param>
        /// <param name="selected">If set to <c>true</c> selected.</param>
        public override bool TryChangeDiceSelection(int index, bool selected)
        {
            var selectionChanged = base.TryChangeDiceSelection(index, selected);
            if(selectionChanged) {
                // The selection of every die is sent, not only the changed one. Receivers apply it
                // by index. Nothing is sent when the selection did not change.
                var diceSelectionState = Dice.ConvertAll(d => d.Selected);
                SendSelectedDiceMessage(diceSelectionState);
            }
            return selectionChanged;
        }
        #region END OF GAME
        /// <summary>
        /// Show Lobby View
        /// </summary>
        public override void ShowLobbyView()
        {
            // Which confirmation is sent depends on State. Any other state sends none and only
            // shows the lobby.
            if (State == States.GameOutcome)
            {
                ServerConnection.GameOutcomeConfirmationRequest(Persistence.CurrentGameDetails.game_id,Persistence.ConnectedPlayer.id);
            }
            else if (State == States.GameAborted)
            {
                ServerConnection.GameAbortedConfirmationRequest(Persistence.CurrentGameDetails.game_id,Persistence.ConnectedPlayer.id);
            }
            base.ShowLobbyView();
        }
        
        /// <summary>
        /// Forfeit this instance.
        /// </summary>
        public void Forfeit()
        {
            ServerConnection.GameForfeitRequest(Persistence.CurrentGameDetails.game_id);
        }
        #endregion
        /// <summary>
        /// Leaves game
        /// </summary>
        public override void LeaveGame()
        {
            // This relies on the enum order: states at or above Connected count as connected. The
            // base LeaveGame runs regardless.
            if(ServerConnection.ConnectionState >= ServerConnection.EConnectionState.Connected) {
                DistantGameplayComponent.LeaveGame();
            }
            base.LeaveGame();
        }
        
         /// <summary>
         /// Tells the game that the next player can play.
         /// </summary>
        public override void NextPlayer()
        {
            DistantGameplayComponent.CommitAction(true);
            SendNextPlayerMessage();
        }

        /// <summary>
        /// Create an Event with the new results of a dice
        /// </summary>
        public override void CreateEventDiceRolled(List<int> diceIndice = null)
        {
            // The base call adds the DiceRolled event first. The GameState sent below then ends
            // with it, which receivers read via Events.Last().
            base.CreateEventDiceRolled(diceIndice);
            // The action is committed before the roll is multicast, as in NextPlayer.
            DistantGameplayComponent.CommitAction(false);
            SendRolledDiceMessage(diceIndice);
        }

        /// <summary>
        /// Create an Event EndRound
        /// </summary>
        public override void CreateEventRoundEnded()
        {
            // The base call adds the round-ended event before the state is sent, so receivers get
            // it.
            base.CreateEventRoundEnded();
            SendEndOfRoundMessage();
        }
        
        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public override void Dispose()
        {
            // The base is disposed before the component.
            base.Dispose();
            DistantGameplayComponent.Dispose();
            ServerConnection.DisconnectedFromServerEvent -= ServerConnection_DisconnectedFromServerEvent;
            ServerConnection.ReconnectedToServerEvent -= ServerConnection_ReconnectedToServerEvent;
            ServerConnection.CantReconnectToServerEvent -= ServerConnection_CantReconnectToServerEvent;
        }
        #endregion
    }
}
