using System;
using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Domain.GameState.Events
{
    /// <summary>
    /// First event of a game: who starts, the seed of the dice and how many players play.
    /// </summary>
    public class GameInitialized : IEvent
    {
        /// <summary>
        /// Creates the event, timed now.
        /// </summary>
        public GameInitialized(int playerLocalId, int seed, int playersCount)
        {
            this.PlayerLocalID = playerLocalId;
            this.Seed = seed;
            this.PlayersCount = playersCount;
            this.Time = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Local id of the first player.
        /// </summary>
        public int PlayerLocalID { get; set; }

        /// <summary>
        /// Seed of the random draws that give the dice values.
        /// </summary>
        public int Seed { get; set; }

        /// <summary>
        /// Number of players (local ids 1 to PlayersCount).
        /// </summary>
        public int PlayersCount { get; set; }

        /// <summary>
        /// When the game started, in DateTime ticks.
        /// </summary>
        public long Time { get; set; }
    }
}
