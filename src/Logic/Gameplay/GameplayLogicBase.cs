using System;
using System.Collections;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Logic.Engine;
using RentaBex.PlayReal.Plugin.Logic.Gameplay;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using UnityEngine;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Samples.Logic.ArtificialIntelligence;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using RentaBex.PlayReal.Samples.Logic.Domain.GameState;
using RentaBex.PlayReal.Samples.Logic.Engine;
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Manager.Save;
using RentaBex.Common.Plugin.Utils.Extensions;
using RentaBex.Common.Plugin.Manager.Scene;
using RentaBex.Common.Plugin.Manager.Random;
using RentaBex.Common.Plugin.Manager.Coroutine;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;

namespace RentaBex.PlayReal.Samples.Logic.Gameplay
{
    /// <summary>
    /// Turn flow shared by local play and replays. The event list in GameState is the record of the
    /// game: roll limits, scores and winners are all computed from it, so each action appends an
    /// event instead of changing scores directly.
    /// </summary>
    [Serializable]
    public abstract class GameplayLogicBase : LogicBase, IDisposable, IGameplayLogic<GameStateBase>
    {
        public event Action<LocalPlayerSeat> LocalPlayerTurnEvent;
        public event Action<IPlayerSeat> OtherPlayerTurnEvent;
        public event Action<List<IPlayerSeat>> RoundEndedEvent;
        public event Action<List<IPlayerSeat>> GameOutcomeEvent;
        public event Action RollDiceAnimationEvent;
        public event Action<int> DiePickedIndexEvent;

        public GameStateBase GameState { get; set; }
        public States State;

        public IGameEngine GameEngine { get; set; }
        public IPlayerSeat CurrentPlayer { get; set; }
        public List<IPlayerSeat> PlayersSeats { get; set; }
        public List<Die> Dice;

        protected AI ai;

