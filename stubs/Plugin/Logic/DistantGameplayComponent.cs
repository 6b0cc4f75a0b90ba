// Stand-in for the game plugin's DistantGameplayComponent: joins a distant gameplay logic to the game server.
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;

namespace RentaBex.PlayReal.Plugin.Logic.Gameplay
{
    /// <summary>
    /// Passes the server's notices about the current game to a distant gameplay logic, and the
    /// logic's commits and leaving to the server. Notices about other games are ignored. The seat
    /// of a player who leaves the started game becomes a robot, which the client of the remaining
    /// player with the lowest game-local id plays.
    /// </summary>
    public class DistantGameplayComponent<TState, TMessage> where TState : GameStateBase
    {
        private readonly ServerConnection serverConnection;
        private readonly Persistence persistence;
        private readonly IDistantGameplayLogic<TState, TMessage> logic;
        private int gameId;
        private bool gameOver;

        /// <summary>Component of this logic, on this connection.</summary>
        public DistantGameplayComponent(ServerConnection serverConnection, Persistence persistence, IDistantGameplayLogic<TState, TMessage> logic)
        {
            this.serverConnection = serverConnection;
            this.persistence = persistence;
            this.logic = logic;
        }

        /// <summary>Listens to the server for the current game (Persistence.CurrentGameDetails).</summary>
        public void Init()
        {
            this.gameId = this.persistence.CurrentGameDetails.game_id;
            this.serverConnection.GameStatusReportAllEvent += this.OnStatusReports;
            this.serverConnection.MultiCastDataEvent += this.OnData;
            this.serverConnection.GamePresenceEvent += this.OnPresence;
            this.serverConnection.PlayerJoinedGameEvent += this.OnPlayerJoined;
            this.serverConnection.PlayerTimeoutEvent += this.OnPlayerOut;
            this.serverConnection.GameAbortedEvent += this.OnAborted;
            this.serverConnection.GameOverEvent += this.OnGameOver;
        }

        /// <summary>
        /// Stores the logic's state on the server with the turn order; when nextPlayer, the order
        /// first moves on one (head to tail) in the state itself, so later sends of it carry it.
        /// </summary>
        public void CommitAction(bool nextPlayer)
        {
            List<int> nextPlayers = this.logic.GameState.NextPlayers;
            if (nextPlayer)
            {
                nextPlayers.Add(nextPlayers[0]);
                nextPlayers.RemoveAt(0);
            }
            this.serverConnection.CommitRequest(this.gameId, this.logic.GameState, nextPlayers);
        }

        /// <summary>Tells the server the player leaves the game for now (it can be resumed).</summary>
        public void LeaveGame()
        {
            this.serverConnection.LeaveGameRequest(this.gameId);
        }

        /// <summary>Stops listening to the server.</summary>
        public void Dispose()
        {
            this.serverConnection.GameStatusReportAllEvent -= this.OnStatusReports;
            this.serverConnection.MultiCastDataEvent -= this.OnData;
            this.serverConnection.GamePresenceEvent -= this.OnPresence;
            this.serverConnection.PlayerJoinedGameEvent -= this.OnPlayerJoined;
            this.serverConnection.PlayerTimeoutEvent -= this.OnPlayerOut;
            this.serverConnection.GameAbortedEvent -= this.OnAborted;
            this.serverConnection.GameOverEvent -= this.OnGameOver;
        }

        // Seats (made once, in the report's order of game-local ids, then only their presence and
        // robots), the stored state unless the local one is longer, and the turn order, from the
        // current game's report.
        private void OnStatusReports(List<StatusReport> reports)
        {
            StatusReport report = reports.Find(r => r.game_id == this.gameId);
            if (report == null)
                return;

            if (this.logic.PlayersSeats.Count == 0)
            {
                this.logic.PlayersSeats = report.players.ConvertAll<IPlayerSeat>(p => p.w_w_w_id == this.persistence.ConnectedPlayer.w_w_w_id
                    ? new LocalPlayerSeat(p)
                    : new DistantPlayerSeat(p, p.online));
            }
            else
            {
                report.players.ForEach(p => { if (this.Seat(p.id) is DistantPlayerSeat seat) seat.Online = p.online; });
            }
            report.replaced_player_ids.ForEach(this.ReplaceByRobot);

            TState stored = report.GetState<TState>();
            if (stored != null && stored.Events.Count >= this.logic.GameState.Events.Count)
                this.logic.GameState = stored;

            this.logic.UpdateNextPlayer(report.next_player_ids, this.PlaysRobots());
            this.logic.RefreshGameStatus(report);
        }

