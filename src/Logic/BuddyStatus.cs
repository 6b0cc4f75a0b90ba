namespace RentaBex.PlayReal.Samples.Logic
{
    /// <summary>
    /// How the signed-in player relates to another player.
    /// </summary>
    public enum BuddyStatus
    {
        None,
        Friend,
        Ignored
    }
}
