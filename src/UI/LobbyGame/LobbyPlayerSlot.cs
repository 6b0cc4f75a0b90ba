/*
 * One player seat in the lobby setup. State records what fills the seat and is set by the Set and
 * clear methods. The sources are the connected player, a Draggable dropped into the slot's
 * DropSlot (its tag picks the kind), or an online player passed in directly. GetPlayerSeat turns
 * State into the IPlayerSeat used for the game. HideSlot and SetEmptySlot reset the slot and
 * destroy any Draggable in it. PopupWaitingGame picks slots by State and finds them by
 * OnlinePlayer.
 */
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Utils;
using com.zenmerix;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyGame
{
    public class LobbyPlayerSlot : MonoBehaviour
    {
        #region Class UI

        [System.Serializable]
        public class UI
        {
            public DropSlot Slot;
            public Image Portrait;
            public InputField PlayerNameInputField;
            public Text PlayerName;
            public Toggle FirstPlayer;
            public Image AcceptIcon;
            public Image DeclineIcon;
        }

        #endregion Class UI

        #region Properties

        public UI ui;
        /// <summary>
        /// Set only for the OnlinePlayer state and cleared to null by HideSlot and SetEmptySlot;
        /// PopupWaitingGame matches slots on its w_w_w_id.
        /// </summary>
        public com.zenmerix.Player OnlinePlayer;
        /// <summary>
        /// Portrait tint for an empty slot; SetCurrentPlayerInSlot and SetPlayer set it back to
        /// white.
        /// </summary>
        public Color DefaultSlotColor;
        public LobbyPlayerSlotState State = LobbyPlayerSlotState.Empty;

        #endregion Properties

        #region Functions

        #region Set players

        /// <summary>
        /// Requires Persistence.ConnectedPlayer, which MainMenuLogic stores on authentication; if
        /// it is null, reading its name throws. OnlinePlayer is not set, so lookups by player never
        /// find this slot.
        /// </summary>
        public void SetCurrentPlayerInSlot()
        {
            State = LobbyPlayerSlotState.ConnectedPlayer;
            gameObject.SetActive(true);
            var playerToAdd = PlayRealManager.Instance.Persistence.ConnectedPlayer;
            AvatarPortraitLoader.LoadPlayerAvatar(playerToAdd, ui.Portrait);
            ui.PlayerNameInputField.gameObject.SetActive(false);
            ui.PlayerName.gameObject.SetActive(true);
            ui.Portrait.color = Color.white;
            ui.PlayerName.text = playerToAdd.name;
        }

        /// <summary>
        /// Reads ui.Slot.CurrentDraggable, which DropSlot.OnDrop assigns before raising
        /// OnDraggableAdded; a null draggable throws. The portrait is not loaded on this path.
        /// </summary>
        public void SetPlayerFromDraggable()
        {
            gameObject.SetActive(true);

            if (ui.Slot.CurrentDraggable.CompareTag("DraggableLocalFriend"))
            {
                // A local friend gets an empty, editable name field; GetPlayerSeat reads the typed
                // name from it.
                State = LobbyPlayerSlotState.LocalPlayer;
                ui.PlayerNameInputField.text = string.Empty;
                ui.PlayerNameInputField.gameObject.SetActive(true);
                ui.PlayerNameInputField.readOnly = false;
                ui.PlayerName.gameObject.SetActive(false);
            }
            else if (ui.Slot.CurrentDraggable.CompareTag("DraggableOnlineFriend"))
            {
                State = LobbyPlayerSlotState.OnlinePlayer;
                // Data must be a com.zenmerix.Player. Otherwise "as" gives null and reading its
                // name below throws.
                OnlinePlayer = ui.Slot.CurrentDraggable.Data as com.zenmerix.Player;
                ui.PlayerNameInputField.gameObject.SetActive(false);
                ui.PlayerName.gameObject.SetActive(true);
                ui.PlayerName.text = OnlinePlayer.name;
            }
            else
            {
                // Any tag not matched below leaves State and the label text as they were.
                ui.PlayerNameInputField.gameObject.SetActive(false);
                ui.PlayerName.gameObject.SetActive(true);
                if (ui.Slot.CurrentDraggable.CompareTag("DraggableAIEasy"))
                {
                    State = LobbyPlayerSlotState.BotEasy;
                    ui.PlayerName.text = "AI Easy";
                }
                else if (ui.Slot.CurrentDraggable.CompareTag("DraggableAINormal"))
                {
                    State = LobbyPlayerSlotState.BotNormal;
                    ui.PlayerName.text = "AI Normal";
                }
                else if (ui.Slot.CurrentDraggable.CompareTag("DraggableAIHard"))
                {
                    State = LobbyPlayerSlotState.BotHard;
                    ui.PlayerName.text = "AI Hard";
                }
            }
        }

        /// <summary>
        /// player must not be null, because its name is read at once.
        /// </summary>
        public void SetPlayer(com.zenmerix.Player player)
        {
            State = LobbyPlayerSlotState.OnlinePlayer;
            OnlinePlayer = player;
            gameObject.SetActive(true);
            ui.PlayerNameInputField.gameObject.SetActive(false);
            ui.PlayerName.gameObject.SetActive(true);
            ui.PlayerName.text = OnlinePlayer.name;
            ui.Portrait.color = Color.white;
            AvatarPortraitLoader.LoadPlayerAvatar(player, ui.Portrait);
        }

        #endregion Set players

        #region Clear slot

        public void HideSlot()
        {
            // Hidden deactivates the slot; Empty keeps it visible as a placeholder.
            // PopupWaitingGame fills Empty slots before Hidden ones.
            State = LobbyPlayerSlotState.Hidden;
            gameObject.SetActive(false);
            ui.Portrait.sprite = null;
            ui.PlayerName.gameObject.SetActive(false);
            ui.PlayerNameInputField.gameObject.SetActive(false);
            ui.FirstPlayer.isOn = false;
            if (ui.Slot.CurrentDraggable != null)
            {
                // Unity's Destroy takes effect at the end of the frame; DropSlot.CurrentDraggable
                // keeps the reference until then.
                UnityEngine.Object.Destroy(ui.Slot.CurrentDraggable.gameObject);
            }
            OnlinePlayer = null;
        }

        public void SetEmptySlot()
        {
            State = LobbyPlayerSlotState.Empty;
            gameObject.SetActive(true);
            ui.Portrait.sprite = null;
            ui.PlayerName.gameObject.SetActive(false);
            ui.PlayerNameInputField.gameObject.SetActive(false);
            ui.Portrait.color = DefaultSlotColor;
            ui.FirstPlayer.isOn = false;
            // The accept and decline icons are optional, so each is checked before it is hidden.
            if (ui.AcceptIcon != null)
                ui.AcceptIcon.gameObject.SetActive(false);
            if (ui.DeclineIcon != null)
                ui.DeclineIcon.gameObject.SetActive(false);
            if (ui.Slot.CurrentDraggable != null)
            {
                UnityEngine.Object.Destroy(ui.Slot.CurrentDraggable.gameObject);
            }
            OnlinePlayer = null;
        }

        #endregion Clear slot

        public IPlayerSeat GetPlayerSeat()
        {
            IPlayerSeat playerSeat = null;

            // Empty and Hidden (through default) return null, so callers must skip null seats.
            switch (State)
            {
                case LobbyPlayerSlotState.Empty:
                    break;
                case LobbyPlayerSlotState.ConnectedPlayer:
                    playerSeat = new LocalPlayerSeat(PlayRealManager.Instance.Persistence.ConnectedPlayer);
                    break;
                case LobbyPlayerSlotState.LocalPlayer:
                    // Id 0 with the typed name, which is an empty string if nothing was typed.
                    playerSeat = new LocalPlayerSeat(0, ui.PlayerNameInputField.text);
                    break;
                case LobbyPlayerSlotState.OnlinePlayer:
                    // Uses OnlinePlayer, which SetPlayer or SetPlayerFromDraggable stored.
                    playerSeat = new DistantPlayerSeat(OnlinePlayer, false);
                    break;
                case LobbyPlayerSlotState.BotEasy:
                    // Every bot gets id 0; only the name shows the difficulty.
                    playerSeat = new RobotPlayerSeat(0, "Easy bot");
                    break;
                case LobbyPlayerSlotState.BotNormal:
                    playerSeat = new RobotPlayerSeat(0, "Normal bot");
                    break;
                case LobbyPlayerSlotState.BotHard:
                    playerSeat = new RobotPlayerSeat(0, "Hard bot");
                    break;
                default:
                    break;
            }

            return playerSeat;
        }

        /// <summary>
        /// True for LocalPlayer, OnlinePlayer and all three bot states; false for Hidden, Empty and
        /// the connected player's own slot.
        /// </summary>
        public bool IsInvited()
        {
            return State != LobbyPlayerSlotState.Hidden && State != LobbyPlayerSlotState.Empty && State != LobbyPlayerSlotState.ConnectedPlayer;
        }

        #endregion Functions
    }
}
