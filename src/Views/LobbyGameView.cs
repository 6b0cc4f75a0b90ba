/*
 * Drives a Unity lobby screen with tabs for local games, replays, joining open games, resuming
 * games, and creating online quick, advanced or invitation games. Start builds a LobbyGameLogic
 * from the PlayRealManager connection and persistence, subscribes eight handlers to its events and
 * then calls its Init; OnDestroy removes the same eight handlers and disposes it. Incoming game
 * lists pass through RefreshGameList, which reuses pooled GameItem objects instead of destroying
 * them. User actions such as CreateGame, JoinGame and ReplayGame read the selected toggles,
 * dropdowns and slots, hand the result to the logic object, and show PopupWaitingGame where a wait
 * follows. The static IsDestroyed flag is shared by every instance and lets some handlers ignore
 * events that arrive after destruction.
 */
using System;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using RentaBex.PlayReal.Samples.Logic;
using RentaBex.PlayReal.Samples.UI.LobbyGame;
using RentaBex.Common.Plugin.UI;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Samples.UI;
using com.zenmerix;
using com.zenmerix.async;
using UnityEngine;
using UnityEngine.UI;
using RentaBex.Common.Plugin.Utils.Extensions;

namespace RentaBex.PlayReal.Samples.Views
{
    /// <summary>
    /// The public Show*Tab, *_OnChanged, *_OnDraggable* and action methods take Unity event
    /// parameters: bool for toggles, int for dropdowns and DropSlot for drops. This lets them be
    /// bound as inspector callbacks.
    /// </summary>
    public class LobbyGameView : MonoBehaviour
    {
        /// <summary>
        /// Serializable bundle of scene references assigned in the inspector. The tab and action
        /// methods read these fields directly. The slot lists are indexed at 0, 1 and 2, so each
        /// list needs at least three entries.
        /// </summary>
        [Serializable]
        public class UI
        {
            public Canvas Canvas;

            [Header("Panels")]
            public Transform CreateGamePanel;
            public Transform JoinGamePanel;
            public Transform ResumeGamePanel;
            public Transform LocalGamePanel;
            public Transform ReplayGamePanel;

            [Header("Tabs")]
            public Toggle LocalToggle;
            public Toggle JoinToggle;
            public Toggle QuickToggle;
            public Toggle AdvancedToggle;
            public Toggle InvitationToggle;

            [Header("Replay")]
            public ToggleGroup ReplayGameItemsParent;
            public Button ReplayGameButton;

            [Header("Create offline game")]
            public List<LobbyPlayerSlot> LobbyPlayerSlots;
            public Button CreateOfflineGameButton;

            [Header("Opened games")]
            public List<GameItem> OpenedGameItems;
            public ToggleGroup OpenedGameItemsParent;
            public Text SelectedOpenedGameDetails;
            public Button OpenedGameJoinButton;
            public InputField OpenedGamePasswordInputField;
            public Transform OpenedGamePasswordFrame;

            [Header("Resume games")]
            public List<GameItem> ResumeGameItems;
            public ToggleGroup ResumeGameItemsParent;
            public Text SelectedResumeGameDetails;
            public Button ResumeGameJoinButton;

            [Header("Create online game")]
            public Transform InvitationPlayerSlots;
            /// <summary>
            /// Index 0 holds the current player. The index of the slot whose FirstPlayer toggle is
            /// on becomes configuration.first_player in CreateGame.
            /// </summary>
            public List<LobbyPlayerSlot> InvitationLobbyPlayerSlots;
            public Transform CountPlayersSlot;
            public Transform FirstPlayerSlot;
            public Transform MinimumKarmaSlot;
            public Transform MinimumScoreSlot;
            public Transform PrivateSlot;
            public Transform RankedSlot;
            public Transform DurationSlot;
            public Transform ReplaceByBotSlot;

            /// <summary>
            /// Index 0 stands for two players: CreateGame and NumberOfPlayer_OnChanged both add 2
            /// to the selected index.
            /// </summary>
            public Dropdown CountPlayersDropdown;
            public Dropdown FirstPlayerDropdown;
            /// <summary>
            /// The MinimumKarma and MinimumScore dropdown indices select entries from arrays in
            /// CreateGame. Their option counts therefore must not exceed those arrays, which hold
            /// three and five entries.
            /// </summary>
            public Dropdown MinimumKarmaDropdown;
            public Dropdown MinimumScoreDropdown;
            public Toggle PrivateToggle;
            public InputField PrivatePasswordText;
            public Toggle RankedToggle;
            /// <summary>
            /// The selected index picks an entry from the four-entry durationTime array in
            /// CreateGame.
            /// </summary>
            public Dropdown DurationDropdown;
            public Toggle ReplaceByBotToggle;

            public Button CreateOnlineGameButton;

            [Header("Other")]
            public PopupWaitingGame PopupWaitingGame;

