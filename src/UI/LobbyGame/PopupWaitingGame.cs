/*
 * Popup shown while a lobby game waits for its players. The count overload hides every slot, adds
 * the connected player to the list if absent, fills slots with players in list order, and marks
 * the remaining slots up to the count as empty. The message overload reuses that layout and then
 * offers Accept and Decline. Acceptance, rejection and removal events find a slot by the player's
 * w_w_w_id and change its icons or empty it. Both Show overloads do nothing once
 * LobbyGameView.IsDestroyed is set.
 */
using RentaBex.Common.Plugin.UI;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Utils;
using RentaBex.PlayReal.Samples.Views;
using com.zenmerix;
using com.zenmerix.async;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyGame
{
    public class PopupWaitingGame : Popup
    {
        #region Class UI

        [Serializable]
        public class UIPopupWaitingGame
        {
            public List<LobbyPlayerSlot> LobbyPlayerSlots;
            public Button AcceptButton;
            public Button DeclineButton;
            public Button LeaveButton;
        } 

        #endregion

        #region Properties

        public UIPopupWaitingGame uiPopupWaitingGame;

        #endregion

        #region Functions

        public void Show(string message, List<com.zenmerix.Player> playersInvited)
        {
            if (LobbyGameView.IsDestroyed)
                return;
            
            ui.Message.text = message;
            // Must run before the lines below: the count overload hides the message and the Accept
            // and Decline buttons, and these lines show them again.
            Show(playersInvited.Count, playersInvited);
            ui.Message.gameObject.SetActive(true);
            uiPopupWaitingGame.AcceptButton.gameObject.SetActive(true);
            uiPopupWaitingGame.DeclineButton.gameObject.SetActive(true);
            uiPopupWaitingGame.LeaveButton.gameObject.SetActive(false);
        }

        public void Show(int countPlayers, List<com.zenmerix.Player> playersInvited = null)
        {
            if (LobbyGameView.IsDestroyed)
                return;
            
            Show();
            // The connected player is added to the caller's own list, so that list grows by one if
            // it lacked them.
            if (playersInvited == null)
                playersInvited = new List<com.zenmerix.Player>();
            if (!playersInvited.Exists(p => { return p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id; }))
                playersInvited.Add(PlayRealManager.Instance.Persistence.ConnectedPlayer);

            uiPopupWaitingGame.LobbyPlayerSlots.ForEach(lps => { lps.HideSlot(); });

            ui.Message.gameObject.SetActive(false);
            ui.CloseButton.gameObject.SetActive(false);
            uiPopupWaitingGame.AcceptButton.gameObject.SetActive(false);
            uiPopupWaitingGame.DeclineButton.gameObject.SetActive(false);
            uiPopupWaitingGame.LeaveButton.gameObject.SetActive(true);

            // Example: countPlayers 4 with two invited players plus the connected one gives slots
            // 0 to 2 filled by AddPlayer and slot 3 set empty. countPlayers 2 with those three
            // players is raised to 3. The count must not exceed LobbyPlayerSlots.Count, or
            // indexing throws.
            if (countPlayers < playersInvited.Count)
                countPlayers = playersInvited.Count;

            for (int i = 0; i < countPlayers; i++)
            {
                if (i < playersInvited.Count)
                {
                    AddPlayer(playersInvited[i]);
                }
                else
                {
                    uiPopupWaitingGame.LobbyPlayerSlots[i].SetEmptySlot();
                }
            }
        }

        private void AddPlayer(com.zenmerix.Player player)
        {
            // Prefers an Empty slot, then a Hidden one. After the reset above every slot is
            // Hidden, so player k lands in slot k. If no slot is left, the player is not shown.
            LobbyPlayerSlot lps = uiPopupWaitingGame.LobbyPlayerSlots.Find(l => { return l.State == LobbyPlayerSlotState.Empty; });
            if (lps == null)
            {
                lps = uiPopupWaitingGame.LobbyPlayerSlots.Find(l => { return l.State == LobbyPlayerSlotState.Hidden; });
            }

            if (lps != null)
            {
                // The connected player's slot gets no OnlinePlayer, so GetLobbyPlayerSlot never
                // finds it and later icon updates skip it.
                bool isCurrentPlayer = player.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id;
                if (isCurrentPlayer)
                    lps.SetCurrentPlayerInSlot();
                else
                    lps.SetPlayer(player);

                lps.ui.AcceptIcon.gameObject.SetActive(false);
                lps.ui.DeclineIcon.gameObject.SetActive(false);

                // Acceptances already stored in Persistence are shown again whenever the popup is
                // rebuilt.
                if (PlayRealManager.Instance.Persistence.InvitationAcceptedByPlayers != null && PlayRealManager.Instance.Persistence.InvitationAcceptedByPlayers.Contains(player.w_w_w_id))
                {
                    lps.ui.AcceptIcon.gameObject.SetActive(true);
                }
            }
        }

        public void RemovePlayer(com.zenmerix.Player player)
        {
            LobbyPlayerSlot lps = GetLobbyPlayerSlot(player);
            if (lps != null)
            {
                // The slot becomes Empty rather than Hidden, so AddPlayer reuses it first.
                lps.SetEmptySlot();
            }
        }

        public void ShowDenied(LobbyJoinDeniedRequest.JoinError cause)
        {
            uiPopupWaitingGame.LobbyPlayerSlots.ForEach(lps => { lps.HideSlot(); });

            ui.Message.gameObject.SetActive(true);
            // The reason shown is the enum member's name from ToString.
            ui.Message.text = string.Format("You can't join the game : {0}", cause.ToString());
            ui.CloseButton.gameObject.SetActive(true);

            uiPopupWaitingGame.AcceptButton.gameObject.SetActive(false);
            uiPopupWaitingGame.DeclineButton.gameObject.SetActive(false);
            uiPopupWaitingGame.LeaveButton.gameObject.SetActive(false);
        }

        public void PlayerAcceptInvitation(com.zenmerix.Player player)
        {
            LobbyPlayerSlot lps = GetLobbyPlayerSlot(player);
            if (lps != null)
            {
                lps.ui.AcceptIcon.gameObject.SetActive(true);
            }
        }

        public void PlayerRejectInvitation(com.zenmerix.Player player)
        {
            LobbyPlayerSlot lps = GetLobbyPlayerSlot(player);
            if (lps != null)
            {
                lps.ui.DeclineIcon.gameObject.SetActive(true);
            }

            ui.Message.gameObject.SetActive(true);
            // A rejection cancels the game, so only the Close button is left.
            ui.Message.text = string.Format("{0} rejected the invitation.\r\nThe game is cancelled", player.name);
            ui.CloseButton.gameObject.SetActive(true);
            uiPopupWaitingGame.AcceptButton.gameObject.SetActive(false);
            uiPopupWaitingGame.DeclineButton.gameObject.SetActive(false);
            uiPopupWaitingGame.LeaveButton.gameObject.SetActive(false);
        }

        private LobbyPlayerSlot GetLobbyPlayerSlot(com.zenmerix.Player player)
        {
            // Only slots filled with an online player can match; the connected player's slot,
            // local friends and bots never match.
            return uiPopupWaitingGame.LobbyPlayerSlots.Find(l => { return l.OnlinePlayer != null && l.OnlinePlayer.w_w_w_id == player.w_w_w_id; });
        }

        #endregion functions
    }
}
