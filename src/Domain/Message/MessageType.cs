namespace RentaBex.PlayReal.Samples.Domain.Message
{
    /// <summary>
    /// What a message between the players of an online game tells.
    /// </summary>
    public enum MessageType
    {
        ENDROUND,
        SELECTDICE,
        ROLLDICE,
        NEXTPLAYER
    }
}
