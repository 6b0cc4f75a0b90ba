using System;
using System.Collections.Generic;
using System.Linq;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Logic.Engine;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using RentaBex.PlayReal.Samples.Logic.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Logic.Engine
{
    /// <summary>
    /// The rules of the dice game. The event log is the record: the engine replays it into a
    /// computed GameState, so every client and every replay computes the same dice and scores.
    /// </summary>
    public class GameEngine : IGameEngine
    {
        #region Properties

        /// <summary>
        /// Rounds a player must win to win the game.
        /// </summary>
        public int MaxScore { get; } = 3;

        #endregion Properties

        #region Functions

        /// <summary>
        /// Replays the events of gameState and returns what evaluation reads from the result for
        /// the player.
        /// </summary>
        public T ComputeEvents<T>(GameStateBase gameState, int playerLocalId, Func<GameState, int, T> evaluation)
        {
            GameState state = new GameState();
            state.MaxScore = this.MaxScore;
            System.Random random = null;

            foreach (IEvent gameEvent in gameState.Events)
            {
                if (gameEvent is GameInitialized gameInitialized)
                {
                    // One draw sequence per game, taken in log order.
                    random = new System.Random(gameInitialized.Seed);
                    state.PlayerIds = Enumerable.Range(1, gameInitialized.PlayersCount).ToList();
                }
                else if (gameEvent is DiceRolled diceRolled)
                {
                    this.RollDice(state, random, diceRolled);
                }
                else if (gameEvent is RoundEnded)
                {
                    this.EndRound(state);
                }
            }

            return evaluation(state, playerLocalId);
        }

        /// <summary>
        /// Gives the rolled dice new faces (1 to 6) and records the player's faces and sum.
        /// </summary>
        private void RollDice(GameState state, System.Random random, DiceRolled diceRolled)
        {
            foreach (int index in diceRolled.DiceIndicesRolled)
                state.Faces[index] = random.Next(1, 7);

            state.LastDiceValues[diceRolled.PlayerLocalID] = new List<int>(state.Faces);
            state.RoundSums[diceRolled.PlayerLocalID] = state.Faces.Sum();
        }

        /// <summary>
        /// The players with the highest sum win the round (ties win together); sums start over.
        /// </summary>
        private void EndRound(GameState state)
        {
            state.LastRoundWinners = new List<int>();
            if (state.RoundSums.Count > 0)
            {
                int best = state.RoundSums.Values.Max();
                state.LastRoundWinners = state.RoundSums.Where(s => s.Value == best).Select(s => s.Key).OrderBy(id => id).ToList();
            }

            foreach (int winner in state.LastRoundWinners)
                state.RoundsWon[winner] = state.GetRoundsWon(winner) + 1;

            state.RoundSums.Clear();
        }

        #endregion Functions
    }
}
