using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Domain.GameState.Events
{
    /// <summary>
    /// The round ended, after the turn of this player.
    /// </summary>
    public class RoundEnded : IEvent
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public RoundEnded(int playerLocalId)
        {
            this.PlayerLocalID = playerLocalId;
        }

        /// <summary>
        /// Local id of the player who played last in the round.
        /// </summary>
        public int PlayerLocalID { get; set; }
    }
}
