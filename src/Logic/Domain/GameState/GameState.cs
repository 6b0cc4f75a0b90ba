using System.Collections.Generic;

namespace RentaBex.PlayReal.Samples.Logic.Domain.GameState
{
    /// <summary>
    /// What the game engine computes by replaying an event log: dice faces, sums of the current
    /// round and rounds won. The evaluations read it.
    /// </summary>
    public class GameState
    {
        /// <summary>
        /// Local ids of the players (1 to the player count of GameInitialized).
        /// </summary>
        public List<int> PlayerIds { get; set; } = new List<int>();

        /// <summary>
        /// Rounds won a game needs (the engine's MaxScore).
        /// </summary>
        public int MaxScore { get; set; }

        /// <summary>
        /// Current face of each die by index; 0 while the die was never rolled.
        /// </summary>
        public List<int> Faces { get; set; } = new List<int>() { 0, 0, 0 };

        /// <summary>
        /// Faces after each player's latest roll, by local id.
        /// </summary>
        public Dictionary<int, List<int>> LastDiceValues { get; set; } = new Dictionary<int, List<int>>();

        /// <summary>
        /// Sum after each player's last roll in the current round, by local id; a player missing
        /// here has not rolled since the last RoundEnded.
        /// </summary>
        public Dictionary<int, int> RoundSums { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Rounds won by each player, by local id.
        /// </summary>
        public Dictionary<int, int> RoundsWon { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Winners of the last ended round (empty before the first RoundEnded).
        /// </summary>
        public List<int> LastRoundWinners { get; set; } = new List<int>();

        /// <summary>
        /// Rounds won by a player.
        /// </summary>
        public int GetRoundsWon(int playerLocalId)
        {
            int rounds;
            return this.RoundsWon.TryGetValue(playerLocalId, out rounds) ? rounds : 0;
        }
    }
}
