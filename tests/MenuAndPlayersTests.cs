/*
 * Drives the client's main menu and lobby with text verbs run through Example.Commands and checks
 * the text dump that the "show" command returns. The client's own player is usually alice, and bob
 * and carol are peers made by the base class and driven through their own connections. Buddy and
 * ignore entries are set through PlayRealManager's ServerConnection after sign-in and before the
 * lobby is opened. Results are read from the dump or from PlayRealManager's persistence.
 */
using System;
using System.IO;
using RentaBex.PlayReal.Plugin.Manager;
using Xunit;

namespace Tests
{
    /// <summary>The main menu (connect, sign in, lobby and back) and the lobby's player lists and buddy popup.</summary>
    public class MenuAndPlayersTests : ClientTest
    {
        /// <summary>
        /// The dump is read again on every call, and assertions look for substrings in it. A
        /// trailing "\n", as in "button Lobby\n", tells an enabled button apart from "button Lobby
        /// (disabled)".
        /// </summary>
        private static string Shown() => Example.Commands.Execute("show");

        /// <summary>
        /// This is the server id the client's AddBuddy and AddToIgnore calls expect, read from the
        /// peer's own persistence.
        /// </summary>
        private static int Id(Peer peer) => peer.Persistence.ConnectedPlayer.w_w_w_id;

        /// <summary>A second player, signed in and in the lobby.</summary>
        private Peer InLobby(string login)
        {
            Peer peer = this.NewPeer(login);
            // Entering the lobby is what lists the peer on the online Players tab, and
            // OnlineFriendsAndIgnoredTabs shows that ExitLobbyRequest removes it again.
            peer.Connection.EnterLobbyRequest();
            return peer;
        }

        /// <summary>Runs frames until `show` no longer lists the text.</summary>
        private void UntilGone(string text) => this.Until(() => !Shown().Contains(text), "still shown: " + text);

        /// <summary>Clicks a player's Info button and waits for the popup's info.</summary>
        private string Popup(string login)
        {
            // The tests wait for the Info button to be listed before clicking, so that the click
            // finds it.
            this.UntilShown("LobbyPlayerItem_" + login + ".Info");
            Assert.StartsWith("clicked", this.Do("click LobbyPlayerItem_" + login + ".Info"));
            // "Karma: 50" is part of the popup's message text, so this waits for the player's info
            // to arrive and not just for the popup to open. The returned dump carries the popup's
            // title, message and buttons.
            return this.UntilShown("Karma: 50");
        }

        [Fact]
        public void ConnectThenDisconnect()
        {
            this.Do("click Connect");
            string menu = this.UntilShown("Status: \"Connected\"");
            // While connected, Connect is disabled and Disconnect is enabled, and after
            // disconnecting Connect is enabled again.
            Assert.Contains("button Connect (disabled)", menu);
            Assert.Contains("button Disconnect\n", menu);
            this.Do("click Disconnect");
            menu = this.UntilShown("Status: \"Disconnected\"");
            Assert.Contains("button Connect\n", menu);
        }

        [Fact]
        public void SignIn_StoresSessionAndPlayer()
        {
            this.SignIn("alice");
            string menu = this.UntilShown("Signed in as alice");
            Assert.Contains("toggle alice: on (disabled)", menu);
            Assert.Contains("button Lobby\n", menu);
            var persistence = PlayRealManager.Instance.Persistence;
            // A successful sign-in leaves a non-empty session in the manager's persistence as well
            // as the player's name.
            Assert.False(string.IsNullOrEmpty(persistence.Session));
            Assert.Equal("alice", persistence.ConnectedPlayer.name);
        }

        [Fact]
        public void WrongPassword_RefusedAndLogged_MenuStaysConnected()
        {
            this.NewPeer("carol");
            // The refused sign-in is only visible as a console line, so stdout is redirected to a
            // StringWriter while waiting for it.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                this.SignIn("carol", "wrong");
                this.Until(() => log.ToString().Contains("User connection error : wrong_password"), "error logged");
            }
            finally
            {
                // Restoring stdout in finally keeps later output out of the StringWriter even when
                // the wait fails.
                Console.SetOut(console);
            }
            // These frames give the menu time to react before the test checks that the refusal
            // changed nothing: still connected, Lobby disabled and no player stored.
            this.Frames(5);
            string menu = Shown();
            Assert.Contains("Status: \"Connected\"", menu);
            Assert.Contains("button Lobby (disabled)", menu);
            Assert.Null(PlayRealManager.Instance.Persistence.ConnectedPlayer);
        }

        [Fact]
        public void ToTheLobbyAndBackWithEscape()
        {
            this.EnterLobby("alice");
            this.Do("key Escape");
            string menu = this.UntilShown("Signed in as alice");
            // Escape from the lobby loads the main menu scene, and the sign-in state stays shown
            // there.
            Assert.Contains("scene 1_MainMenu", menu);
            Assert.Contains("toggle alice: on (disabled)", menu);
            Assert.Contains("button Lobby\n", menu);
        }

