/*
 * One lobby player row that holds an IPlayer. Its buddy button opens the LobbyPlayersView buddy
 * popup for Player.w_w_w_id, and its draggable portrait spawns copies that carry the player.
 */
using System;
using RentaBex.PlayReal.Plugin.Utils;
using RentaBex.PlayReal.Samples.Views;
using com.zenmerix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyPlayers
{
	public class LobbyPlayerItem : MonoBehaviour
	{
		public UI ui;

		public IPlayer Player;

		public bool IsActive { get; set; }

		public void ShowPopupChangeBuddyState()
		{
			LobbyPlayersView.Instance.ShowPopupBudddy(Player.w_w_w_id);
		}

		/// <summary>
		/// Receives the newly created drag copy, stores Player as its Data, and loads the player's
		/// avatar into the copy's Image.
		/// </summary>
		public void OnPlayerPortraitCreated(Draggable draggableSource, Draggable draggableCreated)
		{
			Image image = draggableCreated.GetComponent<Image>();
			draggableCreated.Data = Player;
			AvatarPortraitLoader.LoadPlayerAvatar((Player)Player, image);
		}

		[Serializable]
		public class UI
		{
			public Text PlayerName;
			public Button BuddyListButton;
			public Draggable Draggable;
		}
	}
}
