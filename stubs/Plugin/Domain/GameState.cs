// Stand-in for the game plugin's game state: the event log, the turn order and the seats.
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.Players;

namespace RentaBex.PlayReal.Plugin.Domain.GameState
{
    /// <summary>Marker of a game event kept in the log.</summary>
    public interface IEvent
    {
    }

    /// <summary>The state of a game, saved and sent as JSON with type names.</summary>
    public class GameStateBase
    {
        /// <summary>The game's events in order.</summary>
        public List<IEvent> Events { get; set; }

        /// <summary>Local ids in turn order; the head plays.</summary>
        public List<int> NextPlayers { get; set; }

        /// <summary>The seats of the game.</summary>
        public List<IPlayerSeat> PlayerSeats { get; set; }
    }
}