            /// <summary>
            /// Replay items keyed by the Time of each replay's GameInitialized event. The key keeps
            /// ShowReplayTab from creating a second item for a replay that is already listed.
            /// </summary>
            public Dictionary<long, ReplayGameItem> ReplayGameItems = new Dictionary<long, ReplayGameItem>();
        }

        /// <summary>
        /// Template cloned by RefreshGameItem when no pooled item is free; each clone is parented
        /// under the list's ToggleGroup.
        /// </summary>
        [Header("Prefab")]
        public GameItem GameItemPrefab;

        /// <summary>
        /// Template cloned once for each replay that ShowReplayTab has not listed yet.
        /// </summary>
        public ReplayGameItem ReplayGameItemPrefab;

        /// <summary>
        /// Static, so the value is shared by all LobbyGameView instances. Init clears it and
        /// OnDestroy sets it. RefreshGameList and two logic callbacks return early while it is
        /// true.
        /// </summary>
        public static bool IsDestroyed = false;

        public UI ui;

        /// <summary>
        /// Created in Init. Server and persistence work goes through it, and its events feed the
        /// callback region below.
        /// </summary>
        private LobbyGameLogic _lobbyGameLogic;

        #region MonoBehaviour

        /// <summary>
        /// Unity runs Start before the first Update, so _lobbyGameLogic is set before Update reads
        /// it.
        /// </summary>
        private void Start()
        {
            Init();
        }

        private void Update()
        {
            // From any tab, Escape returns to the main menu through the logic object.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _lobbyGameLogic.ShowMainMenu();
            }
        }

        #endregion

        #region Init

        private void Init()
        {
            // Reset here because the flag is static and may still be true from an earlier
            // instance's OnDestroy.
            IsDestroyed = false;
            _lobbyGameLogic = new LobbyGameLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
            _lobbyGameLogic.LogEnabled = PlayRealManager.Instance.LogLogicEnabled;
            _lobbyGameLogic.LobbyOpenGameListEvent += LobbyGameLogic_LobbyOpenGameListEvent;
            _lobbyGameLogic.LobbyResumeGameListEvent += LobbyGameLogic_LobbyResumeGameListEvent;
            _lobbyGameLogic.InvitationArrivedEvent += LobbyGameLogic_InvitationArrivedEvent;
            _lobbyGameLogic.InvitationAcceptedEvent += LobbyGameLogic_InvitationAcceptedEvent;
            _lobbyGameLogic.InvitationRejectedEvent += LobbyGameLogic_InvitationRejectedEvent;
            _lobbyGameLogic.LobbyNewPlayerEvent += LobbyGameLogic_LobbyNewPlayerEvent;
            _lobbyGameLogic.LobbyPlayerLeftGameEvent += LobbyGameLogic_LobbyPlayerLeftGameEvent;
            _lobbyGameLogic.LobbyJoinDeniedEvent += LobbyGameLogic_LobbyJoinDeniedEvent;
            // Called after all subscriptions, so any event raised from inside Init already reaches
            // these handlers.
            _lobbyGameLogic.Init();
        }

        /// <summary>
        /// Mark-and-sweep update of one pooled list: every item is marked unrefreshed, each
        /// incoming game refreshes and marks its item, and any item still unmarked is switched off
        /// and deactivated. Example: items for games 1, 2 and 3 are active and games 2 and 4
        /// arrive. Item 2 is updated in place, and game 4 gets a new instance because no item is
        /// inactive yet. Items 1 and 3 are then hidden, ready for reuse.
        /// </summary>
        private void RefreshGameList(List<IGameDetails> listGameDetails, ToggleGroup parentToggle, List<GameItem> gameItems, Button joinButton,
                                     Text details)
        {
            // Returns before touching any item once the view is destroyed, because the lists hold
            // scene objects.
            if (IsDestroyed)
            {
                return;
            }
            gameItems.ForEach(gi => gi.Refreshed = false);

            foreach (IGameDetails gameDetails in listGameDetails)
            {
                RefreshGameItem(gameDetails, parentToggle, gameItems);
            }

            // disable unnecessary game items
            gameItems.FindAll(gi => !gi.Refreshed).ForEach(gi =>
                                                           {
                                                               gi.ui.Toggle.isOn = false;
                                                               gi.gameObject.SetActive(false);
                                                           });

            // The join button follows the ToggleGroup. If a selection survived the refresh, the
            // button stays enabled. Otherwise it is disabled and the details text cleared, since
            // the selected item was just switched off.
            if (parentToggle.AnyTogglesOn())
            {
                joinButton.interactable = true;
            }
            else
            {
                joinButton.interactable = false;
                details.text = string.Empty;
            }
        }

