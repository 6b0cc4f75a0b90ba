using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Domain.GameState.Events
{
    /// <summary>
    /// A player ended their turn.
    /// </summary>
    public class TurnEnded : IEvent
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public TurnEnded(int playerLocalId)
        {
            this.PlayerLocalID = playerLocalId;
        }

        /// <summary>
        /// Local id of the player whose turn ended.
        /// </summary>
        public int PlayerLocalID { get; set; }
    }
}
