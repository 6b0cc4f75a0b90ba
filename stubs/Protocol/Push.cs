// Stand-in for the game server's protocol library (com.zenmerix.game.push): device kinds for sign-in.
namespace com.zenmerix.game.push
{
    /// <summary>Push notification devices.</summary>
    public class Devices
    {
        /// <summary>Kind of device signing in.</summary>
        public enum Type { Iphone }
    }
}
