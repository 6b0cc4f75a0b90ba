using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Domain.GameState.Events
{
    /// <summary>
    /// A player changed which dice are picked for the next roll.
    /// </summary>
    public class DiceSelected : IEvent
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public DiceSelected(int playerLocalId, List<bool> selectedDice)
        {
            this.PlayerLocalID = playerLocalId;
            this.SelectedDice = selectedDice;
        }

        /// <summary>
        /// Local id of the player who picked.
        /// </summary>
        public int PlayerLocalID { get; set; }

        /// <summary>
        /// Selection of each die, by die index.
        /// </summary>
        public List<bool> SelectedDice { get; set; }
    }
}
