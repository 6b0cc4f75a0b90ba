// Stand-in for the game plugin's IGameEngine: marker of a game's rules engine.
namespace RentaBex.PlayReal.Plugin.Logic.Engine
{
    /// <summary>Marker of a rules engine.</summary>
    public interface IGameEngine
    {
    }
}
