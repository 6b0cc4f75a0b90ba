/*
 * Drives the online lobby with alice as the view's player and peers whose connections create,
 * join, invite, accept, decline and leave games straight from the test. The view is driven with
 * Commands verbs and read through the "show" dump. A peer's side is observed through connection
 * events that each test subscribes to before sending the request that raises them. Games made by
 * peers use Conf, whose equal minimum and maximum player counts let a game start once it is full.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.zenmerix;
using com.zenmerix.async;
using Example;
using RentaBex.PlayReal.Plugin.Manager;
using Xunit;
using Mode = com.zenmerix.async.GameConfiguration.GameMode;

namespace Tests
{
    /// <summary>Online lobby: the view's player and peers.</summary>
    public class OnlineLobbyTests : ClientTest
    {
        /// <summary>
        /// Timeout 180 is what the join list shows as "3 min / player". First is the index of the
        /// player who starts.
        /// </summary>
        static GameConfiguration Conf(int players, Mode mode = Mode.MATCHMAKING, int first = 0)
            => new GameConfiguration { name = "peer's game", min_players = players, max_players = players, game_mode = mode, first_player = first, timeout = 180 };

        static int Id(Peer p) => p.Persistence.ConnectedPlayer.w_w_w_id;

        /// <summary>
        /// This is a property that runs "show" on every read, so each use sees the current dump.
        /// </summary>
        static string Show => Commands.Execute("show");

        static int MyId => PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id;

        /// <summary>The open games a peer is offered, once there are count.</summary>
        List<GameDetails> OpenGames(Peer peer, int count)
        {
            GameList list = null;
            peer.Connection.LobbyGameListEvent += l => list = l;
            // On every pass the peer's WhatsNewPussycat is called, and the loop waits until the
            // last list received holds count games. With count 0 a list must still arrive, because
            // list?.games.Count is null until one does. The handler stays subscribed after the
            // wait.
            Until(() => { peer.Connection.WhatsNewPussycat(); return list?.games.Count == count; }, count + " open games");
            return list.games;
        }

        /// <summary>A peer invites players (first: index of who starts); gives the game once made.</summary>
        int Invite(Peer from, int first, params int[] ids)
        {
            int game = 0;
            // Only the first game id is kept, so later GameCreatedEvents on the same peer don't
            // overwrite it, for example when that peer creates another game.
            from.Connection.GameCreatedEvent += r => game = game == 0 ? r.details.game_id : game;
            // The game's size is the inviter plus the invitees, so Invite(bob, 0, MyId, Id(carol))
            // makes a 3-player game.
            from.Connection.CreateInvitationGame(Conf(ids.Length + 1, Mode.INVITATION, first), ids.ToList());
            Until(() => game != 0, "invitation game made");
            return game;
        }

        /// <summary>Opens the online create tab (quick is on).</summary>
        void CreateTab()
        {
            Do("toggle OnlineTab");
            Do("toggle CreateTab");
        }

        [Fact]
        public void AdvancedPrivateGame_OthersSeeItsSettings_StartsForBothWhenJoined()
        {
            Peer bob = NewPeer("bob");
            EnterLobby("alice");
            CreateTab();
            Do("toggle AdvancedTab");
            // CreateOnlineGame comes last, after every setting has been chosen.
            foreach (string verb in new[] { "choose FirstPlayer 1", "choose MinKarma 1", "choose MinScore 1", "toggle Private", "type PrivatePassword sesame", "toggle Ranked", "choose Duration 2", "click CreateOnlineGame" })
                Do(verb);
            GameDetails game = OpenGames(bob, 1)[0];
            var c = game.configuration;
            // The peer sees what the view chose. FirstPlayer 1 arrives as first_player 2, MinKarma
            // 1 as 40, MinScore 1 as 1000, and Duration 2 as a timeout of 86400 seconds, which is
            // one day. The game keeps 2 players.
            Assert.Equal((2, 2, 40, 1000, true, true, 86400), (c.max_players, c.first_player, c.min_karma, c.min_rankscore, c.@private, c.rated, c.timeout));

            StatusReport started = null;
            bob.Connection.GameCreatedEvent += r => started = r.details;
            bob.Connection.LobbyJoinGameRequest(game.game_id, "sesame", null);
            UntilShown("playing User2");
            // Bob takes seat 2, which was chosen to start, so the view shows User2 playing and
            // bob's report lists player 2 first.
            Until(() => started?.next_player_ids[0] == 2, "bob starts first");
        }

        [Fact]
        public void JoinList_PrivateGame_WrongPasswordDenied_RightOneStartsIt()
        {
            Peer bob = NewPeer("bob");
            GameConfiguration conf = Conf(2);
            conf.@private = true;
            bob.Connection.CreateOnlineGame(conf, "sesame", null);
            EnterLobby("alice");
            Do("toggle OnlineTab");
            // The private game was created before alice entered, and its detail comes from the
            // 180-second timeout.
            UntilShown("GameItem#1.Detail: \"3 min / player\"");
            Do("toggle GameItem#1.Select");
            Do("type JoinPassword nope");
            Do("click JoinGame");
            UntilShown("You can't join the game : wrong_password");
            // The error popup is closed before the test retries with the right password.
            Do("click PopupWaitingGameClose");
            Do("type JoinPassword sesame");
            Do("click JoinGame");
            UntilShown("User2Name: \"alice\"");
        }

        [Fact]
        public void WaitingPopup_ShowsWhoJoinsAndLeaves_LeaveTakesTheGameAway()
        {
            Peer bob = NewPeer("bob");
            EnterLobby("alice");
            CreateTab();
            Do("choose PlayerCount 1");
            Do("click CreateOnlineGame");
            int id = OpenGames(bob, 1)[0].game_id;
            bob.Connection.LobbyJoinGameRequest(id, string.Empty, null);
            // The waiting popup shows a joining player in the next slot and clears that slot when
            // the player leaves.
            UntilShown("WaitSlot2Name: \"bob\"");
            bob.Connection.LobbyLeaveGameRequest(id);
            Until(() => !Show.Contains("WaitSlot2Name"), "left");
            Do("click LeaveWaitingGame");
            // After LeaveWaitingGame, bob's open-games list comes back empty, so leaving removed
            // the game.
            OpenGames(bob, 0);
        }

        [Fact]
        public void InvitationGame_FriendsDraggedOnce_AcceptsMarked_StartsWhenAllAccept()
        {
            Peer bob = NewPeer("bob"), carol = NewPeer("carol");
            SignIn("alice");
            UntilShown("Signed in as alice");
            foreach (Peer p in new[] { bob, carol })
                PlayRealManager.Instance.ServerConnection.AddBuddy(Id(p));
            Do("click Lobby");
            UntilShown("scene 2_Lobby");
            Frames(2);
            CreateTab();
            Do("toggle InvitationTab");
            UntilShown("LobbyPlayerItem_carol.Name");
            Do("drag LobbyPlayerItem_bob.Portrait InviteSlot2");
            Do("drag LobbyPlayerItem_bob.Portrait InviteSlot3");
            // Dragging bob again into slot 3 is refused because he already fills slot 2.
            Assert.DoesNotContain("InviteSlot3Name", Show);
            Do("drag LobbyPlayerItem_carol.Portrait InviteSlot3");

            int game = 0;
            bob.Connection.GameCreatedEvent += r => game = r.details.game_id;
            Do("click CreateOnlineGame");
            Until(() => game != 0, "bob invited");
            bob.Connection.AcceptInvitation(game);
            // Each acceptance is marked on the waiting popup, and the game starts with carol as
            // User3 only once both have accepted.
            UntilShown("image WaitSlot2Accepted");
            carol.Connection.AcceptInvitation(game);
            UntilShown("User3Name: \"carol\"");
        }

        [Fact]
        public void InvitationFromStatusReports_OneRefusalCancels_NoAcceptCarriesOver()
        {
            Peer bob = NewPeer("bob"), carol = NewPeer("carol");
            SignIn("alice");
            UntilShown("Signed in as alice");
            int game = Invite(bob, 0, MyId, Id(carol));
            // Bob also opens a separate 3-player game, which alice joins after the invitation is
            // cancelled.
            bob.Connection.CreateOnlineGame(Conf(3), string.Empty, null);
            Do("click Lobby");
            UntilShown("You are invited by bob");
            carol.Connection.DeclineInvitation(game);
            // A single refusal cancels the whole invitation game.
            UntilShown("carol rejected the invitation.\\nThe game is cancelled");

            // Then joining bob's open game shows nobody as having accepted.
            Do("click PopupWaitingGameClose");
            Do("toggle OnlineTab");
            // This finds the first dump line ending in "Select: off" and takes the word between
            // its first space and its first dot. For example, "toggle GameItem#1.Select: off"
            // gives "GameItem#1", which is then toggled.
            Do("toggle " + UntilShown("Select: off").Split('\n').First(l => l.EndsWith("Select: off")).Split(' ', '.')[1] + ".Select");
            Do("click JoinGame");
            // None of the acceptances from the cancelled invitation show up in the open game.
            Assert.DoesNotContain("Accepted", UntilShown("WaitSlot2Name"));
        }

        [Fact]
        public void StatusReportOfAnotherGame_KeepsThePlayerInTheLobby()
        {
            Peer bob = NewPeer("bob"), carol = NewPeer("carol");
            EnterLobby("alice");
            // Alice accepts this 3-player invitation and is then invited to a second game, which
            // becomes the current one.
            int first = Invite(bob, 0, MyId, Id(carol));
            UntilShown("You are invited by bob");
            Do("click AcceptInvitation");
            Invite(carol, 0, MyId);
            UntilShown("You are invited by carol");

            // The first game starts while the second is the current one.
            List<StatusReport> reports = null;
            bob.Connection.GameStatusReportAllEvent += r => reports = r;
            // Carol's acceptance completes the first game, and bob's status reports show that it
            // has started.
            carol.Connection.AcceptInvitation(first);
            Until(() => reports != null, "first game started");
            Frames(20);
            // After 20 frames alice is still in the lobby with carol's invitation, because the
            // report concerns another game.
            Assert.Contains("scene 2_Lobby", UntilShown("You are invited by carol"));

            Do("click AcceptInvitation");
            // Accepting carol's 2-player game starts it with alice as User2 and no bob.
            Assert.DoesNotContain("\"bob\"", UntilShown("User2Name: \"alice\""));
        }

        [Fact]
        public void JoiningAGameThatFilledMeanwhile_IsDeniedAsFull()
        {
            Peer bob = NewPeer("bob"), carol = NewPeer("carol");
            bob.Connection.CreateOnlineGame(Conf(2), string.Empty, null);
            EnterLobby("alice");
            Do("toggle OnlineTab");
            UntilShown("GameItem#1.Name");
            Do("toggle GameItem#1.Select");

            // Carol fills it before alice's list is refreshed (no frame runs).
            bool started = false;
            carol.Connection.GameCreatedEvent += r => started = true;
            carol.Connection.LobbyJoinGameRequest(OpenGames(carol, 1)[0].game_id, string.Empty, null);
            // Only carol's connection is pumped, up to 400 times with 5 ms sleeps, and no client
            // frame runs in between, so alice's list still offers the game when she clicks Join.
            for (int i = 0; i < 400 && !started; i++, Thread.Sleep(5))
                carol.Connection.Update();
            Do("click JoinGame");
            UntilShown("You can't join the game : game_full");
        }

        [Fact]
        public void GameLeftInProgress_ResumeListShowsWhoseTurn_ResumesWhereItStood()
        {
            Peer bob = NewPeer("bob");
            EnterLobby("alice");
            // First index 1 makes alice, the second player of bob's invitation, start.
            Invite(bob, 1, MyId);
            UntilShown("You are invited by bob");
            Do("click AcceptInvitation");
            UntilShown("It's your turn");
            Do("click RollDice");
            Until(() => Show.Contains("button EndTurn\n"), "rolled");
            Do("click EndTurn");
            Frames(20);
            string sum = Show.Split('\n').First(l => l.StartsWith("text User2Sum"));
            // Alice's sum line must hold a rolled number before the disconnect, so that the same
            // line can be looked for after resuming.
            Assert.Matches("\"\\d+\"$", sum);

            // The connection ends: back to the menu, sign in again, resume.
            PlayRealManager.Instance.ServerConnection.Disconnect();
            UntilShown("button LeaveToMenu");
            Do("click LeaveToMenu");
            UntilShown("scene 1_MainMenu");
            Frames(2);
            EnterLobby("alice");
            Do("toggle OnlineTab");
            Do("toggle ResumeTab");
            // The resume list shows whose turn the game was left at.
            UntilShown("GameItem#1.Detail: \"bob's turn\"");
            Do("toggle GameItem#1.Select");
            Do("click ResumeGame");
            UntilShown("scene 3_Game");
            // The resumed game shows alice's sum line exactly as it was before the connection
            // ended.
            UntilShown(sum);
        }
    }
}
