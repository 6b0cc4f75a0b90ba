// Stand-in for the game plugin's RandomManager: hands out seeds for new games.
namespace RentaBex.Common.Plugin.Manager.Random
{
    /// <summary>Gives random seeds.</summary>
    public static class RandomManager
    {
        /// <summary>A new random seed on each call.</summary>
        public static int GetSeed() => System.Random.Shared.Next();
    }
}
