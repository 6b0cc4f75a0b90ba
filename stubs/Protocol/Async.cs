// Stand-in for the game server's protocol library (com.zenmerix.async): games, status reports, requests and notices.
using System;
using System.Collections.Generic;

namespace com.zenmerix.async
{
    /// <summary>A game's state as one player sees it.</summary>
    public enum GameStatus { WAITING_PLAYERS, WAITING_INVITES_CONFIRMATION, PLAYING, IN_PROGRESS, FINISHED, ABORTED }

    /// <summary>A game's settings.</summary>
    public class GameConfiguration
    {
        /// <summary>How players get into the game.</summary>
        public enum GameMode { MATCHMAKING, INVITATION, oneway }

        /// <summary>Shown name.</summary>
        public string name;
        /// <summary>Ranked game.</summary>
        public bool rated;
        /// <summary>Players needed.</summary>
        public int min_players;
        /// <summary>Players allowed; the game starts when full.</summary>
        public int max_players;
        /// <summary>Matchmaking: game-local id (1..n) who starts, 0 = 1. Invitation: index in the invited list (0-based).</summary>
        public int first_player;
        /// <summary>Lowest karma allowed to join.</summary>
        public int min_karma;
        /// <summary>Lowest rank score allowed to join.</summary>
        public int min_rankscore;
        /// <summary>Joining needs the password.</summary>
        public bool @private;
        /// <summary>Seconds a player has for a turn (0 = no limit).</summary>
        public int timeout;
        /// <summary>How players get into the game.</summary>
        public GameMode game_mode;
    }

    /// <summary>Open games (the join list).</summary>
    public class GameList
    {
        /// <summary>Games waiting for players.</summary>
        public List<GameDetails> games;
    }

    /// <summary>One player's view of one of their games.</summary>
    public class StatusReport : GameDetails
    {
        /// <summary>PLAYING while this player is in the started game, IN_PROGRESS once they left it.</summary>
        public GameStatus status;
        /// <summary>Turn order, whose turn it is first.</summary>
        public List<int> next_player_ids;
        /// <summary>Game-local ids of the players who left the started game; robots play their seats.</summary>
        public List<int> replaced_player_ids;
        /// <summary>Invitation answers (invitation games only).</summary>
        public Invitation invitation;
        /// <summary>Last committed game state, JSON with type names (null before the first commit).</summary>
        public string state;

        /// <summary>The committed game state as an object (default when none).</summary>
        public T GetState<T>()
        {
            return (T)Wire.Decode(state);
        }
    }

    /// <summary>Who invited and who accepted.</summary>
    public class Invitation
    {
        /// <summary>Game-local id of the inviter.</summary>
        public int invited_by;
        /// <summary>Players who accepted (the inviter included).</summary>
        public List<Confirmation> confirmation;
    }

    /// <summary>One acceptance.</summary>
    public class Confirmation
    {
        /// <summary>Game-local id.</summary>
        public int player_id;
    }

    /// <summary>A list of players (friend and ignore lists).</summary>
    public class PlayerList
    {
        /// <summary>The players.</summary>
        public List<Player> player;
    }

    /// <summary>A game-local id and its score.</summary>
    public class PlayerScore
    {
        /// <summary>Game-local id.</summary>
        public int player_id;
        /// <summary>Score.</summary>
        public int score;
    }

    /// <summary>Signed in.</summary>
    public class AsyncConnectedRequest
    {
        /// <summary>Session token.</summary>
        public string session;
        /// <summary>The signed-in player (id = w_w_w_id).</summary>
        public Player player;
    }

    /// <summary>Sign-in refused.</summary>
    public class AsyncConnectionErrorRequest
    {
        /// <summary>Why sign-in failed.</summary>
        public enum ErrorCode { wrong_password, already_connected }

        /// <summary>Why.</summary>
        public ErrorCode code;
    }

    /// <summary>The friend list.</summary>
    public class AsyncBuddyListContentRequest
    {
        /// <summary>Friends.</summary>
        public PlayerList buddies;
    }

