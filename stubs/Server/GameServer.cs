// Stand-in for the game's server: keeps accounts, lobby, friends, games and invitations in memory and routes game data and chat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.zenmerix;
using com.zenmerix.async;
using Newtonsoft.Json.Linq;
using Mode = com.zenmerix.async.GameConfiguration.GameMode;
using Out = com.zenmerix.async.PlayerTimeoutRequest.PlayerStatus;

namespace GameServerStandIn
{
    /// <summary>
    /// In-memory game server on TCP, one JSON message a line (com.zenmerix.Wire). Each request is
    /// handled under one lock; game state and messages are stored and passed on as the text they came in.
    /// </summary>
    public class GameServer
    {
        private class Account
        {
            public int Id;
            public string Login, Password;
            public int Played, Won;
            public List<int> Buddies = new List<int>(), Ignores = new List<int>();
            public Client Client;
            public bool InLobby;
        }

        private class Client
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public Account Account;
        }

        private class Member
        {
            public Account Account;
            public int Id;
            public bool Present, Accepted, Confirmed;
            public Out? Out;
        }

        private class Game
        {
            public int Id, InvitedBy;
            public GameConfiguration Conf;
            public string Password, State;
            public GameStatus Status;
            public List<Member> Members = new List<Member>();
            public List<int> Next = new List<int>();
            public DateTime TurnStart;
        }

        // Every account's karma and rank score (they never change here).
        private const int Karma = 50, RankScore = 1000;

        private readonly object _gate = new object();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<Client> _clients = new List<Client>();
        private readonly List<Game> _games = new List<Game>();
        private readonly int _port;
        private TcpListener _listener;
        private Timer _timer;
        private int _lastGameId;

        /// <summary>A server for this port (0 picks a free one when started).</summary>
        public GameServer(int port)
        {
            _port = port;
        }

