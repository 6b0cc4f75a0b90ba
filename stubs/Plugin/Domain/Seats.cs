// Stand-in for the game plugin's player seats: who sits at each place of a game.
using com.zenmerix;
using Newtonsoft.Json;

namespace RentaBex.PlayReal.Plugin.Domain.Players
{
    /// <summary>A place in a game.</summary>
    public interface IPlayerSeat
    {
        /// <summary>The game-local id (1..n).</summary>
        int LocalId { get; set; }

        /// <summary>The shown name.</summary>
        string Name { get; }

        /// <summary>The server's player, or null for local players and robots.</summary>
        Player DoWPlayer { get; }
    }

    /// <summary>A player on this device.</summary>
    public class LocalPlayerSeat : IPlayerSeat
    {
        [JsonConstructor]
        private LocalPlayerSeat() { }

        /// <summary>The seat of a signed-in player.</summary>
        public LocalPlayerSeat(Player player)
        {
            this.LocalId = player.id;
            this.Name = player.name;
            this.DoWPlayer = player;
        }

        /// <summary>The seat of a named guest.</summary>
        public LocalPlayerSeat(int localId, string name)
        {
            this.LocalId = localId;
            this.Name = name;
        }

        public int LocalId { get; set; }

        [JsonProperty]
        public string Name { get; private set; }

        [JsonProperty]
        public Player DoWPlayer { get; private set; }
    }

    /// <summary>A player on another device, through the server.</summary>
    public class DistantPlayerSeat : IPlayerSeat
    {
        [JsonConstructor]
        private DistantPlayerSeat() { }

        /// <summary>The seat of a server player.</summary>
        public DistantPlayerSeat(Player player, bool online)
        {
            this.LocalId = player.id;
            this.Name = player.name;
            this.DoWPlayer = player;
            this.Online = online;
        }

        public int LocalId { get; set; }

        [JsonProperty]
        public string Name { get; private set; }

        [JsonProperty]
        public Player DoWPlayer { get; private set; }

        /// <summary>True while the player is connected to the game.</summary>
        public bool Online { get; set; }
    }

    /// <summary>A robot played by this device.</summary>
    public class RobotPlayerSeat : IPlayerSeat
    {
        [JsonConstructor]
        private RobotPlayerSeat() { }

        /// <summary>The seat of a robot.</summary>
        public RobotPlayerSeat(int localId, string name)
        {
            this.LocalId = localId;
            this.Name = name;
        }

        public int LocalId { get; set; }

        [JsonProperty]
        public string Name { get; private set; }

        /// <summary>Always null.</summary>
        public Player DoWPlayer => null;
    }
}
