/*
 * Plays back a saved game state. Init copies the stored seats, then starts a coroutine that walks
 * the stored events in order. Each event is appended to the live GameState so that the inherited
 * queries see the same history. For each event it raises the same player, dice and round events
 * with pauses for the view. At the end it clears the dice selection and raises the game outcome
 * without saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using UnityEngine;
using RentaBex.Common.Plugin.Utils.Extensions;
using RentaBex.Common.Plugin.Manager.Coroutine;
using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Logic.Gameplay
{
    [Serializable]
    public class ReplayGameplayLogic : GameplayLogicBase
    {
        /// <summary>
        /// The stored game being played back; its events are copied into GameState one by one as
        /// the coroutine advances.
        /// </summary>
        private GameStateBase ReplayGameState;

        public ReplayGameplayLogic(Persistence persistence, List<Die> dice) : base(null, persistence, dice)
        {

        }

        public override void Init()
        {
            base.Init();

            // Persistence.GameState must hold the saved game before Init runs, since the seats are
            // read from it.
            this.ReplayGameState = this.Persistence.GameState;
            this.PlayersSeats = new List<IPlayerSeat>(this.ReplayGameState.PlayerSeats);

            // Better to start a game with players on the first playing...
            this.GameState.NextPlayers = this.PlayersSeats.ConvertAll(ps => ps.LocalId);

            // Start the replay of a game
            CoroutineManager.StartCoroutine(this.StartReplay());
        }

        private IEnumerator StartReplay()
        {
            bool newTurn = true;

            foreach (IEvent eventGame in ReplayGameState.Events)
            {
                DiceRolled diceRolled = eventGame as DiceRolled;
                TurnEnded turnEnded = eventGame as TurnEnded;
                RoundEnded roundEnded = eventGame as RoundEnded;

                // Appended before handling so that GetWinnerLastRound and IsFirtDiceRoll read a
                // history that already includes this event.
                this.GameState.Events.Add(eventGame);

                // Start a dice rolled event
                if (diceRolled != null)
                {
                    // Start a new player
                    if (newTurn)
                    {
                        // newTurn is raised again only by a TurnEnded event, so only the first
                        // DiceRolled after it switches to the next player.
                        newTurn = false;

						this.StartNextPlayer();

						yield return new WaitForSeconds(1.0f);
                    }
					
					// Don't refresh dice at first roll
					if(!this.IsFirtDiceRoll())
					{
						// Rool the dice
						for (int i = 0; i < diceRolled.DiceIndicesRolled.Count; ++i)
						{
							// Change selection Dice
							this.ChangeDiceSelection(diceRolled.DiceIndicesRolled[i], true);

							yield return new WaitForSeconds(0.5f);
						}
					}
					
					this.RollDiceAnimation();
					// Pause long enough for the roll animation before the next event is applied.
					yield return new WaitForSeconds(4.0f);
                }
                // End of a turn
                else if (turnEnded != null)
                {
                    newTurn = true;
                }
                else if (roundEnded != null)
                {
                    List<IPlayerSeat> winners = this.GetWinnerLastRound();
                    this.RoundEnded(winners);

                    yield return new WaitForSeconds(2.0f);
                }
            }

            this.Dice.ForEach(delegate (Die d)
            {
                ChangeDiceSelection(d.Index, false);
            });
			
			// Passes false so that a replay is not saved again as a new local replay.
			this.SetGameOutcome(false);
            

            yield return null;
        }

        private void StartNextPlayer()
        {
            int idNextPlayer = this.GameState.NextPlayers.First();
            this.GameState.NextPlayers.RemoveAt(0);
            this.GameState.NextPlayers.Add(idNextPlayer);

			// Assumes LocalIds run 1..n in list order; for example, id 2 maps to PlayersSeats[1].
			this.CurrentPlayer = this.PlayersSeats[idNextPlayer - 1];

            // Select all dice
            this.Dice.ForEach(delegate (Die d)
            {
                ChangeDiceSelection(d.Index, true);
            });

            this.OtherPlayerTurn();
        }

    }
}
