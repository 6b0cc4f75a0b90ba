namespace RentaBex.PlayReal.Samples.Domain.Game
{
    /// <summary>
    /// Where a game stands for this client.
    /// </summary>
    public enum States
    {
        InGame,
        WaitingOtherPlayers,
        StartPlaying,
        DiceRolled,
        GameOver,
        GameOutcome,
        GameAborted
    }
}
