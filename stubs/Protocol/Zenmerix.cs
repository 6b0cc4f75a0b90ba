// Stand-in for the game server's protocol library (com.zenmerix): players, game details and the wire codec.
using System.Collections.Generic;
using System.IO;
using com.zenmerix.async;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace com.zenmerix
{
    /// <summary>A player as lists show it.</summary>
    public interface IPlayer
    {
        /// <summary>Display name (the login).</summary>
        string name { get; }
        /// <summary>Account id.</summary>
        int w_w_w_id { get; }
    }

    /// <summary>A player: in a game, id is the game-local id (1..n); outside a game it equals w_w_w_id.</summary>
    public class Player : IPlayer
    {
        /// <summary>Game-local id (1..n) in a game's player list, else the account id.</summary>
        public int id { get; set; }
        /// <summary>Account id.</summary>
        public int w_w_w_id { get; set; }
        /// <summary>Display name (the login).</summary>
        public string name { get; set; }
        /// <summary>In a game's player list: present in that game; elsewhere: connected.</summary>
        public bool online { get; set; }
    }

    /// <summary>An entry of the lobby's online list (a Player, so it can be dragged into slots).</summary>
    public class SmallPlayer : Player
    {
    }

    /// <summary>What every game description holds.</summary>
    public interface IGameDetails
    {
        /// <summary>Server's game id.</summary>
        int game_id { get; }
        /// <summary>The game's settings.</summary>
        GameConfiguration configuration { get; }
        /// <summary>The game's players, game-local ids 1..n.</summary>
        List<Player> players { get; }
    }

    /// <summary>An open game as the join list shows it.</summary>
    public class GameDetails : IGameDetails
    {
        /// <summary>Server's game id.</summary>
        public int game_id { get; set; }
        /// <summary>The game's settings.</summary>
        public GameConfiguration configuration { get; set; }
        /// <summary>The game's players, game-local ids 1..n.</summary>
        public List<Player> players { get; set; }
    }

    /// <summary>The wire format shared by ServerConnection and the stand-in server: one JSON object
    /// {"type":..,"data":..} a line; game data travels as JSON text with type names.</summary>
    public static class Wire
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() },
        };

        private static readonly JsonSerializerSettings DataSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>Serializer for message payloads (enums as names).</summary>
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        /// <summary>One message line.</summary>
        public static string Line(string type, object data)
        {
            return JsonConvert.SerializeObject(new { type, data }, Settings);
        }

        /// <summary>Parses one message line (strings stay strings, dates are not guessed).</summary>
        public static JObject Parse(string line)
        {
            return JObject.Load(new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>Game state or message as JSON text with type names.</summary>
        public static string Encode(object value)
        {
            return value == null ? null : JsonConvert.SerializeObject(value, typeof(object), DataSettings);
        }

        /// <summary>Object back from Encode's text.</summary>
        public static object Decode(string json)
        {
            return json == null ? null : JsonConvert.DeserializeObject(json, typeof(object), DataSettings);
        }
    }
}
