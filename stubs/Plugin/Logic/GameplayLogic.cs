// Stand-in for the game plugin's gameplay interfaces, as DistantGameplayComponent calls them.
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Domain.Players;

namespace RentaBex.PlayReal.Plugin.Logic.Gameplay
{
    /// <summary>A game's turn flow over a state of type TState.</summary>
    public interface IGameplayLogic<TState>
    {
        /// <summary>The game's state.</summary>
        TState GameState { get; set; }

        /// <summary>The game's seats.</summary>
        List<IPlayerSeat> PlayersSeats { get; set; }

        /// <summary>The seat that plays now.</summary>
        IPlayerSeat CurrentPlayer { get; }

        /// <summary>Sets the turn order; its head plays.</summary>
        void UpdateNextPlayer(List<int> nextPlayers, bool canPlayAI);

        /// <summary>Ends the game with its outcome shown.</summary>
        void SetGameOutcome(bool saveGameLocally);
    }

    /// <summary>A game played through the server, with messages of type TMessage.</summary>
    public interface IDistantGameplayLogic<TState, TMessage> : IGameplayLogic<TState>
    {
        /// <summary>A status report of the game arrived.</summary>
        void RefreshGameStatus(StatusReport statusReport);

        /// <summary>A seat's Online changed.</summary>
        void PlayerPresenceUpdated();

        /// <summary>The server aborted the game.</summary>
        void GameAborted(GameAbortedRequest gameAbortedRequest);

        /// <summary>The local player left the game (timeout, forfeit, quit, replaced).</summary>
        void LocalPlayerQuitGame(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus);

        /// <summary>Another player left the game.</summary>
        void OtherPlayerQuitGame(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus);

        /// <summary>A player joined the game.</summary>
        void PlayerJoinGame(DistantPlayerSeat distantPlayerSeat);

        /// <summary>A message from another player arrived.</summary>
        void MessageReceived(TMessage message);

        /// <summary>The server declared the game over.</summary>
        void SetGameOver();
    }
}
