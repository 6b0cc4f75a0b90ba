/*
 * Runs the lobby side of an online game client. Init subscribes to server connection events and
 * then asks the server for news. The public methods send create, join, resume, accept, decline and
 * leave requests and record the current game, its GameType and the ids of players who accepted an
 * invitation in the shared Persistence object. The private handlers receive the server's answers,
 * pass them on to UI listeners through EventManager's queue, and decide when to load the "3_Game"
 * scene. The private _lobbyState flag gates that switch, and Dispose detaches every handler Init
 * attached.
 */
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.Common.Plugin.Manager.Scene;
using RentaBex.Common.Plugin.Utils.Extensions;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Manager.Save;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix;
using com.zenmerix.async;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RentaBex.PlayReal.Samples.Logic
{
    #region Types internal a cette classe

	[Serializable]
	public class LobbyGameLogic : LogicBase, IDisposable
	{
		#region variables

		/// <summary>
		/// WaitingGame is set when this client creates or accepts an invitation game and reset to
		/// None by LeaveCurrentWaitingGame. The status report handler switches to the game view
		/// only while it is WaitingGame.
		/// </summary>
		private LobbyState _lobbyState;

		#endregion
		#region events

		/// <summary>
		/// Listeners of these events are never invoked directly: each handler checks the delegate
		/// for null and then queues it on EventManager.Instance, so a notification with no
		/// subscriber at that moment is dropped.
		/// </summary>
		public event Action<GameList> LobbyOpenGameListEvent;
		public event Action<List<StatusReport>> LobbyResumeGameListEvent;
		public event Action<Player, List<Player>> InvitationArrivedEvent;
		public event Action<Player> InvitationAcceptedEvent;
		public event Action<Player> InvitationRejectedEvent;
		public event Action<LobbyNewPlayerRequest> LobbyNewPlayerEvent;
		public event Action<Player> LobbyPlayerLeftGameEvent;
		public event Action<LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;

		#endregion
		#region constructors

		public LobbyGameLogic(ServerConnection serverConnection, Persistence persistence) : base(serverConnection, persistence) { }

		#endregion
		#region public methods

		//Apres etre rentre dans le lobby, le client recoit d'abord le lobbyGameListEvent puis le statusReportEvent
		public void Init()
		{
			// Every handler is attached before the WhatsNewPussycat request at the end, so the
			// answers to that request find them in place.
			ServerConnection.LobbyGameListEvent += ServerConnection_LobbyGameListEvent;
			ServerConnection.GameStatusReportAllEvent += ServerConnection_GameStatusReportAllEvent;
			ServerConnection.GameCreatedEvent += ServerConnection_GameCreatedEvent;
			ServerConnection.LobbyGameCreatedEvent += ServerConnection_LobbyGameCreatedEvent;
			ServerConnection.LobbyNewPlayerEvent += ServerConnection_LobbyNewPlayerEvent;
			ServerConnection.LobbyPlayerLeftGameEvent += ServerConnection_LobbyPlayerLeftGameEvent;
			ServerConnection.LobbyJoinDeniedEvent += ServerConnection_LobbyJoinDeniedEvent;
			ServerConnection.InvitationAnsweredEvent += ServerConnection_InvitationAnsweredEvent;
			ServerConnection.DisconnectedFromServerEvent += ServerConnection_DisconnectedFromServerEvent;
			ServerConnection.ReconnectedToServerEvent += ServerConnection_ReconnectedToServerEvent;
			ServerConnection.CantReconnectToServerEvent += ServerConnection_CantReconnectToServerEvent;

			// Clears the game type left from an earlier session. The join, resume, replay, local
			// and server-created paths each set it again.
			Persistence.GameType = GameType.NONE;

			ServerConnection.WhatsNewPussycat();
		}

		/// <summary>
		/// Cree une game en ligne avec les joueurs passes en parametres.
		/// Une fois que tous les joueurs invites ont rejoints, la game sera automatiquement lancee.
		/// </summary>
		/// <param name="gameConf"></param>
		/// <param name="DoWIds"></param>
		public void CreateInvitationGame(GameConfiguration gameConf, List<int> DoWIds)
		{
			//Envoi de la requete pour créer la partie avec les joueurs invites
			ServerConnection.CreateInvitationGame(gameConf, DoWIds);

			// The creator counts as already accepted, so the list restarts with only the connected
			// player's id. InvitationAnswered then appends each invitee who accepts.
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.InvitationAcceptedByPlayers.Add(Persistence.ConnectedPlayer.w_w_w_id);

			_lobbyState = LobbyState.WaitingGame;
		}

		/// <summary>
		/// Cree une game en ligne sans invitation. C'est une game ouverte a tout joueur qui est dans le lobby.
		/// Une fois que la partie est creee, redemarrez une partie de lobby + launchgame permet de trouver cette game.
		/// </summary>
		/// <param name="gameConf"></param>
		/// <param name="password">Can be null</param>
		public void CreateOnlineGame(GameConfiguration gameConf, string password)
		{
			//Envoi de la requete pour créer la partie
			ServerConnection.CreateOnlineGame(gameConf, password, null);
		}

		/// <summary>
		/// Builds an offline game from the given seats and loads the game scene directly, without
		/// any server request.
		/// </summary>
		public void CreateLocalGame(List<IPlayerSeat> playerSeats)
		{
			Persistence.GameType = GameType.LOCAL;

			for(int i = 0; i < playerSeats.Count; i++)
			{
				// Seats are numbered from 1 in list order, so three seats get LocalId 1, 2 and 3.
				// This writes to the caller's seat objects before they are copied into a fresh
				// Persistence list.
				playerSeats[i].LocalId = i + 1;
			}

			Persistence.PlayerSeats = new List<IPlayerSeat>();
			Persistence.PlayerSeats.AddRange(playerSeats);

			SceneManager.LoadScene("3_Game");
		}

		public void JoinGame(IGameDetails gameDetails, string password = "")
		{
			// The current game and ONLINE type are stored before the request goes out, so later
			// server events for this game can be matched on game_id.
			Persistence.CurrentGameDetails = gameDetails;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.ONLINE;

			//Envoi de la demande
			ServerConnection.LobbyJoinGameRequest(gameDetails.game_id, password, null);
		}

		/// <summary>
		/// Loads the game view straight after sending the request rather than waiting for a reply.
		/// Synchronisation is left to happen asynchronously in the game scene.
		/// </summary>
		public void ResumeSyncGame(IGameDetails gameDetails)
		{
			Persistence.CurrentGameDetails = gameDetails;
			Persistence.GameType = GameType.ONLINE;

			//Envoi de la demande
			ServerConnection.ResumeSyncGameRequest(gameDetails.game_id);

			//Attendre la synchro asynchrone
			ShowGameView();
		}

		public void ShowReplay(GameStateBase gameState)
		{
			Persistence.GameState = gameState;

			Persistence.GameType = GameType.REPLAY;

			ShowGameView();
		}

		//Demander a etre prevenu des evenements.
		public void WhatsNewPussycat()
		{
			ServerConnection.WhatsNewPussycat();
		}

		/// <summary>
		/// Relies on CurrentGameDetails and InvitationAcceptedByPlayers having been set by the
		/// GameCreated or status report handler that announced the invitation. It adds the
		/// connected player to the accepted list and marks this client as waiting.
		/// </summary>
		public void AcceptInvitation()
		{
			ServerConnection.AcceptInvitation(Persistence.CurrentGameDetails.game_id);

			Persistence.InvitationAcceptedByPlayers.Add(Persistence.ConnectedPlayer.w_w_w_id);

			_lobbyState = LobbyState.WaitingGame;
		}

		/// <summary>
		/// Unlike LeaveCurrentWaitingGame, this leaves _lobbyState unchanged.
		/// </summary>
		public void DeclineInvitation()
		{
			ServerConnection.DeclineInvitation(Persistence.CurrentGameDetails.game_id);

			Persistence.CurrentGameDetails = null;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.NONE;
		}

		public void LeaveCurrentWaitingGame()
		{
			ServerConnection.LobbyLeaveGameRequest(Persistence.CurrentGameDetails.game_id);

			Persistence.CurrentGameDetails = null;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.NONE;

			_lobbyState = LobbyState.None;
		}

		public List<GameStateBase> GetReplayGameState()
		{
			// Loads the connected player's saved replays from files matching *_v1.replay in a
			// folder named after the player. The backslashes in the pattern are literal path
			// separators.
			return SaveManager.GetLocalGameState<GameStateBase>(string.Format("RentaBex\\PlayReal\\{0}\\*_v1.replay", Persistence.ConnectedPlayer.name));
		}

		#endregion

		public void ShowMainMenu()
		{
			SceneManager.LoadScene("1_MainMenu");
		}

		/// <summary>
		/// Loads the game scene only when it is not already current, so a second trigger does not
		/// reload it. A resume request followed by a PLAYING status report is one such case.
		/// </summary>
		void ShowGameView()
		{
			if(!SceneManager.IsCurrentScene("3_Game"))
			{
				SceneManager.LoadScene("3_Game");
			}
		}

		#region events listener

		/// <summary>
		/// If the id in invited_by is among the game's players, the game is an invitation and the
		/// inviter counts as accepted. An invited client raises InvitationArrived. The inviting
		/// client does nothing more and waits for a PLAYING status report. If no player matches,
		/// the game is an open one and the game view loads at once.
		/// </summary>
		private void ServerConnection_GameCreatedEvent(GameCreatedRequest gameCreatedRequest)
		{
			Persistence.CurrentGameDetails = gameCreatedRequest.details;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.ONLINE;

			//Si le invited_by est trouve dans la liste des players, cela veut dire qu'il s'agit d'une partie en invitation
			Player invitedBy = gameCreatedRequest.details.players.Find(p => p.id == gameCreatedRequest.invited_by);
			if(invitedBy != null)
			{
				Persistence.InvitationAcceptedByPlayers.Add(invitedBy.w_w_w_id);

				if(invitedBy.w_w_w_id != Persistence.ConnectedPlayer.w_w_w_id)
				{
					if(InvitationArrivedEvent != null)
					{
						EventManager.Instance.QueueEvent(InvitationArrivedEvent, invitedBy, gameCreatedRequest.details.players);
					}
				}
			}
			else
			{
				ShowGameView();
			}
		}

		/// <summary>
		/// Only records the game. Unlike the GameCreated handler, it raises nothing and loads no
		/// scene.
		/// </summary>
		private void ServerConnection_LobbyGameCreatedEvent(LobbyGameCreatedRequest lobbyGameCreatedRequest)
		{
			Persistence.CurrentGameDetails = lobbyGameCreatedRequest.game;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.ONLINE;
		}

		private void ServerConnection_GameStatusReportAllEvent(List<StatusReport> statusReports)
		{
			if(LobbyResumeGameListEvent != null)
			{
				// The whole report list goes to listeners before the two passes below, which may
				// replace the current game.
				EventManager.Instance.QueueEvent(LobbyResumeGameListEvent, statusReports);
			}

			#region Invitation en attente
			// Keeps games waiting for invite confirmation in which the connected player has not
			// yet confirmed. The connected player is found in each report's players by w_w_w_id,
			// and that player's id is looked up among the confirmation entries' player_id values.
			List<StatusReport> waitingInvitations = statusReports
				.FindAll(sr =>
					sr.status == GameStatus.WAITING_INVITES_CONFIRMATION &&
					!sr.invitation.confirmation
						.Exists(d => d.player_id == sr.players
							.Find(p => p.w_w_w_id == Persistence.ConnectedPlayer.w_w_w_id).id)
				);


			// Only the last pending invitation is offered. With two pending reports, the second in
			// list order becomes the current game and the first gets no event this time.
			if(waitingInvitations.Count > 0 && InvitationArrivedEvent != null)
			{
				StatusReport lastWaitingInvitation = waitingInvitations.Last();
				Player invitedBy = lastWaitingInvitation.players.Find(p => p.id == lastWaitingInvitation.invitation.invited_by);
				
				Persistence.CurrentGameDetails = lastWaitingInvitation;
				// Rebuilds the accepted list from the server's confirmations: players whose id has
				// a confirmation entry, converted to their w_w_w_id.
				Persistence.InvitationAcceptedByPlayers = lastWaitingInvitation.players
					.FindAll(p => lastWaitingInvitation.invitation.confirmation.Exists(c => c.player_id == p.id)).ConvertAll(p => p.w_w_w_id);
				
				Persistence.GameType = GameType.ONLINE;
				
				EventManager.Instance.QueueEvent(InvitationArrivedEvent, invitedBy, lastWaitingInvitation.players);
			}
			#endregion

			#region Partie en cours
			// Matches against CurrentGameDetails as it stands now, which may just have been
			// replaced by the pending-invitation block above.
			List<StatusReport> playingGames = statusReports
				.FindAll(sr => sr.status == GameStatus.PLAYING
						&& Persistence.CurrentGameDetails != null
						&& Persistence.CurrentGameDetails.game_id == sr.game_id
				);

			// Enters the game only when the current game is PLAYING and this client created or
			// accepted it.
			if(playingGames.Count > 0 && _lobbyState == LobbyState.WaitingGame)
			{
				ShowGameView();
			}
			#endregion
		}

		private void ServerConnection_LobbyGameListEvent(GameList gameList)
		{
			if(LobbyOpenGameListEvent != null)
			{
				EventManager.Instance.QueueEvent(LobbyOpenGameListEvent, gameList);
			}
		}

		private void ServerConnection_LobbyJoinDeniedEvent(LobbyJoinDeniedRequest lobbyJoinDeniedRequest)
		{
			if(LobbyJoinDeniedEvent != null)
			{
				EventManager.Instance.QueueEvent(LobbyJoinDeniedEvent, lobbyJoinDeniedRequest);
			}
		}

		/// <summary>
		/// Answers are ignored when there is no current game or the game_id differs. An acceptance
		/// subscribes to news for this game and adds the invitee to the accepted list. A refusal
		/// only raises InvitationRejected and leaves the list untouched.
		/// </summary>
		private void ServerConnection_InvitationAnsweredEvent(InvitationAnsweredRequest invitationAnsweredRequest)
		{
			if(Persistence.CurrentGameDetails != null)
			{
				if(invitationAnsweredRequest.game_id == Persistence.CurrentGameDetails.game_id)
				{
					if(invitationAnsweredRequest.accept)
					{
						//Demander a l'état a être prevenu des evenements d'avancement de la partie
						ServerConnection.WhatsNewPussycat(Persistence.CurrentGameDetails.game_id);

						Persistence.InvitationAcceptedByPlayers.Add(invitationAnsweredRequest.invitee.w_w_w_id);

						if(InvitationAcceptedEvent != null)
						{
							EventManager.Instance.QueueEvent(InvitationAcceptedEvent, invitationAnsweredRequest.invitee);
						}
					}
					else
					{
						if(InvitationRejectedEvent != null)
						{
							EventManager.Instance.QueueEvent(InvitationRejectedEvent, invitationAnsweredRequest.invitee);
						}
					}
				}
			}
		}

		private void ServerConnection_LobbyNewPlayerEvent(LobbyNewPlayerRequest lobbyNewPlayerRequest)
		{
			//Exclure le joueur courant des evenements
			if(LobbyNewPlayerEvent != null && lobbyNewPlayerRequest.joining_player != Persistence.ConnectedPlayer.w_w_w_id)
			{
				EventManager.Instance.QueueEvent(LobbyNewPlayerEvent, lobbyNewPlayerRequest);
			}
		}

		private void ServerConnection_LobbyPlayerLeftGameEvent(LobbyPlayerLeftGameRequest lobbyPlayerLeftGameRequest)
		{
			// Departures are forwarded only for the game this client currently holds.
			if(LobbyPlayerLeftGameEvent != null && Persistence.CurrentGameDetails != null)
			{
				if(lobbyPlayerLeftGameRequest.game.game_id == Persistence.CurrentGameDetails.game_id)
				{
					EventManager.Instance.QueueEvent(LobbyPlayerLeftGameEvent, lobbyPlayerLeftGameRequest.leaving_player);
				}
			}
		}

		void ServerConnection_DisconnectedFromServerEvent()
		{
			Log("ServerConnection_DisconnectedFromServerEvent", LogType.Log);
		}

		/// <summary>
		/// Re-sends the lobby entry, buddy list, ignore list and news requests so the lobby state
		/// is fetched again after the connection returns.
		/// </summary>
		void ServerConnection_ReconnectedToServerEvent()
		{
			Log("ServerConnection_ReconnectedToServerEvent", LogType.Log);

			ServerConnection.EnterLobbyRequest();
			ServerConnection.AsyncBuddyListRequest();
			ServerConnection.AsyncIgnoreListRequest();
			ServerConnection.WhatsNewPussycat();
		}

		void ServerConnection_CantReconnectToServerEvent()
		{
			Log("ServerConnection_CantReconnectToServerEvent", LogType.Log);
		}

		#endregion

		private enum LobbyState
		{
			None,
			WaitingGame
		};

		#region IDisposable

		/// <summary>
		/// Only detaches handlers and sends no request to the server. Any listeners still attached
		/// to this object's own events stay attached.
		/// </summary>
		public void Dispose()
		{
			ServerConnection.GameStatusReportAllEvent -= ServerConnection_GameStatusReportAllEvent;
			ServerConnection.LobbyGameListEvent -= ServerConnection_LobbyGameListEvent;
			ServerConnection.GameCreatedEvent -= ServerConnection_GameCreatedEvent;
			ServerConnection.LobbyGameCreatedEvent -= ServerConnection_LobbyGameCreatedEvent;
			ServerConnection.LobbyJoinDeniedEvent -= ServerConnection_LobbyJoinDeniedEvent;
			ServerConnection.LobbyNewPlayerEvent -= ServerConnection_LobbyNewPlayerEvent;
			ServerConnection.LobbyPlayerLeftGameEvent -= ServerConnection_LobbyPlayerLeftGameEvent;
			ServerConnection.InvitationAnsweredEvent -= ServerConnection_InvitationAnsweredEvent;

			ServerConnection.DisconnectedFromServerEvent -= ServerConnection_DisconnectedFromServerEvent;
			ServerConnection.ReconnectedToServerEvent -= ServerConnection_ReconnectedToServerEvent;
			ServerConnection.CantReconnectToServerEvent -= ServerConnection_CantReconnectToServerEvent;	
		}

		#endregion
	}

	#endregion
}