        // Messages of a finished game (the NEXTPLAYER sent after the game over) are dropped. When a
        // message passes the turn to a robot, the client that plays robots starts it.
        private void OnData(int gameId, int from, object message)
        {
            if (gameId == this.gameId && !this.gameOver && message is TMessage received)
            {
                IPlayerSeat playing = this.logic.CurrentPlayer;
                this.logic.MessageReceived(received);
                if (this.logic.CurrentPlayer != playing && this.logic.CurrentPlayer is RobotPlayerSeat && this.PlaysRobots())
                    this.logic.UpdateNextPlayer(this.logic.GameState.NextPlayers, true);
            }
        }

        private void OnPresence(GamePresenceRequest request)
        {
            if (request.game_id == this.gameId && this.Seat(request.player_id) is DistantPlayerSeat seat)
            {
                seat.Online = request.online;
                this.logic.PlayerPresenceUpdated();
            }
        }

        // The seat is already online: the server's presence notice comes first.
        private void OnPlayerJoined(PlayerJoinedGameRequest request)
        {
            if (request.game_id == this.gameId && this.Seat(request.player_id) is DistantPlayerSeat seat)
                this.logic.PlayerJoinGame(seat);
        }

        // When at least two players remain, the seat becomes a robot. The robot goes on with the
        // turn of the player who left, or with its own when this client has just come to play robots.
        private void OnPlayerOut(PlayerTimeoutRequest request)
        {
            IPlayerSeat seat = request.game_id == this.gameId ? this.Seat(request.player_id) : null;
            if (seat == null)
                return;

            // The local player's seat is the only LocalPlayerSeat; another player out of the game
            // is no longer present in it (as the server's reports say).
            if (seat is DistantPlayerSeat distant)
            {
                this.logic.OtherPlayerQuitGame(seat, request.status);
                distant.Online = false;
                this.logic.PlayerPresenceUpdated();
            }
            else
                this.logic.LocalPlayerQuitGame(seat, request.status);

            if (this.logic.PlayersSeats.FindAll(s => !(s is RobotPlayerSeat) && s != seat).Count < 2)
                return;

            bool playedRobots = this.PlaysRobots();
            this.ReplaceByRobot(seat.LocalId);
            bool playsRobots = this.PlaysRobots();
            if (this.logic.CurrentPlayer == seat || (this.logic.CurrentPlayer is RobotPlayerSeat && playsRobots && !playedRobots))
                this.logic.UpdateNextPlayer(request.next_player_ids, playsRobots);
        }

        private void OnAborted(GameAbortedRequest request)
        {
            if (request.game_id == this.gameId)
                this.logic.GameAborted(request);
        }

        private void OnGameOver(GameOverRequest request)
        {
            if (request.game_id == this.gameId)
            {
                this.gameOver = true;
                this.logic.SetGameOver();
                this.logic.SetGameOutcome(false);
            }
        }

        private IPlayerSeat Seat(int localId)
        {
            return this.logic.PlayersSeats.Find(s => s.LocalId == localId);
        }

        // The seat, under the same game-local id and name, is played by a robot from now on.
        private void ReplaceByRobot(int localId)
        {
            int index = this.logic.PlayersSeats.FindIndex(s => s.LocalId == localId);
            if (index >= 0 && !(this.logic.PlayersSeats[index] is RobotPlayerSeat))
                this.logic.PlayersSeats[index] = new RobotPlayerSeat(localId, this.logic.PlayersSeats[index].Name);
        }

        // The remaining player with the lowest game-local id plays the robots; on their client only.
        private bool PlaysRobots()
        {
            return this.logic.PlayersSeats.Find(s => !(s is RobotPlayerSeat)) is LocalPlayerSeat;
        }
    }
}
