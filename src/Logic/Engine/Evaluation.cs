using System.Collections.Generic;
using System.Linq;
using RentaBex.PlayReal.Samples.Logic.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Logic.Engine
{
    /// <summary>
    /// What the gameplay reads from a computed GameState, for one player. Passed to
    /// GameEngine.ComputeEvents.
    /// </summary>
    public static class Evaluation
    {
        /// <summary>
        /// Rounds the player has won.
        /// </summary>
        public static int GetScore(GameState gameState, int playerLocalId)
        {
            return gameState.GetRoundsWon(playerLocalId);
        }

        /// <summary>
        /// The three faces after the player's latest roll, or null if the player never rolled.
        /// </summary>
        public static List<int> GestLastDiceValues(GameState gameState, int playerLocalId)
        {
            List<int> values;
            return gameState.LastDiceValues.TryGetValue(playerLocalId, out values) ? new List<int>(values) : null;
        }

        /// <summary>
        /// Sum of the faces after the player's last roll since the last RoundEnded, or -1 if the
        /// player has not rolled since then.
        /// </summary>
        public static int GetLastDiceSum(GameState gameState, int playerLocalId)
        {
            int sum;
            return gameState.RoundSums.TryGetValue(playerLocalId, out sum) ? sum : -1;
        }

        /// <summary>
        /// Local ids of the winners of the round the last RoundEnded closed (empty before any).
        /// </summary>
        public static List<int> GetWinnerLastRound(GameState gameState, int playerLocalId)
        {
            return new List<int>(gameState.LastRoundWinners);
        }

        /// <summary>
        /// Null while no player has won MaxScore rounds; then every player's local id, best
        /// score first.
        /// </summary>
        public static List<int> GetOrderedWinnerGame(GameState gameState, int playerLocalId)
        {
            if (!gameState.PlayerIds.Exists(id => gameState.GetRoundsWon(id) >= gameState.MaxScore))
                return null;

            return gameState.PlayerIds.OrderByDescending(id => gameState.GetRoundsWon(id)).ToList();
        }
    }
}