        /// <summary>
        /// Picks an item in three steps: one already showing the same game_id, else any inactive
        /// pooled item, else a new clone added to the pool. The group and listener are wired only
        /// on creation, so reused items keep the GameItemToggle_OnChanged listener from when they
        /// were made.
        /// </summary>
        private void RefreshGameItem(IGameDetails gameDetails, ToggleGroup parent, List<GameItem> gameItems)
        {
            // Matching by game_id first keeps a game's item, and its toggle state, the same across
            // refreshes while that game stays listed.
            GameItem gameItem = gameItems.Find(g => g.GameDetails.game_id == gameDetails.game_id);
            // find an unused game item  or instantiate a new one
            if (gameItem == null)
            {
                gameItem = gameItems.Find(g => !g.gameObject.activeSelf);
            }
            if (gameItem == null)
            {
                gameItem = Instantiate(GameItemPrefab);
                gameItem.ui.Toggle.group = parent;
                gameItem.ui.Toggle.onValueChanged.AddListener(GameItemToggle_OnChanged);

                gameItem.transform.SetParent(parent.transform);
                // SetParent keeps the world transform by default, which can change localScale
                // under a scaled canvas, so the scale is reset afterwards.
                gameItem.transform.localScale = Vector3.one;

                gameItems.Add(gameItem);
            }

            // Only status reports carry turn and status data. Other game details show the
            // per-player time limit instead.
            StatusReport statusReport = gameDetails as StatusReport;

            // now the game item exists, refresh it
            gameItem.gameObject.SetActive(true);

            gameItem.Refreshed = true;

            gameItem.ui.GameName.text = gameDetails.configuration.name;
            gameItem.GameDetails = gameDetails;

            if (statusReport != null)
            {
                if (statusReport.status == GameStatus.IN_PROGRESS)
                {
                    // The first id in next_player_ids names the player whose turn is shown. That
                    // player is compared with the connected player by w_w_w_id.
                    Player currentPlayer = statusReport.players.Find(p => p.id == statusReport.next_player_ids.First());
                    if (currentPlayer.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id)
                    {
                        gameItem.ui.Detail.text = "Your turn";
                    }
                    else
                    {
                        gameItem.ui.Detail.text = string.Format("{0}'s turn", currentPlayer.name);
                    }
                }
                else
                {
                    gameItem.ui.Detail.text = statusReport.status.ToString();
                }
                // The toggle is shown only for IN_PROGRESS games, so items with other statuses are
                // listed but cannot be selected.
                gameItem.ui.Toggle.gameObject.SetActive(statusReport.status == GameStatus.IN_PROGRESS);
            }
            else
            {
                // configuration.timeout is in seconds; for example, 180 gives a three-minute span,
                // which is passed to ToStringExtended.
                TimeSpan timeSpan = TimeSpan.FromSeconds(gameDetails.configuration.timeout);
                gameItem.ui.Detail.text = string.Format("{0} / player", timeSpan.ToStringExtended(string.Empty));
            }
        }

        /// <summary>
        /// Activates the one panel equal to the argument and deactivates the other four; a
        /// transform that matches none of them hides all five.
        /// </summary>
        private void ShowPanel(Transform panel)
        {
            ui.LocalGamePanel.gameObject.SetActive(panel == ui.LocalGamePanel);
            ui.ReplayGamePanel.gameObject.SetActive(panel == ui.ReplayGamePanel);
            ui.JoinGamePanel.gameObject.SetActive(panel == ui.JoinGamePanel);
            ui.CreateGamePanel.gameObject.SetActive(panel == ui.CreateGamePanel);
            ui.ResumeGamePanel.gameObject.SetActive(panel == ui.ResumeGamePanel);
        }

        #endregion

        #region Toggle tab