    /// <summary>The ignore list.</summary>
    public class AsyncIgnoreListContentRequest
    {
        /// <summary>Ignored players.</summary>
        public PlayerList ignores;
    }

    /// <summary>A player's info.</summary>
    public class LobbyPlayerInfoRequest
    {
        /// <summary>The player (online = connected).</summary>
        public Player player;
        /// <summary>Karma.</summary>
        public int karma;
        /// <summary>Rank score.</summary>
        public int rankscore;
        /// <summary>Finished games.</summary>
        public int games_played;
        /// <summary>Games won.</summary>
        public int games_won;
    }

    /// <summary>An open game was created by this player.</summary>
    public class LobbyGameCreatedRequest
    {
        /// <summary>The game.</summary>
        public GameDetails game;
    }

    /// <summary>A game started (matchmaking, invited_by 0) or an invitation was made (invited_by = inviter's game-local id).</summary>
    public class GameCreatedRequest
    {
        /// <summary>The game as the receiver sees it.</summary>
        public StatusReport details;
        /// <summary>Game-local id of the inviter, 0 when none.</summary>
        public int invited_by;
    }

    /// <summary>A player joined a waiting game.</summary>
    public class LobbyNewPlayerRequest
    {
        /// <summary>w_w_w_id of the joining player.</summary>
        public int joining_player;
        /// <summary>The game with its players now.</summary>
        public GameDetails game;
    }

    /// <summary>A player left a waiting game.</summary>
    public class LobbyPlayerLeftGameRequest
    {
        /// <summary>The game with its players now.</summary>
        public GameDetails game;
        /// <summary>Who left.</summary>
        public Player leaving_player;
    }

    /// <summary>Joining was refused.</summary>
    public class LobbyJoinDeniedRequest
    {
        /// <summary>Why joining was refused.</summary>
        public enum JoinError { game_not_found, game_full, wrong_password, karma_too_low, rankscore_too_low }

        /// <summary>Why.</summary>
        public JoinError cause;
    }

    /// <summary>An invited player answered.</summary>
    public class InvitationAnsweredRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
        /// <summary>Accepted (false cancels the game).</summary>
        public bool accept;
        /// <summary>Who answered.</summary>
        public Player invitee;
    }

    /// <summary>Game data sent by a player (Wire.Encode text).</summary>
    public class GameDataRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
        /// <summary>Sender's game-local id.</summary>
        public int from;
        /// <summary>The message as sent.</summary>
        public string data;
    }

    /// <summary>A game player came into or left the game.</summary>
    public class GamePresenceRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
        /// <summary>Game-local id.</summary>
        public int player_id;
        /// <summary>Present now.</summary>
        public bool online;
    }

    /// <summary>A player came back into a started game (resumed it).</summary>
    public class PlayerJoinedGameRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
        /// <summary>Game-local id.</summary>
        public int player_id;
    }

    /// <summary>A player is out of a game (timed out, forfeit, quit).</summary>
    public class PlayerTimeoutRequest
    {
        /// <summary>How the player went out.</summary>
        public enum PlayerStatus { timedout, forfeit, quit, replaced }

        /// <summary>The game.</summary>
        public int game_id;
        /// <summary>Game-local id.</summary>
        public int player_id;
        /// <summary>How.</summary>
        public PlayerStatus status;
        /// <summary>Turn order, that player's seat kept in it.</summary>
        public List<int> next_player_ids;
    }

    /// <summary>The game was aborted (fewer than two players left).</summary>
    public class GameAbortedRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
    }

    /// <summary>The game is over and its outcome final.</summary>
    public class GameOverRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
    }

    /// <summary>A chat line in a game.</summary>
    public class ChatMessageRequest
    {
        /// <summary>The game.</summary>
        public int game_id;
        /// <summary>Sender's name.</summary>
        public string sender_name;
        /// <summary>Sender's account id.</summary>
        public int sender_w_w_w_id;
        /// <summary>The text (null when censored).</summary>
        public string text;
        /// <summary>When the server got it (server local time).</summary>
        public DateTime time;
        /// <summary>The reader ignores the sender: text withheld.</summary>
        public bool censored;
    }
}