        public GameplayLogicBase(ServerConnection serverConnection, Persistence persistence, List<Die> dice)
            : base(serverConnection, persistence)
        {
            this.PlayersSeats = new List<IPlayerSeat>();
            this.Dice = dice;
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public virtual void Init()
        {
            this.ai = new AI(this);
            this.CurrentPlayer = null;
            this.GameEngine = new GameEngine();
            this.GameState = new GameStateBase();
            this.GameState.Events = new List<IEvent>();

            this.State = States.InGame;
        }

        //=========== EVENTS ===========

        /// <summary>
        /// Rounds the ended.
        /// </summary>
        /// <param name="winners">Winners.</param>
        public void RoundEnded(List<IPlayerSeat> winners)
        {
            if (this.RoundEndedEvent != null)
                EventManager.Instance.QueueEvent(this.RoundEndedEvent, winners);
        }

        /// <summary>
        /// Rolls the dice animation.
        /// </summary>
        public void RollDiceAnimation()
        {
            if (this.RollDiceAnimationEvent != null)
                EventManager.Instance.QueueEvent(this.RollDiceAnimationEvent);
        }

		/// <summary>
		/// Dices the picked index.
        /// Plays an animation when a new dice is picked.
		/// </summary>
		/// <param name="index">Index.</param>
		public void DiePickedIndex(int index)
        {
            if(this.DiePickedIndexEvent != null)
                EventManager.Instance.QueueEvent(this.DiePickedIndexEvent, index);
        }

        protected void OtherPlayerTurn()
        {
            if (this.OtherPlayerTurnEvent != null)
                EventManager.Instance.QueueEvent(this.OtherPlayerTurnEvent, this.CurrentPlayer);
        }

        //=========== TURNS ===========

        /// <summary>
        /// Updates the next player playing.
        /// </summary>
        /// <param name="nextPlayers">Next players.</param>
        /// <param name="canPlayAI">If set to <c>true</c> can play AI.</param>
        public void UpdateNextPlayer(List<int> nextPlayers, bool canPlayAI = false)
        {
            this.GameState.NextPlayers = nextPlayers;

            // The head of NextPlayers is the player to move. An id with no matching seat, or a
            // seat of another type, changes nothing.
            int idNextPlayer = this.GameState.NextPlayers.First();
            IPlayerSeat ps = this.PlayersSeats.Find(p => p.LocalId == idNextPlayer);

            if (ps is LocalPlayerSeat)
            {
                this.LocalPlayerTurn((LocalPlayerSeat)ps);
            }
            else if (ps is DistantPlayerSeat)
            {
                this.DistantPlayerTurn((DistantPlayerSeat)ps);
            }
            else if (ps is RobotPlayerSeat)
            {
                this.RobotTurn((RobotPlayerSeat)ps, canPlayAI);
            }
        }

        /// <summary>
        /// Locals the player turn.
        /// </summary>
        /// <param name="localPlayerSeat">Local player seat.</param>
        public void LocalPlayerTurn(LocalPlayerSeat localPlayerSeat)
        {
            // Because of the CurrentPlayer check, calling this again for the seat already playing
            // does not reselect the dice or queue the turn event again.
            if ((this.State == States.InGame || this.State == States.WaitingOtherPlayers)
                  && this.CurrentPlayer != localPlayerSeat)
            {
                // Is it the first dice roll
                if (this.IsFirtDiceRoll())
                    this.State = States.StartPlaying;
                else
                    this.State = States.DiceRolled;

                this.StartPlayerTurn(localPlayerSeat);

                // In single player, create the first event
                if (this.GameState.Events.Count == 0)
                    this.CreateEventGameInitialized();

                if (this.LocalPlayerTurnEvent != null)
                    EventManager.Instance.QueueEvent(this.LocalPlayerTurnEvent, localPlayerSeat);
            }

        }

        /// <summary>
        /// Distants the player turn.
        /// </summary>
        /// <param name="distantPlayerSeat">Distant player seat.</param>
		public void DistantPlayerTurn(DistantPlayerSeat distantPlayerSeat)
        {
            // CurrentPlayer is always updated. The dice reset and the turn notification happen
            // only before this player's first roll, so repeated updates in the middle of a turn
            // leave the dice as they are.
            this.CurrentPlayer = distantPlayerSeat;

            // The first time a distant player play reset the states
            if (this.IsFirtDiceRoll())
            {
                this.StartPlayerTurn(distantPlayerSeat);
                this.OtherPlayerTurn();
            }
        }

        /// <summary>
        /// Robots the turn.
        /// </summary>
        /// <param name="robotPlayerSeat">Robot player seat.</param>
        /// <param name="canPlayAI">If set to <c>true</c> can play AI.</param>
        public void RobotTurn(RobotPlayerSeat robotPlayerSeat, bool canPlayAI)
        {
            // A robot turn already in progress is not restarted. When canPlayAI is false, the seat
            // is made current and announced, but the AI is not started.
            if (this.ai.AIState == AIStates.Idle)
            {
                this.StartPlayerTurn(robotPlayerSeat);
                this.OtherPlayerTurn();

                if (canPlayAI)
                {
                    // In single player, create the first event
                    if (this.GameState.Events.Count == 0)
                        this.CreateEventGameInitialized();

                    this.ai.SetState(AIStates.StartPlaying);
                }
            }
        }

        /// <summary>
        /// Starts the player turn.
        /// </summary>
        /// <param name="playerSeat">Player seat.</param>
        public void StartPlayerTurn(IPlayerSeat playerSeat)
        {
            this.CurrentPlayer = playerSeat;

            // Every turn starts with all dice selected. Each change also queues the pick animation
            // event.
            this.Dice.ForEach(delegate (Die d)
            {
                ChangeDiceSelection(d.Index, true);
            });

			
        }

        /// <summary>
        /// Sets the game outcome.
        /// </summary>
        public virtual void SetGameOutcome(bool saveGameLocally)
        {
            this.State = States.GameOutcome;

            // In solo mode save the replay locally
            if (saveGameLocally)
                this.SaveGameLocally();

            if (this.GameOutcomeEvent != null)
            {
                // Winners are the seats whose score equals the engine's MaxScore. The list is
                // empty if nobody reached it, and it is only computed when something listens to
                // the event.
                List<IPlayerSeat> orderedWinners = this.GetOrderedWinnerGame(this.GameState);
				List<IPlayerSeat> ListPlayerSeatWinner = orderedWinners.FindAll(p => this.GetScore(p.LocalId, this.GameState) == ((GameEngine)this.GameEngine).MaxScore);

				EventManager.Instance.QueueEvent(this.GameOutcomeEvent, ListPlayerSeatWinner);
            }
        }

        /// <summary>
        /// Determines whether this instance is game over or game outcome.
        /// </summary>
        /// <returns><c>true</c> if this instance is game over or game outcome; otherwise, <c>false</c>.</returns>
        public bool IsGameOverOrGameOutcome()
        {
            return this.State == States.GameOver || this.State == States.GameOutcome;
        }

        /// <summary>
        /// Nexts the player.
        /// </summary>
        public virtual void NextPlayer() { }

        /// <summary>
        /// Ends the of round.
        /// </summary>
        /// <returns>The of round.</returns>
        public IEnumerator EndOfRound()
        {
            // Wait a bit before defining if someone won
            List<IPlayerSeat> winners = this.GetWinnerLastRound();
            this.RoundEnded(winners);

            yield return new WaitForSeconds(2);
        }

        /// <summary>
        /// Games the over.
        /// </summary>
        public virtual void GameOver() { }

		/// <summary>
		/// Determines whether this instance can roll dice.
		/// If the player has already rolled twice it can't roll any more.
		/// </summary>
		/// <returns><c>true</c> if this instance can roll dice; otherwise, <c>false</c>.</returns>
		public bool CanRollDice()
        {
            // Only rolls made after the most recent TurnEnded count toward the limit of two. For
            // example, [GameInitialized, DiceRolled, TurnEnded, DiceRolled] gives 1, so one more
            // roll is allowed. With no TurnEnded yet, every roll in the log counts.
            TurnEnded lastTurnEnded = (TurnEnded)this.GameState.Events.FindLast(e => e is TurnEnded);

			if (lastTurnEnded == null)
			{
                Int32 rollcount = this.GameState.Events.FindAll(p => p is DiceRolled).Count;
                return rollcount < 2;
			}
			else
			{
                Int32 rollcount = this.GameState.Events.FindAll(e => e is DiceRolled && this.GameState.Events.IndexOf(e) > this.GameState.Events.IndexOf(lastTurnEnded)).Count;
                return rollcount < 2;
			}
        }

        public bool IsFirtDiceRoll()
        {
            // This is true for a missing or empty log and after any event other than DiceRolled,
            // such as TurnEnded. It is false only in the middle of a turn, once the player has
            // rolled.
            return this.GameState == null || this.GameState.Events == null || this.GameState.Events.Count == 0
                || !(this.GameState.Events.Last() is DiceRolled);
        }

        /// <summary>
        /// Changes the dice selection.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="selected">If set to <c>true</c> selected.</param>
        public void ChangeDiceSelection(int index, bool selected)
        {
            Die d = this.Dice.Find(die => die.Index == index);
            d.Selected = selected;

            //Play Animation
            this.DiePickedIndex(index);
        }

        /// <summary>
        /// Rolls the selected dice.
        /// </summary>
        public void RollSelectedDice()
        {
            this.State = States.DiceRolled;
            
            // List indices of selected dice
            List<int> diceIndices = this.Dice.FindAll(p => p.Selected)
                .ConvertAll(die => die.Index);

			this.CreateEventDiceRolled(diceIndices);
        }

        /// <summary>
        /// Ends the of turn.
        /// </summary>
        public void EndOfTurn()
        {
            // We are waiting for the next player to start...
            this.State = States.WaitingOtherPlayers;

            this.CreateEventTurnEnded();

            // End of a round: all the player played at least once
            GameInitialized gameInitialized = (GameInitialized)this.GameState.Events[0];
            // The round ends when the player after the current one is the player who started the
            // game. For example, with players 1, 2 and 3 and player 1 starting, NextPlayers is
            // [3,1,2] while 3 plays, so index 1 equals 1. This needs at least two entries in
            // NextPlayers, and Events[0] must be the GameInitialized event or the cast throws.
            if (this.GameState.NextPlayers[1] == gameInitialized.PlayerLocalID)
            {
                this.CreateEventRoundEnded();
                // This coroutine is started but not awaited, so NextPlayer runs before its 2
                // second wait ends.
                CoroutineManager.StartCoroutine(this.EndOfRound());

                // A null result means nobody has won the game yet. GameOver does nothing here, so
                // the NextPlayer check below is skipped only if an override moves State to
                // GameOver or GameOutcome.
                List<IPlayerSeat> winners = this.GetOrderedWinnerGame();
                if (winners != null)
                    this.GameOver();
            }

            // Next player
            if (!this.IsGameOverOrGameOutcome())
                this.NextPlayer();
        }

		/// <summary>
		/// Saves the game locally.
		/// </summary>
		protected void SaveGameLocally()
        {
            // The file is named after the local time, to the second, with a "_v1.replay" suffix,
            // in a folder per connected player name. Two saves in the same second map to the same
            // path.
            string filePath = string.Format(@"{0}\{1:yyyyMMdd_HHmmss}_v1.replay"
                                            , @"RentaBex\PlayReal\" + this.Persistence.ConnectedPlayer.name
                                            , DateTime.Now);

            SaveManager.SaveGameState(this.GameState, filePath);
        }

        /// <summary>
        /// Tries the change dice selection.
        /// </summary>
        /// <returns><c>true</c> if change dice selection; otherwise, <c>false</c>.</returns>
        /// <param name="index">Index of the Die to change.</param>
        /// <param name="selected">If set to <c>true</c> is Die selected.</param>
        public virtual bool TryChangeDiceSelection(int index, bool selected)
        {
			// Dice can be picked only after a roll and only while the turn still has a roll left.
			// The return value tells the caller whether the change was applied.
			bool change = this.State == States.DiceRolled && this.CanRollDice();

			if (change)
				this.ChangeDiceSelection(index, selected);

			return change;
        }

        /// <summary>
        /// Shows the lobby view.
        /// </summary>
        public virtual void ShowLobbyView()
        {
            // The game details are cleared and the mode is reset to single player before the scene
            // loads.
            this.Persistence.CurrentGameDetails = null;
            this.Persistence.GameType = GameType.SinglePlayer;

            SceneManager.LoadScene("2_Lobby");
        }

        /// <summary>
        /// Shows the main menu view.
        /// </summary>
        public virtual void ShowMainMenuView()
        {
            this.Persistence.CurrentGameDetails = null;
            this.Persistence.GameType = GameType.SinglePlayer;

            SceneManager.LoadScene("1_MainMenu");
        }

        /// <summary>
        /// Leaves the game.
        /// </summary>
        public virtual void LeaveGame()
        {
            ShowLobbyView();
        }

        // Computed Events 
        public int GetScore(int playerLocalId = -1, GameStateBase gameState = null)
        {
            // -1 means the current player, so CurrentPlayer must be set when no id is passed.
            if (gameState == null)
                gameState = this.GameState;

            if (playerLocalId == -1)
                playerLocalId = this.CurrentPlayer.LocalId;

            return ((GameEngine)this.GameEngine).ComputeEvents(gameState, playerLocalId, Evaluation.GetScore);
        }

		/// <summary>
		/// Gets the last dice values.
		/// </summary>
		/// <returns>The last dice values.</returns>
		public List<int> GetLastDiceValues(int playerLocalId = -1)
        {
            // When no id is given, use the player of the most recent roll, then the current
            // player, and finally id 1.
            if (playerLocalId == -1)
            {
                DiceRolled diceRolled = (DiceRolled)this.GameState.Events.FindLast(e => e is DiceRolled);
                if (diceRolled != null)
                    playerLocalId = diceRolled.PlayerLocalID;
                else if (this.CurrentPlayer != null)
                    playerLocalId = this.CurrentPlayer.LocalId;
                else
                    playerLocalId = 1;
            }

            return ((GameEngine)this.GameEngine).ComputeEvents(this.GameState, playerLocalId, Evaluation.GestLastDiceValues);
        }

        public int GetLastDiceSum(int playerLocalId = -1)
        {
            if (playerLocalId == -1)
                playerLocalId = this.CurrentPlayer.LocalId;

            return ((GameEngine)this.GameEngine).ComputeEvents(this.GameState, playerLocalId, Evaluation.GetLastDiceSum);
        }

        public List<IPlayerSeat> GetWinnerLastRound(GameStateBase gameState = null)
        {
            if (gameState == null)
                gameState = this.GameState;

            List<int> indicePlayerSeat = ((GameEngine)this.GameEngine).ComputeEvents(gameState, this.CurrentPlayer.LocalId, Evaluation.GetWinnerLastRound);
            return this.PlayersSeats.FindAll(ps => indicePlayerSeat.Contains(ps.LocalId));
        }

		/// <summary>
		/// Gets the ordered winning player for the entire game.
		/// </summary>
		/// <returns>The winner game.</returns>
		/// <param name="gameState">Game state.</param>
		public List<IPlayerSeat> GetOrderedWinnerGame(GameStateBase gameState = null)
        {
            if (gameState == null)
                gameState = this.GameState;

			// A null result means there is no game winner yet. An id with no matching seat adds a
			// null entry.
			List<int> indicePlayerSeats = ((GameEngine)this.GameEngine).ComputeEvents(gameState, this.CurrentPlayer.LocalId, Evaluation.GetOrderedWinnerGame);

			List<IPlayerSeat> ps = null;
			if (indicePlayerSeats != null)
			{
				ps = new List<IPlayerSeat>();
				for (int i = 0; i < indicePlayerSeats.Count; ++i)
					ps.Add(this.PlayersSeats.Find(p => p.LocalId == indicePlayerSeats[i]));
			}

			return ps;
        }

        // Events	
        public virtual void CreateEventGameInitialized()
        {
            this.Log("Event : Game initialized", LogType.Log);

            // The seed, the starting player's id and the player count go into the first event. The
            // seats are copied into a new list, so later changes to PlayersSeats do not alter the
            // saved state.
            int seed = RandomManager.GetSeed();
            this.GameState.PlayerSeats = new List<IPlayerSeat>(this.PlayersSeats);
            this.GameState.Events.Add(new GameInitialized(this.CurrentPlayer.LocalId, seed, this.PlayersSeats.Count));
        }

		/// <summary>
		/// Creates the event dice rolled.
		/// </summary>
		/// <param name="diceIndice">Dice indice.</param>
		public virtual void CreateEventDiceRolled(List<int> diceIndice = null)
        {
            this.Log("Event : Dice rolled", LogType.Log);

            // A null list means all three dice, indices 0, 1 and 2, were rolled.
            if (diceIndice == null)
                diceIndice = new List<int>() { 0, 1, 2 };

            this.GameState.Events.Add(new DiceRolled(this.CurrentPlayer.LocalId, diceIndice));
        }

        /// <summary>
        /// Creates the round ended event.
        /// </summary>
        public virtual void CreateEventRoundEnded()
        {
            this.Log("Event : round ended", LogType.Log);
            this.GameState.Events.Add(new RoundEnded(this.CurrentPlayer.LocalId));
        }

        /// <summary>
        /// Creates the event turn ended.
        /// </summary>
        public virtual void CreateEventTurnEnded()
        {
            this.Log("Event : turn ended", LogType.Log);

            this.GameState.Events.Add(new TurnEnded(this.CurrentPlayer.LocalId));
        }

        public virtual void Dispose() { }
    }
}
