namespace RentaBex.PlayReal.Samples.UI.LobbyGame
{
    /// <summary>
    /// What a LobbyPlayerSlot holds.
    /// </summary>
    public enum LobbyPlayerSlotState
    {
        Hidden,
        Empty,
        ConnectedPlayer,
        LocalPlayer,
        OnlinePlayer,
        BotEasy,
        BotNormal,
        BotHard
    }
}
