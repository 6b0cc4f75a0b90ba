// Stand-in for the game's server program: starts GameServer on the port given on the command line.
using System;
using System.Threading;

namespace GameServerStandIn
{
    /// <summary>Command line: dotnet run --project stubs/Server -- PORT</summary>
    public static class Program
    {
        /// <summary>Starts the server and runs until killed.</summary>
        public static void Main(string[] args)
        {
            GameServer server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 5000);
            server.Start();
            Console.WriteLine("Stand-in game server listening on port " + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