        /// <summary>
        /// Tab handlers receive the toggle's new state and return on false. In a ToggleGroup,
        /// switching tabs fires once for the toggle turned off and once for the one turned on, and
        /// only the second should act.
        /// </summary>
        public void ShowOnlineTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.JoinGamePanel);
            ui.JoinToggle.isOn = true; // show OpenedGameItems tab by default
        }

        public void ShowLocalTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.LocalGamePanel);
            // Resets the local panel to one filled slot, one empty drop target and one hidden
            // slot.
            ui.LobbyPlayerSlots[0].SetCurrentPlayerInSlot();
            ui.LobbyPlayerSlots[1].SetEmptySlot();
            ui.LobbyPlayerSlots[2].HideSlot();

            // Restores sibling order, since OnDraggableAdded moves revealed slots to the end of
            // the layout.
            ui.LobbyPlayerSlots[0].transform.SetSiblingIndex(0);
            ui.LobbyPlayerSlots[1].transform.SetSiblingIndex(1);
            ui.LobbyPlayerSlots[2].transform.SetSiblingIndex(2);
        }

        public void ShowReplayTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.ReplayGamePanel);

            // Replays are added incrementally: items already in ReplayGameItems are kept, and none
            // are removed here.
            List<GameStateBase> replays = _lobbyGameLogic.GetReplayGameState();
            foreach (GameStateBase replay in replays)
            {
                // The GameInitialized event's Time serves as both the dictionary key and the
                // displayed date, read as DateTime ticks.
                var timeStamp = (GameInitialized)replay.Events.Find(e => e is GameInitialized);

                if (!ui.ReplayGameItems.ContainsKey(timeStamp.Time))
                {
                    ReplayGameItem replayGameItem = Instantiate(ReplayGameItemPrefab);
                    replayGameItem.ui.Toggle.group = ui.ReplayGameItemsParent;
                    replayGameItem.ui.Toggle.onValueChanged.AddListener(ReplayGameItemToggle_OnChanged);

                    replayGameItem.GameState = replay;
                    replayGameItem.ui.Date.text = new DateTime(timeStamp.Time).ToString("dd/MM/yyy - HH:mm");
                    for (int i = 0; i < replay.PlayerSeats.Count; i++)
                    {
                        // Joins seat names with " - " between them and nothing after the last; for
                        // example, three seats give "A - B - C".
                        replayGameItem.ui.Players.text += replay.PlayerSeats[i].Name + (i < replay.PlayerSeats.Count - 1 ? " - " : string.Empty);
                    }
                    replayGameItem.transform.SetParent(ui.ReplayGameItemsParent.transform);
                    replayGameItem.transform.localScale = Vector3.one;

                    ui.ReplayGameItems.Add(timeStamp.Time, replayGameItem);
                }
            }
        }

        public void ShowJoinTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.JoinGamePanel);

            // Opening the join tab calls WhatsNewPussycat on the logic object. Open-game lists
            // reach this view through LobbyOpenGameListEvent.
            _lobbyGameLogic.WhatsNewPussycat();
        }

        public void ShowCreateTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.CreateGamePanel);
            // Turning Quick on makes it the default creation mode each time the create tab opens.
            ui.QuickToggle.isOn = true;
        }

        public void ShowResumeTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.ResumeGamePanel);
        }

        /// <summary>
        /// Quick mode shows only the player count and ranked settings; CreateGame fixes its other
        /// settings itself.
        /// </summary>
        public void ShowQuickTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.CreateGamePanel);
            ui.InvitationPlayerSlots.gameObject.SetActive(false);
            ui.CountPlayersSlot.gameObject.SetActive(true);
            ui.FirstPlayerSlot.gameObject.SetActive(false);
            ui.MinimumKarmaSlot.gameObject.SetActive(false);
            ui.MinimumScoreSlot.gameObject.SetActive(false);
            ui.PrivateSlot.gameObject.SetActive(false);
            ui.RankedSlot.gameObject.SetActive(true);
            ui.DurationSlot.gameObject.SetActive(false);
            ui.ReplaceByBotSlot.gameObject.SetActive(false);
            ui.CreateOnlineGameButton.interactable = true;
        }

        /// <summary>
        /// Advanced mode shows every setting except the invitation slots.
        /// </summary>
        public void ShowAdvancedTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.CreateGamePanel);
            ui.InvitationPlayerSlots.gameObject.SetActive(false);
            ui.CountPlayersSlot.gameObject.SetActive(true);
            ui.FirstPlayerSlot.gameObject.SetActive(true);
            ui.MinimumKarmaSlot.gameObject.SetActive(true);
            ui.MinimumScoreSlot.gameObject.SetActive(true);
            ui.PrivateSlot.gameObject.SetActive(true);
            ui.RankedSlot.gameObject.SetActive(true);
            ui.DurationSlot.gameObject.SetActive(true);
            ui.ReplaceByBotSlot.gameObject.SetActive(true);
            ui.CreateOnlineGameButton.interactable = true;
        }

        /// <summary>
        /// Invitation mode shows the invite slots plus the ranked and duration settings. It
        /// disables the create button until a drop re-enables it.
        /// </summary>
        public void ShowInvitationTab(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            ShowPanel(ui.CreateGamePanel);
            ui.InvitationPlayerSlots.gameObject.SetActive(true);
            ui.CountPlayersSlot.gameObject.SetActive(false);
            ui.FirstPlayerSlot.gameObject.SetActive(false);
            ui.MinimumKarmaSlot.gameObject.SetActive(false);
            ui.MinimumScoreSlot.gameObject.SetActive(false);
            ui.PrivateSlot.gameObject.SetActive(false);
            ui.RankedSlot.gameObject.SetActive(true);
            ui.DurationSlot.gameObject.SetActive(true);
            ui.ReplaceByBotSlot.gameObject.SetActive(false);

            ui.InvitationLobbyPlayerSlots[0].SetCurrentPlayerInSlot();
            ui.InvitationLobbyPlayerSlots[1].SetEmptySlot();
            ui.InvitationLobbyPlayerSlots[2].HideSlot();

            ui.InvitationLobbyPlayerSlots[0].transform.SetSiblingIndex(0);
            ui.InvitationLobbyPlayerSlots[1].transform.SetSiblingIndex(1);
            ui.InvitationLobbyPlayerSlots[2].transform.SetSiblingIndex(2);

            ui.CreateOnlineGameButton.interactable = false;

            // Switches the shared LobbyPlayersView singleton to its friends tab.
            LobbyPlayersView.Instance.SelectFriendsTab();
        }
        #endregion

        #region Draggable tab

        /// <summary>
        /// Runs after a player is removed from a slot. The slot is hidden, every remaining empty
        /// slot is hidden, and the first hidden slot in list order becomes the single empty drop
        /// target. Example: slots [current, invited, empty] with the invited one removed become
        /// [current, empty, hidden].
        /// </summary>
        private void OnDraggableDeleted(List<LobbyPlayerSlot> lobbyPlayerSlots, DropSlot dropSlot, Button createGameButton)
        {
            LobbyPlayerSlot lobbyPlayerSlot = lobbyPlayerSlots.Find(lps => lps.ui.Slot == dropSlot);
            lobbyPlayerSlot.HideSlot();

            // Hide all empty slots
            lobbyPlayerSlots.FindAll(lps => lps.State == LobbyPlayerSlotState.Empty).ForEach(lps => lps.HideSlot());

            //Show first hidden slot
            LobbyPlayerSlot hiddenLobbyPlayerSlot = lobbyPlayerSlots.Find(lps => lps.State == LobbyPlayerSlotState.Hidden);
            hiddenLobbyPlayerSlot.SetEmptySlot();

            // update create game button state
            createGameButton.interactable = lobbyPlayerSlots.Exists(lps => lps.IsInvited());
        }

        /// <summary>
        /// Fills the drop slot from its draggable and reveals one hidden slot, moved to the end, as
        /// the next drop target. When no hidden slot is left, every slot stays filled.
        /// </summary>
        private void OnDraggableAdded(List<LobbyPlayerSlot> lobbyPlayerSlots, DropSlot dropSlot, Button createGameButton)
        {
            LobbyPlayerSlot lobbyPlayerSlot = lobbyPlayerSlots.Find(lps => lps.ui.Slot == dropSlot);
            lobbyPlayerSlot.SetPlayerFromDraggable();

            LobbyPlayerSlot hiddenLobbyPlayerSlot = lobbyPlayerSlots.Find(lps => lps.State == LobbyPlayerSlotState.Hidden);
            if (hiddenLobbyPlayerSlot != null)
            {
                hiddenLobbyPlayerSlot.transform.SetAsLastSibling();
                hiddenLobbyPlayerSlot.SetEmptySlot();
            }

            // Any accepted drop enables the create button.
            createGameButton.interactable = true;
        }

        public void LocalPanel_OnDraggableDeleted(DropSlot dropSlot)
        {
            OnDraggableDeleted(ui.LobbyPlayerSlots, dropSlot, ui.CreateOfflineGameButton);
        }

        public void LocalPanel_OnDraggableAdded(DropSlot dropSlot)
        {
            OnDraggableAdded(ui.LobbyPlayerSlots, dropSlot, ui.CreateOfflineGameButton);
        }

        public void InvitationPanel_OnDraggableDeleted(DropSlot dropSlot)
        {
            OnDraggableDeleted(ui.InvitationLobbyPlayerSlots, dropSlot, ui.CreateOnlineGameButton);
        }

        /// <summary>
        /// Rejects a drop whose draggable Data equals that of a draggable in another slot. The
        /// target slot is emptied and the dropped object destroyed, leaving the earlier slot
        /// untouched. Only the invitation panel runs this check.
        /// </summary>
        public void InvitationPanel_OnDraggableAdded(DropSlot dropSlot)
        {
            // don't accept the same player twice
            if (ui.InvitationLobbyPlayerSlots.Exists(
                                                     lps =>
                                                     lps.ui.Slot.CurrentDraggable != null &&
                                                     lps.ui.Slot.CurrentDraggable.Data == dropSlot.CurrentDraggable.Data
                                                     && lps.ui.Slot != dropSlot))
            {
                LobbyPlayerSlot lobbyPlayerSlot = ui.InvitationLobbyPlayerSlots.Find(lps => lps.ui.Slot == dropSlot);
                lobbyPlayerSlot.SetEmptySlot();
                Destroy(dropSlot.CurrentDraggable.gameObject);
            }
            else
            {
                OnDraggableAdded(ui.InvitationLobbyPlayerSlots, dropSlot, ui.CreateOnlineGameButton);
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// The password field can be edited only while the private toggle is on.
        /// </summary>
        public void Private_OnChanged(bool value)
        {
            ui.PrivatePasswordText.interactable = value;
            ui.PrivatePasswordText.readOnly = !value;
        }

        /// <summary>
        /// Rebuilds the first-player options as 1 to N, where N is the player count (index + 2).
        /// Index 0 gives "1" and "2"; index 1 gives "1", "2" and "3". The selection resets to the
        /// first option, and RefreshShownValue updates the caption.
        /// </summary>
        public void NumberOfPlayer_OnChanged(int selectedIndex)
        {
            ui.FirstPlayerDropdown.ClearOptions();
            for (int i = 1; i < selectedIndex + 3; ++i)
            {
                ui.FirstPlayerDropdown.options.Add(new Dropdown.OptionData(i.ToString()));
            }
            ui.FirstPlayerDropdown.value = 0;
            ui.FirstPlayerDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Shared by the toggles of both open and resume items. The JoinToggle state decides which
        /// list, details text and join button it updates.
        /// </summary>
        private void GameItemToggle_OnChanged(bool isOn)
        {
            if (!isOn)
            {
                return;
            }

            // Retrieve GameDetails from select GameItem
            GameItem gameItem = null;
            Text selectedGameDetailsFrame = null;
            Button joinButton = null;
            if (ui.JoinToggle.isOn)
            {
                gameItem = ui.OpenedGameItems.Find(gi => gi.ui.Toggle.isOn);
                selectedGameDetailsFrame = ui.SelectedOpenedGameDetails;
                joinButton = ui.OpenedGameJoinButton;
            }
            else
            {
                gameItem = ui.ResumeGameItems.Find(gi => gi.ui.Toggle.isOn);
                selectedGameDetailsFrame = ui.SelectedResumeGameDetails;
                joinButton = ui.ResumeGameJoinButton;
            }

            // Refresh detail frame from selected game item GameDetails
            string detailNewText = string.Empty;
            // The selected game's player names are joined one per line.
            if (gameItem != null)
            {
                foreach (IPlayer player in gameItem.GameDetails.players)
                {
                    if (detailNewText != string.Empty)
                    {
                        detailNewText += "\r\n";
                    }
                    detailNewText += player.name;
                }

                joinButton.interactable = true;
                ui.OpenedGamePasswordInputField.text = string.Empty;
                // The password frame appears only for private games. The field is cleared on each
                // new selection so text typed for one game is not sent for another.
                ui.OpenedGamePasswordFrame.gameObject.SetActive(gameItem.GameDetails.configuration.@private);
            }
            else
            {
                joinButton.interactable = false;
                ui.OpenedGamePasswordFrame.gameObject.SetActive(false);
            }

            selectedGameDetailsFrame.text = detailNewText;
        }

        private void ReplayGameItemToggle_OnChanged(bool isOn)
        {
            if (!isOn)
            {
                return;
            }

            // The replay button is enabled when any replay toggle in the dictionary is on.
            ReplayGameItem replayGameItem = ui.ReplayGameItems.Values.ToList().Find(rgi => rgi.ui.Toggle.isOn);
            ui.ReplayGameButton.interactable = replayGameItem != null;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Branches on the tab toggles. The local tab builds seats and starts a local game.
        /// Otherwise, the quick, advanced or invitation toggle decides how a GameConfiguration is
        /// filled and sent.
        /// </summary>
        public void CreateGame()
        {
            if (ui.LocalToggle.isOn)
            {
                // Slots without a seat yield null and are removed, so the list holds only filled
                // seats.
                List<IPlayerSeat> lobbyPlayerSlots = ui.LobbyPlayerSlots.ConvertAll(lps => lps.GetPlayerSeat());
                lobbyPlayerSlots.RemoveAll(lps => lps == null);

                // Manage first player
                int firstPlayerIndex = ui.LobbyPlayerSlots.FindIndex(lps => lps.ui.FirstPlayer.isOn);
                if (firstPlayerIndex >= 0)
                {
                    // Rotates the seat list so the first player leads while the cyclic order is
                    // kept; for example, seats [A, B, C] with index 1 become [B, C, A].
                    List<IPlayerSeat> playerSeatsReordered = new List<IPlayerSeat>();
                    // Add players after first player
                    for (int i = firstPlayerIndex; i < lobbyPlayerSlots.Count; ++i)
                    {
                        playerSeatsReordered.Add(lobbyPlayerSlots[i]);
                    }

                    // Add players before first player
                    for (int i = 0; i < firstPlayerIndex; ++i)
                    {
                        playerSeatsReordered.Add(lobbyPlayerSlots[i]);
                    }

                    lobbyPlayerSlots = playerSeatsReordered;
                }

                _lobbyGameLogic.CreateLocalGame(lobbyPlayerSlots);
            }
            else
            {
                GameConfiguration configuration = new GameConfiguration();
                // Turn timeouts in seconds, indexed by DurationDropdown: 60, 180, one day and one
                // week.
                int[] durationTime = {60, 180, 60*60*24, 60*60*24*7};
                if (ui.QuickToggle.isOn)
                {                    
                    configuration.name = PlayRealManager.Instance.Persistence.ConnectedPlayer.name + "'s Quick game";
                    configuration.rated = ui.RankedToggle.isOn;
                    // Dropdown index 0 means two players. Min and max are set equal, so the game
                    // has a fixed size.
                    configuration.min_players = ui.CountPlayersDropdown.value + 2;
                    configuration.max_players = ui.CountPlayersDropdown.value + 2;
                    configuration.game_mode = GameConfiguration.GameMode.MATCHMAKING;
                    // Quick games always use the second entry, 180 seconds.
                    configuration.timeout = durationTime[1];

                    _lobbyGameLogic.CreateOnlineGame(configuration, string.Empty);

                    ui.PopupWaitingGame.Show(configuration.min_players, null);
                }
                else if (ui.AdvancedToggle.isOn)
                {
                    // Dropdown indices pick the actual threshold; for example, karma index 1 gives
                    // 40 and score index 2 gives 1100.
                    int[] minimumKarmaValOptions = {20, 40, 60};
                    int[] minimumScoreValOptions = {0, 1000, 1100, 1200, 1300};

                    configuration.name = PlayRealManager.Instance.Persistence.ConnectedPlayer.name + "'s advanced game";
                    configuration.min_players = ui.CountPlayersDropdown.value + 2;
                    configuration.max_players = ui.CountPlayersDropdown.value + 2;
                    // Stored one-based, matching the "1" to "N" labels built by
                    // NumberOfPlayer_OnChanged.
                    configuration.first_player = ui.FirstPlayerDropdown.value + 1;
                    configuration.min_karma = minimumKarmaValOptions[ui.MinimumKarmaDropdown.value];
                    configuration.min_rankscore = minimumScoreValOptions[ui.MinimumScoreDropdown.value];
                    configuration.@private = ui.PrivateToggle.isOn;
                    configuration.rated = ui.RankedToggle.isOn;
                    configuration.timeout = durationTime[ui.DurationDropdown.value];
                    configuration.game_mode = GameConfiguration.GameMode.MATCHMAKING;

                    // The password is sent only while the private toggle is on; otherwise an empty
                    // string is passed.
                    string password = string.Empty;
                    if (ui.PrivateToggle.isOn)
                    {
                        password = ui.PrivatePasswordText.text;
                    }

                    _lobbyGameLogic.CreateOnlineGame(configuration, password);

                    ui.PopupWaitingGame.Show(configuration.min_players, null);
                }
                else if (ui.InvitationToggle.isOn)
                {
                    configuration.name = PlayRealManager.Instance.Persistence.ConnectedPlayer.name + "'s invitation game";
                    configuration.rated = ui.RankedToggle.isOn;
                    configuration.timeout = durationTime[ui.DurationDropdown.value];
                    // FindIndex yields -1 when no slot is marked. Both -1 and 0 map to 0, and any
                    // other index is used as it is.
                    int firstPlayerIndex = ui.InvitationLobbyPlayerSlots.FindIndex(lps => lps.ui.FirstPlayer.isOn);
                    configuration.first_player = firstPlayerIndex > 0 ? firstPlayerIndex : 0;
                    configuration.game_mode = GameConfiguration.GameMode.INVITATION;

                    List<IPlayerSeat> playerSeats = ui.InvitationLobbyPlayerSlots.ConvertAll(lps => lps.GetPlayerSeat());
                    playerSeats.RemoveAll(lps => lps == null);

                    // The invitation carries the w_w_w_id of each seated player, in slot order.
                    List<int> playerIds = playerSeats.ConvertAll(ps => ps.DoWPlayer.w_w_w_id);

                    _lobbyGameLogic.CreateInvitationGame(configuration, playerIds);

                    List<Player> players = playerSeats.ConvertAll(ps => ps.DoWPlayer);

                    // The popup is sized by the count of seated players rather than a configured
                    // minimum, and it lists those players.
                    ui.PopupWaitingGame.Show(players.Count, players);
                }
            }
        }

        /// <summary>
        /// Acts on the toggled item in the open or resume list, chosen by JoinToggle. The matching
        /// join button is enabled only while an item in that list is selected.
        /// </summary>
        public void JoinGame()
        {
            GameItem selectedGameItem = null;
            string password = string.Empty;
            if (ui.JoinToggle.isOn)
            {
                selectedGameItem = ui.OpenedGameItems.Find(gi => gi.ui.Toggle.isOn);
                // Private games send the typed password; public ones send an empty string.
                if (selectedGameItem.GameDetails.configuration.@private)
                {
                    password = ui.OpenedGamePasswordInputField.text;
                }
                _lobbyGameLogic.JoinGame(selectedGameItem.GameDetails, password);
            }
            else
            {
                selectedGameItem = ui.ResumeGameItems.Find(gi => gi.ui.Toggle.isOn);
                _lobbyGameLogic.ResumeSyncGame(selectedGameItem.GameDetails);
            }

            // Both paths show the waiting popup with the game's min_players and its current
            // players.
            ui.PopupWaitingGame.Show(selectedGameItem.GameDetails.configuration.min_players, selectedGameItem.GameDetails.players);
        }

        public void AcceptInvitation()
        {
            _lobbyGameLogic.AcceptInvitation();
            // Details are read from persistence right after AcceptInvitation, so the popup shows
            // whatever CurrentGameDetails holds at that moment.
            IGameDetails gameDetails = PlayRealManager.Instance.Persistence.CurrentGameDetails;
            ui.PopupWaitingGame.Show(gameDetails.configuration.min_players, gameDetails.players);
        }

        public void DeclineInvitation()
        {
            // The popup is hidden before the logic call, here and in LeaveGame.
            ui.PopupWaitingGame.Hide();
            _lobbyGameLogic.DeclineInvitation();
        }

        public void LeaveGame()
        {
            ui.PopupWaitingGame.Hide();
            _lobbyGameLogic.LeaveCurrentWaitingGame();
        }

        public void ReplayGame()
        {
            // ReplayGameButton is enabled only while a replay toggle is on, as set by
            // ReplayGameItemToggle_OnChanged.
            ReplayGameItem selectedReplayGameItem = ui.ReplayGameItems.Values.ToList().Find(rgi => rgi.ui.Toggle.isOn);
            _lobbyGameLogic.ShowReplay(selectedReplayGameItem.GameState);
        }
        #endregion

        #region Callback from logic

        private void LobbyGameLogic_LobbyResumeGameListEvent(List<StatusReport> statusReports)
        {
            // Status reports and open games are both converted to IGameDetails so one
            // RefreshGameList serves both lists. RefreshGameItem then checks for StatusReport
            // again to choose the detail text.
            List<IGameDetails> listGameDetails = statusReports.ConvertAll(sr => sr as IGameDetails);

            RefreshGameList(listGameDetails, ui.ResumeGameItemsParent, ui.ResumeGameItems, ui.ResumeGameJoinButton, ui.SelectedResumeGameDetails);
        }

        private void LobbyGameLogic_LobbyOpenGameListEvent(GameList gameList)
        {
            List<IGameDetails> listGameDetails = gameList.games.ConvertAll(sr => sr as IGameDetails);

            RefreshGameList(listGameDetails, ui.OpenedGameItemsParent, ui.OpenedGameItems, ui.OpenedGameJoinButton, ui.SelectedOpenedGameDetails);
        }

        private void LobbyGameLogic_InvitationArrivedEvent(Player invitedBy, List<Player> players)
        {
            // An arriving invitation reuses the waiting popup with a text prompt naming the
            // inviter, plus the invited players.
            ui.PopupWaitingGame.Show(string.Format("You are invited by {0}\r\nDo you accept the invitation?", invitedBy.name), players);
        }

        private void LobbyGameLogic_InvitationRejectedEvent(Player player)
        {
            ui.PopupWaitingGame.PlayerRejectInvitation(player);
        }

        private void LobbyGameLogic_InvitationAcceptedEvent(Player player)
        {
            // Like the new-player handler, this ignores the event once IsDestroyed is set.
            if (IsDestroyed)
            {
                return;
            }
            ui.PopupWaitingGame.PlayerAcceptInvitation(player);
        }

        private void LobbyGameLogic_LobbyJoinDeniedEvent(LobbyJoinDeniedRequest lobbyJoinDeniedRequest)
        {
            ui.PopupWaitingGame.ShowDenied(lobbyJoinDeniedRequest.cause);
        }

        private void LobbyGameLogic_LobbyNewPlayerEvent(LobbyNewPlayerRequest lobbyNewPlayerRequest)
        {
            if (IsDestroyed)
            {
                return;
            }
            // Each new player re-shows the popup with the game's min_players and its full current
            // player list.
            ui.PopupWaitingGame.Show(lobbyNewPlayerRequest.game.configuration.min_players, lobbyNewPlayerRequest.game.players);
        }

        private void LobbyGameLogic_LobbyPlayerLeftGameEvent(Player leavingPlayer)
        {
            ui.PopupWaitingGame.RemovePlayer(leavingPlayer);
        }

        private void OnDestroy()
        {
            // Set before unsubscribing. The same eight handlers added in Init are then removed and
            // the logic object disposed, so later events from it no longer reach this view.
            IsDestroyed = true;
            _lobbyGameLogic.LobbyResumeGameListEvent -= LobbyGameLogic_LobbyResumeGameListEvent;
            _lobbyGameLogic.LobbyOpenGameListEvent -= LobbyGameLogic_LobbyOpenGameListEvent;
            _lobbyGameLogic.InvitationArrivedEvent -= LobbyGameLogic_InvitationArrivedEvent;
            _lobbyGameLogic.InvitationAcceptedEvent -= LobbyGameLogic_InvitationAcceptedEvent;
            _lobbyGameLogic.InvitationRejectedEvent -= LobbyGameLogic_InvitationRejectedEvent;
            _lobbyGameLogic.LobbyNewPlayerEvent -= LobbyGameLogic_LobbyNewPlayerEvent;
            _lobbyGameLogic.LobbyPlayerLeftGameEvent -= LobbyGameLogic_LobbyPlayerLeftGameEvent;
            _lobbyGameLogic.LobbyJoinDeniedEvent -= LobbyGameLogic_LobbyJoinDeniedEvent;
            _lobbyGameLogic.Dispose();
        }

        #endregion
    }
}
