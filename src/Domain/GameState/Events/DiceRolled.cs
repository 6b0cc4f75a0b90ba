using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Domain.GameState.Events
{
    /// <summary>
    /// A player rolled some dice; the engine draws their new values from the seed.
    /// </summary>
    public class DiceRolled : IEvent
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public DiceRolled(int playerLocalId, List<int> diceIndicesRolled)
        {
            this.PlayerLocalID = playerLocalId;
            this.DiceIndicesRolled = diceIndicesRolled;
        }

        /// <summary>
        /// Local id of the player who rolled.
        /// </summary>
        public int PlayerLocalID { get; set; }

        /// <summary>
        /// Indices of the dice rolled, in draw order.
        /// </summary>
        public List<int> DiceIndicesRolled { get; set; }
    }
}
