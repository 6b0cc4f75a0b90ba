// Stand-in for the game plugin's ServerConnection: the client end of the stand-in game server (TCP, one JSON message a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using com.zenmerix;
using com.zenmerix.async;
using com.zenmerix.game.push;
using Newtonsoft.Json.Linq;

namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// Client end of the game server. Requests are written at once; a reader thread queues what
    /// arrives and Update raises it as events on the calling thread. A lost connection is retried
    /// for ReconnectSeconds, then signed in again with the last credentials.
    /// </summary>
    public class ServerConnection
    {
        /// <summary>Connection states, in increasing order.</summary>
        public enum EConnectionState { Disconnected, Connecting, Connected, Authenticated }

        private readonly string _host;
        private readonly int _port;
        private readonly Queue<Action> _received = new Queue<Action>();
        private readonly object _sendLock = new object();
        private volatile EConnectionState _state;
        private volatile int _generation;
        private volatile bool _reconnecting;
        private TcpClient _tcp;
        private StreamWriter _writer;
        private object _credentials;

        /// <summary>Connection to host:port (not opened yet).</summary>
        public ServerConnection(string host, int port)
        {
            _host = host;
            _port = port;
        }

        /// <summary>Where the connection stands.</summary>
        public EConnectionState ConnectionState => _state;

        /// <summary>How long a lost connection is retried, in seconds.</summary>
        public float ReconnectSeconds { get; set; } = 5f;

        #region Events

        /// <summary>The connection is open.</summary>
        public event Action ConnectedToServerEvent;
        /// <summary>The connection closed (Disconnect, lost, or could not open).</summary>
        public event Action DisconnectedFromServerEvent;
        /// <summary>A lost connection is open again and signed in again.</summary>
        public event Action ReconnectedToServerEvent;
        /// <summary>A lost connection could not be opened again.</summary>
        public event Action CantReconnectToServerEvent;
        /// <summary>Signed in.</summary>
        public event Action<AsyncConnectedRequest> AsyncConnectedEvent;
        /// <summary>Sign-in refused.</summary>
        public event Action<AsyncConnectionErrorRequest> AsyncConnectionErrorEvent;
        /// <summary>The players in the lobby (sent on every change while in the lobby).</summary>
        public event Action<List<SmallPlayer>> LobbyPlayerListEvent;
        /// <summary>The friend list.</summary>
        public event Action<AsyncBuddyListContentRequest> AsyncBuddyListContentEvent;
        /// <summary>The ignore list.</summary>
        public event Action<AsyncIgnoreListContentRequest> AsyncIgnoreListContentEvent;
        /// <summary>A player's info.</summary>
        public event Action<LobbyPlayerInfoRequest> LobbyPlayerInfoEvent;
        /// <summary>Open games (on WhatsNewPussycat and on every change while in the lobby).</summary>
        public event Action<GameList> LobbyGameListEvent;
        /// <summary>All this player's games (WhatsNewPussycat(), and when an invitation game starts).</summary>
        public event Action<List<StatusReport>> GameStatusReportAllEvent;
        /// <summary>This player's open game was created.</summary>
        public event Action<LobbyGameCreatedRequest> LobbyGameCreatedEvent;
        /// <summary>A game started, or an invitation game was made.</summary>
        public event Action<GameCreatedRequest> GameCreatedEvent;
        /// <summary>A player joined a waiting game of this player.</summary>
        public event Action<LobbyNewPlayerRequest> LobbyNewPlayerEvent;
        /// <summary>A player left a waiting game of this player.</summary>
        public event Action<LobbyPlayerLeftGameRequest> LobbyPlayerLeftGameEvent;
        /// <summary>Joining was refused.</summary>
        public event Action<LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;
        /// <summary>An invited player answered.</summary>
        public event Action<InvitationAnsweredRequest> InvitationAnsweredEvent;
        /// <summary>Game data: game id, sender's game-local id, the message object as sent.</summary>
        public event Action<int, int, object> MultiCastDataEvent;
        /// <summary>A game player came into or left the game.</summary>
        public event Action<GamePresenceRequest> GamePresenceEvent;
        /// <summary>A player came back into a started game.</summary>
        public event Action<PlayerJoinedGameRequest> PlayerJoinedGameEvent;
        /// <summary>A player is out of a game (timed out, forfeit, quit).</summary>
        public event Action<PlayerTimeoutRequest> PlayerTimeoutEvent;
        /// <summary>A game was aborted.</summary>
        public event Action<GameAbortedRequest> GameAbortedEvent;
        /// <summary>A game is over and its outcome final.</summary>
        public event Action<GameOverRequest> GameOverEvent;
        /// <summary>A chat line in a game.</summary>
        public event Action<ChatMessageRequest> ChatMessageEvent;

        #endregion

        #region Connection

        /// <summary>Opens the connection in the background; ConnectedToServerEvent (or DisconnectedFromServerEvent) follows.</summary>
        public void Connect()
        {
            if (_state != EConnectionState.Disconnected)
            {
                return;
            }
            _state = EConnectionState.Connecting;
            int generation = ++_generation;
            new Thread(() => Run(generation)) { IsBackground = true }.Start();
        }

        /// <summary>Closes the connection, drops what was not raised yet and raises DisconnectedFromServerEvent.</summary>
        public void Disconnect()
        {
            _generation++;
            _reconnecting = false;
            lock (_sendLock)
            {
                _tcp?.Close();
                _tcp = null;
                _writer = null;
            }
            _state = EConnectionState.Disconnected;
            lock (_received)
            {
                _received.Clear();
            }
            DisconnectedFromServerEvent?.Invoke();
        }

        /// <summary>Raises the received messages as events, on the calling thread.</summary>
        public void Update()
        {
            while (true)
            {
                Action action;
                lock (_received)
                {
                    if (_received.Count == 0)
                    {
                        return;
                    }
                    action = _received.Dequeue();
                }
                action();
            }
        }

        // Background thread of one Connect: opens, reads, and on a loss retries then signs in again.
        private void Run(int generation)
        {
            TcpClient tcp = Open(generation);
            if (tcp == null)
            {
                _state = EConnectionState.Disconnected;
                Post(generation, () => DisconnectedFromServerEvent?.Invoke());
                return;
            }
            Post(generation, () => ConnectedToServerEvent?.Invoke());
            while (true)
            {
                Read(tcp, generation);
                if (generation != _generation)
                {
                    return;
                }
                _state = EConnectionState.Connecting;
                Post(generation, () => DisconnectedFromServerEvent?.Invoke());
                DateTime until = DateTime.UtcNow.AddSeconds(ReconnectSeconds);
                while ((tcp = Open(generation)) == null && DateTime.UtcNow < until && generation == _generation)
                {
                    Thread.Sleep(200);
                }
                if (generation != _generation)
                {
                    return;
                }
                if (tcp == null)
                {
                    _state = EConnectionState.Disconnected;
                    Post(generation, () => CantReconnectToServerEvent?.Invoke());
                    return;
                }
                if (_credentials != null)
                {
                    // ReconnectedToServerEvent is raised when the sign-in answer arrives.
                    _reconnecting = true;
                    Send("AuthenticateUser", _credentials);
                }
                else
                {
                    Post(generation, () => ReconnectedToServerEvent?.Invoke());
                }
            }
        }

        private TcpClient Open(int generation)
        {
            try
            {
                TcpClient tcp = new TcpClient(_host, _port) { NoDelay = true };
                lock (_sendLock)
                {
                    if (generation != _generation)
                    {
                        tcp.Close();
                        return null;
                    }
                    _tcp = tcp;
                    _writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
                }
                _state = EConnectionState.Connected;
                return tcp;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        // Reads lines until the connection ends.
        private void Read(TcpClient tcp, int generation)
        {
            try
            {
                StreamReader reader = new StreamReader(tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null && generation == _generation)
                {
                    try
                    {
                        Receive(Wire.Parse(line), generation);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ServerConnection: bad message: " + e.Message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            tcp.Close();
        }

        private void Post(int generation, Action action)
        {
            lock (_received)
            {
                if (generation == _generation)
                {
                    _received.Enqueue(action);
                }
            }
        }

        // Reads one message's payload and queues the raising of its event.
        private void On<T>(JToken data, int generation, Func<Action<T>> handlers)
        {
            T value = data.ToObject<T>(Wire.Serializer);
            Post(generation, () => handlers()?.Invoke(value));
        }

        private void Receive(JObject message, int generation)
        {
            JToken d = message["data"] ?? new JObject();
            switch ((string)message["type"])
            {
                case "AsyncConnected":
                    _state = EConnectionState.Authenticated;
                    if (_reconnecting)
                    {
                        _reconnecting = false;
                        Post(generation, () => ReconnectedToServerEvent?.Invoke());
                    }
                    else
                    {
                        On(d, generation, () => AsyncConnectedEvent);
                    }
                    break;
                case "AsyncConnectionError":
                    if (_reconnecting)
                    {
                        _reconnecting = false;
                        Post(generation, () => CantReconnectToServerEvent?.Invoke());
                    }
                    else
                    {
                        On(d, generation, () => AsyncConnectionErrorEvent);
                    }
                    break;
                case "LobbyPlayerList": On(d, generation, () => LobbyPlayerListEvent); break;
                case "AsyncBuddyListContent": On(d, generation, () => AsyncBuddyListContentEvent); break;
                case "AsyncIgnoreListContent": On(d, generation, () => AsyncIgnoreListContentEvent); break;
                case "LobbyPlayerInfo": On(d, generation, () => LobbyPlayerInfoEvent); break;
                case "LobbyGameList": On(d, generation, () => LobbyGameListEvent); break;
                case "GameStatusReportAll": On(d, generation, () => GameStatusReportAllEvent); break;
                case "LobbyGameCreated": On(d, generation, () => LobbyGameCreatedEvent); break;
                case "GameCreated": On(d, generation, () => GameCreatedEvent); break;
                case "LobbyNewPlayer": On(d, generation, () => LobbyNewPlayerEvent); break;
                case "LobbyPlayerLeftGame": On(d, generation, () => LobbyPlayerLeftGameEvent); break;
                case "LobbyJoinDenied": On(d, generation, () => LobbyJoinDeniedEvent); break;
                case "InvitationAnswered": On(d, generation, () => InvitationAnsweredEvent); break;
                case "GamePresence": On(d, generation, () => GamePresenceEvent); break;
                case "PlayerJoinedGame": On(d, generation, () => PlayerJoinedGameEvent); break;
                case "PlayerTimeout": On(d, generation, () => PlayerTimeoutEvent); break;
                case "GameAborted": On(d, generation, () => GameAbortedEvent); break;
                case "GameOver": On(d, generation, () => GameOverEvent); break;
                case "ChatMessage": On(d, generation, () => ChatMessageEvent); break;
                case "GameData":
                    GameDataRequest data = d.ToObject<GameDataRequest>(Wire.Serializer);
                    object decoded = Wire.Decode(data.data);
                    Post(generation, () => MultiCastDataEvent?.Invoke(data.game_id, data.from, decoded));
                    break;
            }
        }

        private void Send(string type, object data = null)
        {
            string line = Wire.Line(type, data);
            lock (_sendLock)
            {
                try
                {
                    _writer?.WriteLine(line);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // A lost connection is noticed by the reader thread.
                }
            }
        }

        #endregion

        #region Sign-in, lobby, friends

        /// <summary>Signs in; the first sign-in of a login sets its password (session and device are not sent). Answer: AsyncConnectedEvent or AsyncConnectionErrorEvent.</summary>
        public void AuthenticateUser(string login, string password, string session, Devices.Type deviceType, byte[] deviceToken)
        {
            _credentials = new { login, password };
            Send("AuthenticateUser", _credentials);
        }

        /// <summary>Enters the lobby (and leaves any game): LobbyPlayerListEvent to all in the lobby.</summary>
        public void EnterLobbyRequest() => Send("EnterLobby");

        /// <summary>Leaves the lobby.</summary>
        public void ExitLobbyRequest() => Send("ExitLobby");

        /// <summary>Asks for the friend list: AsyncBuddyListContentEvent.</summary>
        public void AsyncBuddyListRequest() => Send("BuddyList");

        /// <summary>Asks for the ignore list: AsyncIgnoreListContentEvent.</summary>
        public void AsyncIgnoreListRequest() => Send("IgnoreList");

        /// <summary>Makes a player a friend (and no longer ignored).</summary>
        public void AddBuddy(int wwwId) => Send("AddBuddy", new { w_w_w_id = wwwId });

        /// <summary>Removes a friend.</summary>
        public void RemoveBuddy(int wwwId) => Send("RemoveBuddy", new { w_w_w_id = wwwId });

        /// <summary>Ignores a player (and no longer a friend).</summary>
        public void AddToIgnore(int wwwId) => Send("AddToIgnore", new { w_w_w_id = wwwId });

        /// <summary>Stops ignoring a player.</summary>
        public void RemoveFromIgnore(int wwwId) => Send("RemoveFromIgnore", new { w_w_w_id = wwwId });

        /// <summary>Asks for a player's info: LobbyPlayerInfoEvent.</summary>
        public void AskPlayerInfoRequest(int wwwId) => Send("PlayerInfo", new { w_w_w_id = wwwId });

        /// <summary>Asks for the open games and all this player's games: LobbyGameListEvent then GameStatusReportAllEvent.</summary>
        public void WhatsNewPussycat() => Send("WhatsNew");

        /// <summary>Asks to hear of one game's progress: the stand-in server tells its players unasked, so nothing is sent.</summary>
        public void WhatsNewPussycat(int gameId)
        {
        }

        #endregion

        #region Lobby games

        /// <summary>Creates an open game: LobbyGameCreatedEvent. options is unused.</summary>
        public void CreateOnlineGame(GameConfiguration configuration, string password, object options)
        {
            Send("CreateOnlineGame", new { configuration, password });
        }

        /// <summary>Creates an invitation game with these players (the sender is added if missing): GameCreatedEvent with invited_by to all.</summary>
        public void CreateInvitationGame(GameConfiguration configuration, List<int> wwwIds)
        {
            Send("CreateInvitationGame", new { configuration, w_w_w_ids = wwwIds });
        }

        /// <summary>Joins an open game: LobbyNewPlayerEvent to its players, or LobbyJoinDeniedEvent. options is unused.</summary>
        public void LobbyJoinGameRequest(int gameId, string password, object options)
        {
            Send("JoinGame", new { game_id = gameId, password });
        }

        /// <summary>Leaves a waiting game (an invitation game: declines it).</summary>
        public void LobbyLeaveGameRequest(int gameId) => Send("LeaveWaitingGame", new { game_id = gameId });

        /// <summary>Accepts an invitation.</summary>
        public void AcceptInvitation(int gameId) => Send("AcceptInvitation", new { game_id = gameId });

        /// <summary>Declines an invitation (cancels the game for all).</summary>
        public void DeclineInvitation(int gameId) => Send("DeclineInvitation", new { game_id = gameId });

        /// <summary>Comes back into a started game that this player left: PlayerJoinedGameEvent to the others.</summary>
        public void ResumeSyncGameRequest(int gameId) => Send("ResumeSyncGame", new { game_id = gameId });

        #endregion

        #region In game

        /// <summary>This player is now in this game (presence).</summary>
        public void SwitchedToGameRequest(int gameId) => Send("SwitchedToGame", new { game_id = gameId });

        /// <summary>Leaves a started game for now; it shows IN_PROGRESS and can be resumed.</summary>
        public void LeaveGameRequest(int gameId) => Send("LeaveGame", new { game_id = gameId });

        /// <summary>Sends a message object to these game-local ids (the sender too if listed).</summary>
        public void MultiCastDataRequest(int gameId, List<int> localIds, object message)
        {
            Send("MultiCastData", new { game_id = gameId, to = localIds, data = Wire.Encode(message) });
        }

        /// <summary>Stores the game state and turn order on the server.</summary>
        public void CommitRequest(int gameId, object state, List<int> nextPlayerIds)
        {
            Send("Commit", new { game_id = gameId, state = Wire.Encode(state), next_player_ids = nextPlayerIds });
        }

        /// <summary>Ends the game with (game-local id, score) best first: GameOverEvent to all.</summary>
        public void GameOverRequest(int gameId, List<RentaBex.Common.Plugin.Utils.Tuple<int, int>> ranking, object state)
        {
            List<PlayerScore> scores = ranking.ConvertAll(t => new PlayerScore { player_id = t.Item1, score = t.Item2 });
            Send("GameOver", new { game_id = gameId, ranking = scores, state = Wire.Encode(state) });
        }

        /// <summary>Confirms the outcome was seen (playerId unused: the sender confirms).</summary>
        public void GameOutcomeConfirmationRequest(int gameId, int playerId) => Send("GameOutcomeConfirmation", new { game_id = gameId });

        /// <summary>Confirms the abort was seen (playerId unused: the sender confirms).</summary>
        public void GameAbortedConfirmationRequest(int gameId, int playerId) => Send("GameAbortedConfirmation", new { game_id = gameId });

        /// <summary>Forfeits: PlayerTimeoutEvent (forfeit) to all, GameAbortedEvent if fewer than two remain.</summary>
        public void GameForfeitRequest(int gameId) => Send("Forfeit", new { game_id = gameId });

        /// <summary>Sends a chat line to the game's players (the sender too): ChatMessageEvent.</summary>
        public void ChatRequest(int gameId, string text) => Send("Chat", new { game_id = gameId, text });

        #endregion
    }
}
