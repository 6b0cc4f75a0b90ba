/*
 * Popup with buddy actions for one player, identified by the id kept in _dowId. Show asks
 * LobbyPlayersView for the player and closes right away if it is missing. Otherwise it sets the
 * title and, for None, Friend and Ignored, shows just the buttons matching that BuddyStatus. Each
 * action forwards _dowId to LobbyPlayersView and then hides the popup, which also turns off the
 * view's Blocker.
 */
using System;
using RentaBex.Common.Plugin.UI;
using RentaBex.PlayReal.Samples.Logic;
using RentaBex.PlayReal.Samples.Views;
using com.zenmerix;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyPlayers
{
	public class PopupBuddy : Popup
	{
		[Serializable]
		public class UIPopupBuddy
		{
			public Button AddToBuddyListButton;
			public Button AddToIgnoreListButton;
			public Button RemoveFromBuddyListButton;
			public Button RemoveFromIgnoreListButton;
		}

		public UIPopupBuddy uiPopupBuddy;
		private int _dowId;

		public void Show(int DoWId)
		{
			// Stored before anything else so the action methods, called later from buttons, target
			// this player.
			_dowId = DoWId;
			base.Show();

			IPlayer buddy = LobbyPlayersView.Instance.GetBuddy(DoWId);
			if (buddy == null)
			{
				Hide();
				return;
			}
			ui.Title.text = buddy.name;
			BuddyStatus buddyStatus = LobbyPlayersView.Instance.GetBuddyStatus(DoWId);
			switch(buddyStatus)
			{
			case BuddyStatus.None:
				uiPopupBuddy.AddToBuddyListButton.gameObject.SetActive(true);
				uiPopupBuddy.AddToIgnoreListButton.gameObject.SetActive(true);
				uiPopupBuddy.RemoveFromBuddyListButton.gameObject.SetActive(false);
				uiPopupBuddy.RemoveFromIgnoreListButton.gameObject.SetActive(false);
				break;
			case BuddyStatus.Friend:
				uiPopupBuddy.AddToBuddyListButton.gameObject.SetActive(false);
				uiPopupBuddy.AddToIgnoreListButton.gameObject.SetActive(false);
				uiPopupBuddy.RemoveFromBuddyListButton.gameObject.SetActive(true);
				uiPopupBuddy.RemoveFromIgnoreListButton.gameObject.SetActive(false);
				break;
			case BuddyStatus.Ignored:
				uiPopupBuddy.AddToBuddyListButton.gameObject.SetActive(false);
				uiPopupBuddy.AddToIgnoreListButton.gameObject.SetActive(false);
				uiPopupBuddy.RemoveFromBuddyListButton.gameObject.SetActive(false);
				uiPopupBuddy.RemoveFromIgnoreListButton.gameObject.SetActive(true);
				break;
			// For any other status, button visibility stays as the previous Show left it.
			default:
				break;
			}
		}

		/// <summary>
		/// Replaces the base Hide: it deactivates the shared Blocker on LobbyPlayersView together
		/// with this popup's object.
		/// </summary>
		public override void Hide()
		{
			LobbyPlayersView.Instance.ui.Blocker.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}

		public void AddToBuddyList()
		{
			LobbyPlayersView.Instance.AddToBuddyList(_dowId);
			Hide();
		}

		public void AddToIgnoreList()
		{
			LobbyPlayersView.Instance.AddToIgnoreList(_dowId);
			Hide();
		}

		public void RemoveFromBuddyList()
		{
			LobbyPlayersView.Instance.RemoveFromBuddyList(_dowId);
			Hide();
		}

		public void RemoveFromIgnoreList()
		{
			LobbyPlayersView.Instance.RemoveFromIgnoreList(_dowId);
			Hide();
		}
	}
}
