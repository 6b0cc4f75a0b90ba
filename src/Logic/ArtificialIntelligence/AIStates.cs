namespace RentaBex.PlayReal.Samples.Logic.ArtificialIntelligence
{
    /// <summary>
    /// Steps of a robot's turn.
    /// </summary>
    public enum AIStates
    {
        Idle,
        StartPlaying,
        DiceRolled,
        DiceRerolled
    }
}
