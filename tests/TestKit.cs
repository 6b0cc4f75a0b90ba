using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.zenmerix.game.push;
using Example;
using GameServerStandIn;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Base of the tests that run the example as a user does: a stand-in server on a free port,
    /// the game started by the example's host, and second players at the logic level (Peers).
    /// </summary>
    public abstract class ClientTest : IDisposable
    {
        protected readonly GameServer Server;
        protected readonly List<Peer> Peers = new List<Peer>();

        protected ClientTest()
        {
            this.Server = new GameServer(0);
            this.Server.Start();
            EngineHost.Reset();
            Host.Start("localhost", this.Server.Port, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), false);
            this.Frames(2);
        }

        /// <summary>Performs one user verb; a handler's failure fails the test.</summary>
        protected string Do(string line)
        {
            string output = Commands.Execute(line);
            Assert.DoesNotContain("error:", output);
            return output;
        }

        /// <summary>Runs frames (and the peers' connections) of game time.</summary>
        protected void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.Frame(Commands.Step);
                this.Peers.ForEach(p => p.Connection.Update());
                Thread.Sleep(2);
            }
        }

        /// <summary>Runs frames until the condition holds; fails after 400 frames and 10 s, whichever is later.</summary>
        protected void Until(Func<bool> condition, string what)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            for (int i = 0; (i < 400 || DateTime.UtcNow < deadline) && !condition(); i++)
                this.Frames(1);
            Assert.True(condition(), what + "\n" + Commands.Execute("show"));
        }

        /// <summary>Runs frames until `show` lists the text; gives the listing.</summary>
        protected string UntilShown(string text)
        {
            this.Until(() => Commands.Execute("show").Contains(text), "not shown: " + text);
            return Commands.Execute("show");
        }

        /// <summary>Connects and signs in from the main menu.</summary>
        protected void SignIn(string login, string password = "pw")
        {
            this.Do("click Connect");
            this.UntilShown("\"Connected\"");
            this.Do("toggle " + login);
            this.Do("type Password " + password);
            this.Do("click SignIn");
        }

        /// <summary>Signs in and opens the lobby.</summary>
        protected void EnterLobby(string login)
        {
            this.SignIn(login);
            this.UntilShown("Signed in as " + login);
            this.Do("click Lobby");
            this.UntilShown("scene 2_Lobby");
            this.Frames(2);
        }

        /// <summary>A second player: a signed-in connection of its own, pumped with the frames.</summary>
        protected Peer NewPeer(string login)
        {
            Peer peer = new Peer(new ServerConnection("localhost", this.Server.Port));
            this.Peers.Add(peer);
            peer.Connection.AsyncConnectedEvent += r => { peer.Persistence.Session = r.session; peer.Persistence.ConnectedPlayer = r.player; };
            peer.Connection.Connect();
            this.Until(() => peer.Connection.ConnectionState == ServerConnection.EConnectionState.Connected, "peer connected");
            peer.Connection.AuthenticateUser(login, "pw", null, Devices.Type.Iphone, new byte[0]);
            this.Until(() => peer.Persistence.ConnectedPlayer != null, "peer signed in");
            return peer;
        }

        public void Dispose()
        {
            PlayRealManager.Instance.ServerConnection.Disconnect();
            EngineHost.Reset();
            this.Peers.ForEach(p => p.Connection.Disconnect());
            this.Server.Stop();
        }
    }

    /// <summary>A second player's connection and data.</summary>
    public class Peer
    {
        public readonly ServerConnection Connection;
        public readonly Persistence Persistence = new Persistence();

        public Peer(ServerConnection connection)
        {
            this.Connection = connection;
        }
    }
}