        /// <summary>The listening port (after Start).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Starts listening and the turn timer.</summary>
        public void Start()
        {
            _listener = new TcpListener(IPAddress.Any, _port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            _timer = new Timer(_ => { lock (_gate) CheckTimeouts(); }, null, 200, 200);
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            _timer?.Dispose();
            _listener?.Stop();
            lock (_gate)
            {
                _clients.ToList().ForEach(c => c.Tcp.Close());
            }
        }

        #region Connections

        private void Accept()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                tcp.NoDelay = true;
                Client client = new Client { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true } };
                lock (_gate)
                {
                    _clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(Client client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.Tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_gate)
                    {
                        try
                        {
                            Handle(client, Wire.Parse(line));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("GameServer: bad request: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            client.Tcp.Close();
            lock (_gate)
            {
                _clients.Remove(client);
                Unbind(client);
            }
        }

        // Detaches a connection from its account: out of the lobby, absent from its games.
        private void Unbind(Client client)
        {
            Account account = client.Account;
            client.Account = null;
            if (account == null || account.Client != client)
            {
                return;
            }
            account.Client = null;
            SetAbsentEverywhere(account);
            if (account.InLobby)
            {
                account.InLobby = false;
                PushLobbyList();
            }
        }

        private void Send(Client client, string type, object data)
        {
            try
            {
                client.Writer.WriteLine(Wire.Line(type, data));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private void Send(Account account, string type, object data)
        {
            if (account.Client != null)
            {
                Send(account.Client, type, data);
            }
        }

        #endregion

        #region Requests

        private void Handle(Client client, JObject message)
        {
            string type = (string)message["type"];
            JObject d = message["data"] as JObject ?? new JObject();
            if (type == "AuthenticateUser")
            {
                SignIn(client, (string)d["login"], (string)d["password"] ?? string.Empty);
                return;
            }
            Account a = client.Account;
            if (a == null)
            {
                return;
            }
            Account target = _accounts.Find(x => x.Id == ((int?)d["w_w_w_id"] ?? -1));
            Game g = _games.Find(x => x.Id == ((int?)d["game_id"] ?? -1));
            Member m = g?.Members.Find(x => x.Account == a);
            if (m == null && d["game_id"] != null && type != "JoinGame")
            {
                // Requests about a game, other than joining it, come from its players only.
                return;
            }
            switch (type)
            {
                case "EnterLobby":
                    a.InLobby = true;
                    SetAbsentEverywhere(a);
                    PushLobbyList();
                    break;
                case "ExitLobby":
                    a.InLobby = false;
                    PushLobbyList();
                    break;
                case "BuddyList":
                    Send(a, "AsyncBuddyListContent", new AsyncBuddyListContentRequest { buddies = ListOf(a.Buddies) });
                    break;
                case "IgnoreList":
                    Send(a, "AsyncIgnoreListContent", new AsyncIgnoreListContentRequest { ignores = ListOf(a.Ignores) });
                    break;
                case "AddBuddy":
                case "AddToIgnore":
                    if (target != null && target != a)
                    {
                        List<int> into = type == "AddBuddy" ? a.Buddies : a.Ignores;
                        (type == "AddBuddy" ? a.Ignores : a.Buddies).Remove(target.Id);
                        if (!into.Contains(target.Id))
                        {
                            into.Add(target.Id);
                        }
                    }
                    break;
                case "RemoveBuddy":
                case "RemoveFromIgnore":
                    (type == "RemoveBuddy" ? a.Buddies : a.Ignores).Remove(target?.Id ?? -1);
                    break;
                case "PlayerInfo":
                    if (target != null)
                    {
                        Send(a, "LobbyPlayerInfo", new LobbyPlayerInfoRequest
                        {
                            player = PlayerOf(target), karma = Karma, rankscore = RankScore,
                            games_played = target.Played, games_won = target.Won,
                        });
                    }
                    break;
                case "WhatsNew":
                    Send(a, "LobbyGameList", OpenGames(a));
                    Send(a, "GameStatusReportAll", Reports(a));
                    break;
                case "CreateOnlineGame":
                    CreateOnlineGame(a, d["configuration"].ToObject<GameConfiguration>(Wire.Serializer), (string)d["password"]);
                    break;
                case "CreateInvitationGame":
                    CreateInvitationGame(a, d["configuration"].ToObject<GameConfiguration>(Wire.Serializer), d["w_w_w_ids"].ToObject<List<int>>());
                    break;
                case "JoinGame":
                    if (m == null)
                    {
                        Join(a, g, (string)d["password"] ?? string.Empty);
                    }
                    break;
                case "LeaveWaitingGame":
                    if (g.Status == GameStatus.WAITING_PLAYERS)
                    {
                        LeaveWaitingGame(g, m);
                    }
                    else if (g.Status == GameStatus.WAITING_INVITES_CONFIRMATION)
                    {
                        Answer(g, m, false);
                    }
                    else
                    {
                        SetPresent(g, m, false);
                    }
                    break;
                case "AcceptInvitation":
                case "DeclineInvitation":
                    Answer(g, m, type == "AcceptInvitation");
                    break;
                case "ResumeSyncGame":
                case "SwitchedToGame":
                    if (SetPresent(g, m, true) && type == "ResumeSyncGame")
                    {
                        ToOthers(g, a, "PlayerJoinedGame", new PlayerJoinedGameRequest { game_id = g.Id, player_id = m.Id });
                    }
                    break;
                case "LeaveGame":
                    SetPresent(g, m, false);
                    break;
                case "MultiCastData":
                    List<int> to = d["to"].ToObject<List<int>>();
                    GameDataRequest data = new GameDataRequest { game_id = g.Id, from = m.Id, data = (string)d["data"] };
                    g.Members.FindAll(x => to.Contains(x.Id) && x.Out == null).ForEach(x => Send(x.Account, "GameData", data));
                    break;
                case "Commit":
                    if (g.Status == GameStatus.PLAYING)
                    {
                        Commit(g, (string)d["state"], d["next_player_ids"].ToObject<List<int>>());
                    }
                    break;
                case "GameOver":
                    if (g.Status == GameStatus.PLAYING)
                    {
                        GameOver(g, (string)d["state"], d["ranking"].ToObject<List<PlayerScore>>());
                    }
                    break;
                case "GameOutcomeConfirmation":
                case "GameAbortedConfirmation":
                    m.Confirmed = true;
                    if (g.Members.All(x => x.Confirmed || x.Out != null))
                    {
                        _games.Remove(g);
                    }
                    break;
                case "Forfeit":
                    PlayerOut(g, m, Out.forfeit);
                    break;
                case "Chat":
                    Chat(g, a, (string)d["text"]);
                    break;
            }
        }

        // The first sign-in of a login makes the account with that password.
        private void SignIn(Client client, string login, string password)
        {
            Account account = _accounts.Find(x => x.Login == login);
            if (account == null)
            {
                account = new Account { Id = 1001 + _accounts.Count, Login = login, Password = password };
                _accounts.Add(account);
            }
            else if (account.Password != password)
            {
                Send(client, "AsyncConnectionError", new AsyncConnectionErrorRequest { code = AsyncConnectionErrorRequest.ErrorCode.wrong_password });
                return;
            }
            else if (account.Client != null && account.Client != client)
            {
                Send(client, "AsyncConnectionError", new AsyncConnectionErrorRequest { code = AsyncConnectionErrorRequest.ErrorCode.already_connected });
                return;
            }
            if (client.Account != account)
            {
                Unbind(client);
            }
            account.Client = client;
            client.Account = account;
            Send(account, "AsyncConnected", new AsyncConnectedRequest { session = Guid.NewGuid().ToString("N"), player = PlayerOf(account) });
        }

        #endregion

        #region Lobby and open games

        private void CreateOnlineGame(Account a, GameConfiguration conf, string password)
        {
            Game g = NewGame(conf, GameStatus.WAITING_PLAYERS);
            g.Password = password ?? string.Empty;
            g.Members.Add(new Member { Account = a, Id = 1 });
            Send(a, "LobbyGameCreated", new LobbyGameCreatedRequest { game = Details(g) });
            PushGameLists();
        }

        private void Join(Account a, Game g, string password)
        {
            LobbyJoinDeniedRequest.JoinError? cause =
                g == null ? LobbyJoinDeniedRequest.JoinError.game_not_found
                : g.Status != GameStatus.WAITING_PLAYERS || g.Members.Count >= g.Conf.max_players ? LobbyJoinDeniedRequest.JoinError.game_full
                : g.Conf.@private && password != g.Password ? LobbyJoinDeniedRequest.JoinError.wrong_password
                : Karma < g.Conf.min_karma ? LobbyJoinDeniedRequest.JoinError.karma_too_low
                : RankScore < g.Conf.min_rankscore ? LobbyJoinDeniedRequest.JoinError.rankscore_too_low
                : (LobbyJoinDeniedRequest.JoinError?)null;
            if (cause != null)
            {
                Send(a, "LobbyJoinDenied", new LobbyJoinDeniedRequest { cause = cause.Value });
                return;
            }
            g.Members.Add(new Member { Account = a, Id = g.Members.Count + 1 });
            LobbyNewPlayerRequest notice = new LobbyNewPlayerRequest { joining_player = a.Id, game = Details(g) };
            g.Members.ForEach(x => Send(x.Account, "LobbyNewPlayer", notice));
            if (g.Members.Count == g.Conf.max_players)
            {
                StartGame(g);
            }
            PushGameLists();
        }

        private void LeaveWaitingGame(Game g, Member m)
        {
            Player leaving = PlayerOf(g, m);
            g.Members.Remove(m);
            for (int i = 0; i < g.Members.Count; i++)
            {
                g.Members[i].Id = i + 1;
            }
            if (g.Members.Count == 0)
            {
                _games.Remove(g);
            }
            LobbyPlayerLeftGameRequest notice = new LobbyPlayerLeftGameRequest { game = Details(g), leaving_player = leaving };
            g.Members.ForEach(x => Send(x.Account, "LobbyPlayerLeftGame", notice));
            PushGameLists();
        }

        private void PushLobbyList()
        {
            List<Account> inLobby = _accounts.FindAll(x => x.InLobby);
            List<SmallPlayer> players = inLobby.ConvertAll(x => new SmallPlayer { id = x.Id, w_w_w_id = x.Id, name = x.Login, online = true });
            inLobby.ForEach(x => Send(x, "LobbyPlayerList", players));
        }

        private void PushGameLists()
        {
            _accounts.FindAll(x => x.InLobby).ForEach(x => Send(x, "LobbyGameList", OpenGames(x)));
        }

        // Games waiting for players that this player is not in.
        private GameList OpenGames(Account a)
        {
            return new GameList
            {
                games = _games.FindAll(g => g.Status == GameStatus.WAITING_PLAYERS && !g.Members.Exists(x => x.Account == a)).ConvertAll(Details),
            };
        }

        #endregion

        #region Invitations

        private void CreateInvitationGame(Account a, GameConfiguration conf, List<int> wwwIds)
        {
            Game g = NewGame(conf, GameStatus.WAITING_INVITES_CONFIRMATION);
            if (!wwwIds.Contains(a.Id))
            {
                wwwIds.Insert(0, a.Id);
            }
            foreach (Account account in wwwIds.Distinct().Select(id => _accounts.Find(x => x.Id == id)).Where(x => x != null))
            {
                g.Members.Add(new Member { Account = account, Id = g.Members.Count + 1, Accepted = account == a });
            }
            g.InvitedBy = g.Members.Find(x => x.Account == a).Id;
            g.Conf.min_players = g.Conf.max_players = g.Members.Count;
            g.Members.ForEach(x => Send(x.Account, "GameCreated", new GameCreatedRequest { details = Report(g, x), invited_by = g.InvitedBy }));
        }

        // One refusal cancels the game; when all accepted it starts.
        private void Answer(Game g, Member m, bool accept)
        {
            if (g.Status != GameStatus.WAITING_INVITES_CONFIRMATION || m.Accepted)
            {
                return;
            }
            ToOthers(g, m.Account, "InvitationAnswered", new InvitationAnsweredRequest { game_id = g.Id, accept = accept, invitee = PlayerOf(g, m) });
            m.Accepted = accept;
            if (!accept)
            {
                _games.Remove(g);
            }
            else if (g.Members.All(x => x.Accepted))
            {
                StartGame(g);
            }
        }

        #endregion

        #region Games

        private Game NewGame(GameConfiguration conf, GameStatus status)
        {
            Game g = new Game { Id = ++_lastGameId, Conf = conf, Status = status };
            _games.Add(g);
            return g;
        }

        // Turn order from first_player; players who are connected are present.
        private void StartGame(Game g)
        {
            int n = g.Members.Count;
            int first = g.Conf.game_mode == Mode.INVITATION ? g.Conf.first_player + 1 : g.Conf.first_player;
            if (first < 1 || first > n)
            {
                first = 1;
            }
            g.Status = GameStatus.PLAYING;
            g.Next = Enumerable.Range(0, n).Select(i => (first - 1 + i) % n + 1).ToList();
            g.TurnStart = DateTime.UtcNow;
            g.Members.ForEach(x => x.Present = x.Account.Client != null);
            foreach (Member x in g.Members)
            {
                if (g.Conf.game_mode == Mode.INVITATION)
                {
                    Send(x.Account, "GameStatusReportAll", Reports(x.Account));
                }
                else
                {
                    Send(x.Account, "GameCreated", new GameCreatedRequest { details = Report(g, x), invited_by = 0 });
                }
            }
        }

        private void Commit(Game g, string state, List<int> next)
        {
            g.State = state;
            next = next.FindAll(id => g.Members.Exists(x => x.Id == id));
            if (next.Count > 0)
            {
                if (g.Next.FirstOrDefault() != next[0])
                {
                    g.TurnStart = DateTime.UtcNow;
                }
                g.Next = next;
            }
        }

        private void GameOver(Game g, string state, List<PlayerScore> ranking)
        {
            g.Status = GameStatus.FINISHED;
            g.State = state;
            int best = ranking.Max(r => r.score);
            foreach (Member x in g.Members.FindAll(x => x.Out == null))
            {
                x.Account.Played++;
                if (ranking.Exists(r => r.player_id == x.Id && r.score == best))
                {
                    x.Account.Won++;
                }
                Send(x.Account, "GameOver", new GameOverRequest { game_id = g.Id });
            }
        }

        // A player is out for good, their seat staying in the turn order for a robot that a
        // remaining player's client plays; the game is aborted when fewer than two remain.
        private void PlayerOut(Game g, Member m, Out how)
        {
            if (g.Status != GameStatus.PLAYING || m.Out != null)
            {
                return;
            }
            m.Out = how;
            m.Present = false;
            if (g.Next.FirstOrDefault() == m.Id)
            {
                g.TurnStart = DateTime.UtcNow;
            }
            PlayerTimeoutRequest notice = new PlayerTimeoutRequest { game_id = g.Id, player_id = m.Id, status = how, next_player_ids = g.Next };
            g.Members.ForEach(x => Send(x.Account, "PlayerTimeout", notice));
            List<Member> remaining = g.Members.FindAll(x => x.Out == null);
            if (remaining.Count < 2)
            {
                g.Status = GameStatus.ABORTED;
                remaining.ForEach(x => Send(x.Account, "GameAborted", new GameAbortedRequest { game_id = g.Id }));
            }
        }

        // Timer: the player whose turn it is times out after the configured seconds.
        private void CheckTimeouts()
        {
            DateTime now = DateTime.UtcNow;
            foreach (Game g in _games.FindAll(x => x.Status == GameStatus.PLAYING && x.Conf.timeout > 0 && x.Next.Count > 0))
            {
                if ((now - g.TurnStart).TotalSeconds >= g.Conf.timeout)
                {
                    PlayerOut(g, g.Members.Find(x => x.Id == g.Next[0]), Out.timedout);
                }
            }
        }

        // Returns whether the presence changed (only in a started game, for a player still in it).
        private bool SetPresent(Game g, Member m, bool present)
        {
            if (g.Status != GameStatus.PLAYING || m.Out != null || m.Present == present)
            {
                return false;
            }
            m.Present = present;
            ToOthers(g, m.Account, "GamePresence", new GamePresenceRequest { game_id = g.Id, player_id = m.Id, online = present });
            return true;
        }

        private void SetAbsentEverywhere(Account a)
        {
            foreach (Game g in _games.ToList())
            {
                Member m = g.Members.Find(x => x.Account == a);
                if (m != null)
                {
                    SetPresent(g, m, false);
                }
            }
        }

        // A reader who ignores the sender gets the line without its text.
        private void Chat(Game g, Account sender, string text)
        {
            DateTime time = DateTime.Now;
            foreach (Member x in g.Members)
            {
                bool censored = x.Account.Ignores.Contains(sender.Id);
                Send(x.Account, "ChatMessage", new ChatMessageRequest
                {
                    game_id = g.Id, sender_name = sender.Login, sender_w_w_w_id = sender.Id,
                    text = censored ? null : text, time = time, censored = censored,
                });
            }
        }

        private void ToOthers(Game g, Account except, string type, object data)
        {
            g.Members.FindAll(x => x.Account != except).ForEach(x => Send(x.Account, type, data));
        }

        #endregion

        #region Views

        private static Player PlayerOf(Account a)
        {
            return new Player { id = a.Id, w_w_w_id = a.Id, name = a.Login, online = a.Client != null };
        }

        private static Player PlayerOf(Game g, Member m)
        {
            bool online = m.Account.Client != null && (g.Status != GameStatus.PLAYING || m.Present);
            return new Player { id = m.Id, w_w_w_id = m.Account.Id, name = m.Account.Login, online = online };
        }

        private PlayerList ListOf(List<int> ids)
        {
            return new PlayerList { player = ids.Select(id => PlayerOf(_accounts.Find(x => x.Id == id))).ToList() };
        }

        private static GameDetails Details(Game g)
        {
            return new GameDetails { game_id = g.Id, configuration = g.Conf, players = g.Members.ConvertAll(m => PlayerOf(g, m)) };
        }

        // The game as this member sees it: a started game is IN_PROGRESS while they are away from it.
        private static StatusReport Report(Game g, Member m)
        {
            return new StatusReport
            {
                game_id = g.Id,
                configuration = g.Conf,
                players = g.Members.ConvertAll(x => PlayerOf(g, x)),
                status = g.Status == GameStatus.PLAYING && !m.Present ? GameStatus.IN_PROGRESS : g.Status,
                next_player_ids = g.Next,
                replaced_player_ids = g.Members.FindAll(x => x.Out != null).ConvertAll(x => x.Id),
                invitation = g.Conf.game_mode != Mode.INVITATION ? null : new Invitation
                {
                    invited_by = g.InvitedBy,
                    confirmation = g.Members.FindAll(x => x.Accepted).ConvertAll(x => new Confirmation { player_id = x.Id }),
                },
                state = g.State,
            };
        }

        // This player's games that they are still in and have not confirmed the end of.
        private List<StatusReport> Reports(Account a)
        {
            return _games.Select(g => (g, m: g.Members.Find(x => x.Account == a)))
                .Where(t => t.m != null && t.m.Out == null && !t.m.Confirmed)
                .Select(t => Report(t.g, t.m)).ToList();
        }

        #endregion
    }
}
