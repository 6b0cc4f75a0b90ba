// Stand-in for the game plugin's GameType: the kind of game being set up or played.
namespace RentaBex.PlayReal.Plugin.Domain.GameConfiguration
{
    /// <summary>The kind of the current game.</summary>
    public enum GameType
    {
        NONE,
        LOCAL,
        ONLINE,
        REPLAY,
        SinglePlayer
    }
}
