using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using com.zenmerix.async;
using System;

namespace RentaBex.PlayReal.Samples.Logic
{
	/// <summary>
	/// Chat of the current online game: sends the player's lines and hands on the lines the server
	/// sends for that game as ChatEntry items.
	/// </summary>
	[Serializable]
	public class ChatLogic : LogicBase
	{
		#region events

		/// <summary>
		/// Happens when a chat line of the current game arrives.
		/// </summary>
		public event Action<ChatEntry> ClientChatEvent;

		#endregion
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ChatLogic"/> class.
		/// </summary>
		public ChatLogic(ServerConnection serverConnection, Persistence persistence) : base(serverConnection, persistence) { }

		#endregion
		#region public methods

		/// <summary>
		/// Listens to the chat lines of the server.
		/// </summary>
		public void Init()
		{
			ServerConnection.ChatMessageEvent += ServerConnection_ChatMessageEvent;
		}

		/// <summary>
		/// Sends a line to the players of the current game, the sender included.
		/// </summary>
		public void SendChatToCurrentGame(string text)
		{
			ServerConnection.ChatRequest(Persistence.CurrentGameDetails.game_id, text);
		}

		#endregion
		#region event listener

		void ServerConnection_ChatMessageEvent(ChatMessageRequest chatMessageRequest)
		{
			// Lines of other games, and lines arriving when nobody listens, are dropped.
			if(ClientChatEvent == null || Persistence.CurrentGameDetails == null || chatMessageRequest.game_id != Persistence.CurrentGameDetails.game_id)
			{
				return;
			}

			// The date is shown for lines not sent today; a censored line has no text.
			ChatEntry chatEntry = new ChatEntry
			{
				PlayerName = chatMessageRequest.sender_name,
				Text = chatMessageRequest.text,
				DateTime = chatMessageRequest.time,
				ShowDate = chatMessageRequest.time.Date != DateTime.Today,
				IsLocalPlayer = chatMessageRequest.sender_w_w_w_id == Persistence.ConnectedPlayer.w_w_w_id,
				IsCensored = chatMessageRequest.censored
			};
			EventManager.Instance.QueueEvent(ClientChatEvent, chatEntry);
		}

		#endregion
	}
}