        [Fact]
        public void OnlineFriendsAndIgnoredTabs()
        {
            Peer bob = this.InLobby("bob");
            Peer carol = this.InLobby("carol");
            this.SignIn("alice");
            this.UntilShown("Signed in as alice");
            // The buddy and ignore entries are added before Lobby is clicked, so the lobby's tabs
            // see them on their first load.
            PlayRealManager.Instance.ServerConnection.AddBuddy(Id(bob));
            PlayRealManager.Instance.ServerConnection.AddToIgnore(Id(carol));
            this.Do("click Lobby");
            // Carol is ignored but still online, so the Players tab lists her along with bob and
            // never lists alice herself.
            string online = this.UntilShown("LobbyPlayerItem_carol.Name");
            Assert.Contains("LobbyPlayerItem_bob.Name", online);
            Assert.DoesNotContain("LobbyPlayerItem_alice", online);

            this.Do("toggle FriendsTab");
            string friends = this.UntilShown("LobbyPlayerItem_bob.Name: \"bob\"");
            Assert.DoesNotContain("carol", friends);
            this.Do("toggle IgnoredTab");
            string ignored = this.UntilShown("LobbyPlayerItem_carol.Name: \"carol\"");
            // The quotes match bob's Name value only.
            Assert.DoesNotContain("\"bob\"", ignored);

            // The online list follows the server: a player who leaves the lobby goes.
            this.Do("toggle PlayersTab");
            carol.Connection.ExitLobbyRequest();
            this.UntilGone("\"carol\"");
            // Bob still being listed shows that only the player who left the lobby was removed.
            Assert.Contains("\"bob\"", Shown());
        }

        [Fact]
        public void MakeFriendAndUndo_PopupShowsInfo()
        {
            this.InLobby("bob");
            this.EnterLobby("alice");
            string popup = this.Popup("bob");
            Assert.Contains("PopupBuddyTitle: \"bob\"", popup);
            // The message holds the online status, then karma, score and games won of games
            // played, each on its own line.
            Assert.Contains("PopupBuddyMessage: \"Online\\nKarma: 50\\nScore: 1000\\nGames: 0 won of 0\"", popup);
            this.Do("click AddFriend");
            this.Do("toggle FriendsTab");
            // After AddFriend, the Friends tab lists bob.
            this.UntilShown("LobbyPlayerItem_bob.Name");

            popup = this.Popup("bob");
            // Once bob is a friend, his popup offers RemoveFriend in place of AddFriend.
            Assert.Contains("button RemoveFriend", popup);
            Assert.DoesNotContain("button AddFriend", popup);
            this.Do("click RemoveFriend");
            this.UntilGone("LobbyPlayerItem_bob");
            // Removing the friend takes bob off the Friends tab and also closes the popup.
            Assert.DoesNotContain("popup PopupBuddy", Shown());
        }

        [Fact]
        public void IgnoredPlayerOffline_FoundInTheIgnoreList_AndUnignored()
        {
            Peer bob = this.InLobby("bob");
            this.EnterLobby("alice");
            this.Popup("bob");
            this.Do("click Ignore");
            // Bob disconnects after being ignored, so he leaves the online list but must stay on
            // the Ignored tab.
            bob.Connection.Disconnect();
            this.UntilGone("LobbyPlayerItem_bob");
            this.Do("toggle IgnoredTab");
            this.UntilShown("LobbyPlayerItem_bob.Name");

            string popup = this.Popup("bob");
            // The popup of an ignored player who is offline begins with "Offline" and offers
            // Unignore, not AddFriend.
            Assert.Contains("PopupBuddyMessage: \"Offline", popup);
            Assert.Contains("button Unignore", popup);
            Assert.DoesNotContain("button AddFriend", popup);
            this.Do("click Unignore");
            // Unignoring takes bob off the Ignored tab.
            this.UntilGone("LobbyPlayerItem_bob");
        }

        [Fact]
        public void PlayerOnNoList_PopupOffersAddFriendAndIgnore_AfterAFriendsPopup()
        {
            Peer bob = this.InLobby("bob");
            this.InLobby("carol");
            this.SignIn("alice");
            this.UntilShown("Signed in as alice");
            PlayRealManager.Instance.ServerConnection.AddBuddy(Id(bob));
            this.Do("click Lobby");
            this.UntilShown("LobbyPlayerItem_carol.Name");
            // Bob's popup is opened first so that the test can check that his friend buttons don't
            // carry over into the popup of carol, who is on no list.
            Assert.Contains("button RemoveFriend", this.Popup("bob"));
            this.Do("click PopupBuddyClose");

            string popup = this.Popup("carol");
            Assert.Contains("PopupBuddyTitle: \"carol\"", popup);
            Assert.Contains("button AddFriend", popup);
            Assert.Contains("button Ignore", popup);
            Assert.DoesNotContain("button RemoveFriend", popup);
            Assert.DoesNotContain("button Unignore", popup);
        }
    }
}
