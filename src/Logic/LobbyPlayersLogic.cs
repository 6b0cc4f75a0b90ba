/*
 * Keeps the client's picture of the lobby's players: the online list pushed by the server, and the
 * buddy and ignore lists fetched on request. Init attaches four handlers before entering the lobby
 * and requesting both lists. Each reply replaces the matching cached field wholesale and queues
 * RefreshLobbyPlayerListEvent. The add and remove methods send the change and then ask for the
 * whole list again, so the cache only changes when that reply arrives. Dispose leaves the lobby
 * and detaches the handlers.
 */
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix;
using com.zenmerix.async;
using System;
using System.Collections.Generic;

namespace RentaBex.PlayReal.Samples.Logic
{
    #region Types internal a cette classe

	[Serializable]
	public class LobbyPlayersLogic : LogicBase, IDisposable
	{
		#region variables

		/// <summary>
		/// These three caches stay null until their first server reply arrives.
		/// </summary>
		private AsyncBuddyListContentRequest _asyncBuddyListContentRequest;
		private AsyncIgnoreListContentRequest _asyncIgnoreListContentRequest;
		private List<SmallPlayer> _onlinePlayers;

		#endregion
		#region events

		public event Action RefreshLobbyPlayerListEvent;
		public event Action<LobbyPlayerInfoRequest> LobbyPlayerInfoEvent;

		#endregion
		#region constructors

		public LobbyPlayersLogic(ServerConnection serverConnection, Persistence persistence) : base(serverConnection, persistence) { }

		#endregion
		#region public methods

		public void Init()
		{
			ServerConnection.LobbyPlayerListEvent += ServerConnection_LobbyPlayerListEvent;
			ServerConnection.AsyncBuddyListContentEvent += ServerConnection_AsyncBuddyListContentEvent;
			ServerConnection.AsyncIgnoreListContentEvent += ServerConnection_AsyncIgnoreListContentEvent;
			ServerConnection.LobbyPlayerInfoEvent += ServerConnection_LobbyPlayerInfoEvent;

			ServerConnection.EnterLobbyRequest();
			ServerConnection.AsyncBuddyListRequest();
			ServerConnection.AsyncIgnoreListRequest();
		}

		/// <summary>
		/// Searches the online players first, then buddies, then ignored players. The first match
		/// wins and null is returned when the id is in none of them. All three caches must already
		/// be loaded, since none is null-checked here.
		/// </summary>
		public IPlayer GetBuddy(int DoWId)
		{
			IPlayer buddy = _onlinePlayers.Find(p => p.w_w_w_id == DoWId);
			if(buddy == null)
			{
				buddy = _asyncBuddyListContentRequest.buddies.player.Find(p => p.w_w_w_id == DoWId);
			}
			if(buddy == null)
			{
				buddy = _asyncIgnoreListContentRequest.ignores.player.Find(p => p.w_w_w_id == DoWId);
			}
			return buddy;
		}

		public List<IPlayer> GetOnlinePlayers()
		{
			if(_onlinePlayers != null)
			{
				// Returns a new list typed as IPlayer over the same player objects. It returns
				// null before the first online list arrives.
				return _onlinePlayers.ConvertAll<IPlayer>(p => p);
			}
			return null;
		}

		public List<IPlayer> GetIgnoredPlayers()
		{
			if(_asyncIgnoreListContentRequest != null && _asyncIgnoreListContentRequest.ignores != null)
			{
				return _asyncIgnoreListContentRequest.ignores.player.ConvertAll<IPlayer>(p => p);
			}
			return null;
		}

		public List<IPlayer> GetFriendsPlayers()
		{
			if(_asyncBuddyListContentRequest != null && _asyncBuddyListContentRequest.buddies != null)
			{
				return _asyncBuddyListContentRequest.buddies.player.ConvertAll<IPlayer>(p => p);
			}
			return null;
		}

		/// <summary>
		/// A player present in both lists is reported as Friend, because the buddy list is checked
		/// first.
		/// </summary>
		public BuddyStatus GetBuddyStatus(int DoWId)
		{
			if(_asyncBuddyListContentRequest.buddies.player.Exists(p => p.w_w_w_id == DoWId))
			{
				return BuddyStatus.Friend;
			}
			else if(_asyncIgnoreListContentRequest.ignores.player.Exists(p => p.w_w_w_id == DoWId))
			{
				return BuddyStatus.Ignored;
			}
			return BuddyStatus.None;
		}

		public void AddToBuddyList(int DoWId)
		{
			ServerConnection.AddBuddy(DoWId);
			// Refetching the list is what refreshes the cache and UI. Until the reply comes,
			// GetBuddyStatus still reflects the old list.
			ServerConnection.AsyncBuddyListRequest();
		}

		public void AddToIgnoreList(int DoWId)
		{
			ServerConnection.AddToIgnore(DoWId);
			ServerConnection.AsyncIgnoreListRequest();
		}

		public void RemoveFromBuddyList(int DoWId)
		{
			ServerConnection.RemoveBuddy(DoWId);
			ServerConnection.AsyncBuddyListRequest();
		}

		public void RemoveFromIgnoreList(int DoWId)
		{
			ServerConnection.RemoveFromIgnore(DoWId);
			ServerConnection.AsyncIgnoreListRequest();
		}

		public void AskPlayerInfos(int DoWId)
		{
			ServerConnection.AskPlayerInfoRequest(DoWId);
		}

		#endregion
		#region event listener
		
		void ServerConnection_LobbyPlayerListEvent(List<SmallPlayer> players)
		{
			// Stores the server's list itself, and every lobby update replaces the previous one.
			_onlinePlayers = players;

			if(RefreshLobbyPlayerListEvent != null)
			{
				// The buddy and ignore handlers queue this same parameterless event, so listeners
				// re-read all three lists through the getters.
				EventManager.Instance.QueueEvent(RefreshLobbyPlayerListEvent);
			}
		}

		void ServerConnection_AsyncBuddyListContentEvent(AsyncBuddyListContentRequest asyncBuddyListContentRequest)
		{
			_asyncBuddyListContentRequest = asyncBuddyListContentRequest;

			if(RefreshLobbyPlayerListEvent != null)
			{
				EventManager.Instance.QueueEvent(RefreshLobbyPlayerListEvent);
			}
		}

		void ServerConnection_AsyncIgnoreListContentEvent(AsyncIgnoreListContentRequest asyncIgnoreListContentRequest)
		{
			_asyncIgnoreListContentRequest = asyncIgnoreListContentRequest;

			if(RefreshLobbyPlayerListEvent != null)
			{
				EventManager.Instance.QueueEvent(RefreshLobbyPlayerListEvent);
			}
		}

		void ServerConnection_LobbyPlayerInfoEvent(LobbyPlayerInfoRequest lobbyPlayerInfoRequest)
		{
			if(LobbyPlayerInfoEvent != null)
			{
				EventManager.Instance.QueueEvent(LobbyPlayerInfoEvent, lobbyPlayerInfoRequest);
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// The lobby exit request is sent first, while the handlers are still attached.
			ServerConnection.ExitLobbyRequest();
			ServerConnection.LobbyPlayerListEvent -= ServerConnection_LobbyPlayerListEvent;
			ServerConnection.AsyncBuddyListContentEvent -= ServerConnection_AsyncBuddyListContentEvent;
			ServerConnection.AsyncIgnoreListContentEvent -= ServerConnection_AsyncIgnoreListContentEvent;
			ServerConnection.LobbyPlayerInfoEvent -= ServerConnection_LobbyPlayerInfoEvent;
		}

		#endregion
	}

	#endregion
}
