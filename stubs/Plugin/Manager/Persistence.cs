// Stand-in for the game plugin's Persistence: the data that the scenes share.
using System.Collections.Generic;
using com.zenmerix;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;

namespace RentaBex.PlayReal.Plugin.Manager.Persistence
{
    /// <summary>Data kept across scenes by PlayRealManager.</summary>
    public class Persistence
    {
        /// <summary>The server session of the signed-in player.</summary>
        public string Session { get; set; }

        /// <summary>The signed-in player.</summary>
        public Player ConnectedPlayer { get; set; }

        /// <summary>The online game being joined or played.</summary>
        public IGameDetails CurrentGameDetails { get; set; }

        /// <summary>The kind of the current game.</summary>
        public GameType GameType { get; set; }

        /// <summary>The seats of a local game.</summary>
        public List<IPlayerSeat> PlayerSeats { get; set; }

        /// <summary>The state of the replay to show.</summary>
        public GameStateBase GameState { get; set; }

        /// <summary>Account ids (w_w_w_id) of the players who accepted the current invitation.</summary>
        public List<int> InvitationAcceptedByPlayers { get; set; }
    }
}
