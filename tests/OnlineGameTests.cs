using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.zenmerix.async;
using Example;
using GameServerStandIn;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using RentaBex.PlayReal.Samples.Domain.Message;
using RentaBex.PlayReal.Samples.Logic.Gameplay;
using UnityEngine;
using Xunit;
using Mode = com.zenmerix.async.GameConfiguration.GameMode;

namespace Tests
{
    /// <summary>Online games: Alice in the game scene, Bob through his own DistantGameplayLogic.</summary>
    public class OnlineGameTests : ClientTest, IDisposable
    {
        readonly StringWriter errors = new StringWriter();
        readonly TextWriter stderr = Console.Error;
        Peer bob;
        DistantGameplayLogic logic; // Bob's
        int gameId;

        public OnlineGameTests() => Console.SetError(errors);

        // Also fails the test when a handler failed (the engine logs it to stderr).
        public new void Dispose()
        {
            base.Dispose();
            Console.SetError(stderr);
            Assert.True(errors.ToString().Length == 0, errors.ToString());
        }

        string Show() => Commands.Execute("show");
        bool Shown(string line) => Show().Split('\n').Contains(line);
        string Line(string start) => Show().Split('\n').FirstOrDefault(l => l.StartsWith(start));

        // Runs frames until the condition holds, for up to 10 s of real time.
        void Wait(Func<bool> condition, string what)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition() && DateTime.Now < end;)
                Frames(1);
            Assert.True(condition(), what + "\n" + Show());
        }

        // A player signs in; their game's details are kept as the lobby keeps them.
        Peer Player(string login)
        {
            Peer peer = NewPeer(login);
            peer.Connection.GameCreatedEvent += r => { peer.Persistence.CurrentGameDetails = r.details; peer.Persistence.GameType = GameType.ONLINE; };
            return peer;
        }

        // A peer's logic in its started game, with dice of its own (made after the scene load, which destroys scene objects).
        DistantGameplayLogic LogicOf(Peer peer)
        {
            Until(() => peer.Persistence.CurrentGameDetails != null, "game started");
            List<Die> dice = new List<int> { 0, 1, 2 }.ConvertAll(i => { Die d = new GameObject("PeerDie").AddComponent<Die>(); d.Index = i; return d; });
            DistantGameplayLogic peerLogic = new DistantGameplayLogic(peer.Connection, peer.Persistence, dice);
            peerLogic.Init();
            return peerLogic;
        }

        // Alice creates a quick game in the lobby, Bob joins it: both in the game, Alice's turn.
        void StartGame()
        {
            EnterLobby("alice");
            Do("toggle OnlineTab");
            Do("toggle CreateTab");
            Do("click CreateOnlineGame");
            var details = PlayRealManager.Instance.Persistence;
            Until(() => details.CurrentGameDetails != null, "game created");
            gameId = details.CurrentGameDetails.game_id;
            bob = Player("bob");
            bob.Connection.LobbyJoinGameRequest(gameId, string.Empty, null);
            Scene("3_Game");
            logic = LogicOf(bob);
            Until(() => Shown("playing User1") && logic.CurrentPlayer != null, "Alice's turn");
        }

        // Waits for the scene, then for its views to start.
        void Scene(string name)
        {
            UntilShown("scene " + name);
            Frames(2);
        }

        static bool Starts(DistantGameplayLogic peerLogic) => peerLogic.CurrentPlayer is LocalPlayerSeat && peerLogic.State == States.StartPlaying;

        // A peer rolls and ends the turn once Alice's view has the roll, and has begun its animation.
        void PeerTurn(DistantGameplayLogic peerLogic)
        {
            peerLogic.RollSelectedDice();
            UntilShown("text User" + peerLogic.CurrentPlayer.LocalId + "Sum: \"" + peerLogic.GetLastDiceSum() + "\"");
            Frames(20);
            peerLogic.EndOfTurn();
        }

        void AliceRolls()
        {
            Do("click RollDice");
            Until(() => Shown("button EndTurn"), "roll shown");
        }

        // Bob sends a message to one player of a game (this one by default).
        void Send(MessageType type, GameStateBase state, int to = 1, int game = 0)
            => bob.Connection.MultiCastDataRequest(game == 0 ? gameId : game, new List<int> { to }, new Message(state, type));

        static GameStateBase Picks(params bool[] picks) => new GameStateBase { Events = new List<IEvent> { new DiceSelected(2, picks.ToList()) } };

        // Alice and the peer play their turns (robots theirs) to the game's end; Alice is shown the winners the peer sees.
        List<IPlayerSeat> PlayToTheWinner(DistantGameplayLogic peerLogic)
        {
            List<IPlayerSeat> winners = null;
            peerLogic.GameOutcomeEvent += w => winners = w;
            for (int turn = 0; !Shown("button BackToLobby"); turn++)
            {
                Assert.True(turn < 2000, "game over");
                if (Starts(peerLogic))
                    PeerTurn(peerLogic);
                else if (Shown("button RollDice"))
                {
                    AliceRolls();
                    Do("click EndTurn");
                    Until(() => !Shown("button RollDice"), "Alice's turn ended");
                }
                Frames(1);
            }
            Until(() => winners != null, "the peer sees the outcome");
            Assert.Equal("text GameOverText: \"Winner : " + string.Concat(winners.Select(w => "\\n" + w.Name)) + "\"", Line("text GameOverText"));
            return winners;
        }

        // Back in the lobby, the ended game is not listed to resume: its end was confirmed.
        void BackToLobby_GameNotListed(string status)
        {
            Do("click BackToLobby");
            Scene("2_Lobby");
            Do("toggle OnlineTab");
            Do("toggle ResumeTab");
            Frames(20);
            Assert.DoesNotContain(status, Show());
        }

        [Fact]
        public void OnlineGame_MovesReachTheOther_WinnerShownToAll_OutcomeConfirmed()
        {
            StartGame();
            AliceRolls();
            Assert.Equal(logic.GetLastDiceValues(1), Enumerable.Range(1, 3).Select(i => int.Parse(Line("die Die" + i).Split(' ')[2])));
            Do("click Die2");
            Until(() => !logic.Dice[0].Selected && logic.Dice[1].Selected, "pick reached Bob");
            Do("click EndTurn");
            UntilShown("playing User2");
            List<IPlayerSeat> bobSawWinners = PlayToTheWinner(logic);
            bobSawWinners.ForEach(w => UntilShown("image User" + w.LocalId + "Crown3"));
            BackToLobby_GameNotListed("FINISHED");
        }

        [Fact]
        public void Forfeit_FromTheQuitPopup_LeavesOnePlayer_GameAborted()
        {
            StartGame();
            PlayerTimeoutRequest.PlayerStatus? bobSaw = null;
            logic.OtherPlayerQuitGameEvent += (seat, status) => bobSaw = status;
            Do("click Quit");
            Assert.True(Shown("button Forfeit") && !Shown("button Leave"), Show());
            Do("click Forfeit");
            UntilShown("You forfeited");
            Until(() => bobSaw == PlayerTimeoutRequest.PlayerStatus.forfeit && logic.State == States.GameAborted, "Bob sees forfeit and abort");

            // Back in the lobby, a reconnection reaches the lobby alone, not the game left behind.
            Do("click BackToLobby");
            Scene("2_Lobby");
            bool reconnected = false;
            PlayRealManager.Instance.ServerConnection.ReconnectedToServerEvent += () => reconnected = true;
            int port = Server.Port;
            Server.Stop();
            Frames(10);
            GameServer again = new GameServer(port);
            again.Start();
            try
            {
                Wait(() => reconnected, "reconnected");
            }
            finally
            {
                again.Stop();
            }
        }

        [Fact]
        public void FirstPlayerForfeitsInAnotherTurn_RobotPlaysHisSeat_TheOthersReachAWinner()
        {
            EnterLobby("alice");
            bob = Player("bob");
            Peer carol = Player("carol");
            bob.Connection.LobbyGameCreatedEvent += r => gameId = r.game.game_id;
            bob.Connection.CreateOnlineGame(new GameConfiguration { name = "Bob's game", min_players = 3, max_players = 3, timeout = 180 }, string.Empty, null);
            Do("toggle OnlineTab");
            UntilShown("Bob's game");
            // Carol joins once the server has Alice as the second player (the popup shows her at once).
            bool aliceJoined = false;
            bob.Connection.LobbyNewPlayerEvent += r => aliceJoined = true;
            Do("toggle GameItem#1.Select");
            Do("click JoinGame");
            Until(() => aliceJoined, "Alice joined");
            carol.Connection.LobbyJoinGameRequest(gameId, string.Empty, null);
            Scene("3_Game");
            logic = LogicOf(bob);
            DistantGameplayLogic carols = LogicOf(carol);
            Until(() => Starts(logic), "Bob plays first");
            PeerTurn(logic);
            Until(() => Shown("button RollDice"), "Alice's turn");
            AliceRolls();
            Do("click EndTurn");
            // During Carol's turn the info panel is free for the notice.
            Until(() => Starts(carols), "Carol's turn");
            logic.Forfeit();
            UntilShown("bob leave the game");
            PlayToTheWinner(carols);
            // Bob rolled once; his seat's other rolls are the robot's, played by Alice's client.
            Assert.True(carols.GameState.Events.OfType<DiceRolled>().Count(e => e.PlayerLocalID == 1) > 2);
        }

        [Fact]
        public void PlayerTimesOut_Shown_GameAborted_AbortConfirmed()
        {
            EnterLobby("alice");
            bob = Player("bob");
            bob.Connection.CreateOnlineGame(new GameConfiguration { name = "Bob's game", min_players = 2, max_players = 2, timeout = 2, game_mode = Mode.oneway }, string.Empty, null);
            Do("toggle OnlineTab");
            UntilShown("Bob's game");
            Do("toggle GameItem#1.Select");
            Do("click JoinGame");
            Scene("3_Game");
            // A oneway game offers both leaving and forfeiting.
            Do("click Quit");
            Assert.True(Shown("button Forfeit") && Shown("button Leave"), Show());
            Do("click PopupQuitClose");
            Wait(() => Show().Contains("bob leave the game"), "Bob timed out");
            UntilShown("image User1Online red");
            UntilShown("Game aborted");
            BackToLobby_GameNotListed("ABORTED");
        }

        [Fact]
        public void PlayerLeavesAndComesBack_PresenceDotAndJoinShown()
        {
            StartGame();
            // During Bob's turn the info panel is free for the join notice.
            AliceRolls();
            Do("click EndTurn");
            UntilShown("playing User2");
            UntilShown("image User2Online green");
            bob.Connection.LeaveGameRequest(gameId);
            UntilShown("image User2Online red");
            bob.Connection.ResumeSyncGameRequest(gameId);
            UntilShown("bob join the game");
            UntilShown("image User2Online green");
        }

        [Fact]
        public void ServerGoesAway_ConnectionPopup_Reconnected_ThenNoReconnection()
        {
            StartGame();
            PlayRealManager.Instance.ServerConnection.ReconnectSeconds = 2;
            int port = Server.Port;
            Server.Stop();
            UntilShown("The connection to the server is lost");
            GameServer again = new GameServer(port);
            again.Start();
            try
            {
                Wait(() => !Shown("popup PopupConnectionError"), "reconnected");
                again.Stop();
                Wait(() => Show().Contains("Can't reconnect to the server"), "no reconnection");
                Do("click LeaveToMenu");
                Scene("1_MainMenu");
            }
            finally
            {
                again.Stop();
            }
        }

        [Fact]
        public void Chat_OwnLineAsYou_IgnoredPlayerCensored()
        {
            StartGame();
            Do("click ChatButton");
            UntilShown("field ChatInput");
            Do("type ChatInput hello");
            UntilShown("text ChatItem#1.Text: \"hello\"");
            Assert.True(Shown("text ChatItem#1.Name: \"You\""));
            bob.Connection.ChatRequest(gameId, "hi alice");
            UntilShown("text ChatItem#2.Text: \"hi alice\"");
            Assert.True(Shown("text ChatItem#2.Name: \"bob\""));
            // Alice ignores Bob (her ignore list coming back tells the server has it).
            bool ignored = false;
            var alice = PlayRealManager.Instance.ServerConnection;
            alice.AsyncIgnoreListContentEvent += r => ignored = true;
            alice.AddToIgnore(bob.Persistence.ConnectedPlayer.w_w_w_id);
            alice.AsyncIgnoreListRequest();
            Until(() => ignored, "ignore list");
            bob.Connection.ChatRequest(gameId, "psst");
            UntilShown("text ChatItem#3.Text: \"\" (italic)");
        }

        [Fact]
        public void NextPlayerMessage_WithFewerEvents_KeepsTheLocalLog_ButPassesTheTurn()
        {
            StartGame();
            AliceRolls();
            Do("click EndTurn");
            UntilShown("playing User2");
            string sum = Line("text User1Sum");
            Assert.NotEqual("text User1Sum: \"\"", sum);
            Send(MessageType.NEXTPLAYER, new GameStateBase { Events = logic.GameState.Events.Take(1).ToList(), NextPlayers = new List<int> { 1, 2 } });
            UntilShown("playing User1");
            Assert.Equal(sum, Line("text User1Sum"));
        }

        [Fact]
        public void SelectDiceMessage_WithIndicesPastTheDice_AppliesTheOthers()
        {
            StartGame();
            Send(MessageType.SELECTDICE, Picks(false, true, false, true, true));
            Until(() => Shown("die Die1: 1"), "picks applied");
            Assert.True(Shown("die Die2: 1 picked") && Shown("die Die3: 1"), Show());
        }

        [Fact]
        public void MessageForAnotherGame_IsIgnored()
        {
            StartGame();
            // Alice is player 2 of Bob's invitation game, which is another game.
            bob.Connection.CreateInvitationGame(new GameConfiguration { name = "other", game_mode = Mode.INVITATION }, new List<int> { PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id });
            Send(MessageType.NEXTPLAYER, new GameStateBase { Events = new List<IEvent>(), NextPlayers = new List<int> { 2, 1 } }, 2, gameId + 1);
            // A pick in this game, sent after it, tells it has arrived.
            Send(MessageType.SELECTDICE, Picks(false, true, true));
            Until(() => Shown("die Die1: 1"), "pick");
            Frames(2);
            Assert.True(Shown("playing User1"), Show());
        }
    }
}
