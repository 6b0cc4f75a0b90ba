using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Samples.Domain.Message
{
    /// <summary>
    /// A game state sent to the other players of an online game, with what it tells.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        public Message(GameStateBase gameState, MessageType messageType)
        {
            this.GameState = gameState;
            this.MessageType = messageType;
        }

        /// <summary>
        /// The state sent: the whole game, or only the last event for SELECTDICE.
        /// </summary>
        public GameStateBase GameState { get; set; }

        /// <summary>
        /// What the message tells.
        /// </summary>
        public MessageType MessageType { get; set; }
    }
}
