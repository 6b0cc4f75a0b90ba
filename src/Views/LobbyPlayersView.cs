using System;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Samples.Logic;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using com.zenmerix;
using com.zenmerix.async;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.Views
{
    /// <summary>
    /// Lobby players panel. It lists the online players, the friends or the ignored players
    /// (one tab each) from LobbyPlayersLogic, and opens PopupBuddy to change a player's status
    /// and show the player's info.
    /// </summary>
    public class LobbyPlayersView : MonoBehaviour
    {
        /// <summary>
        /// Scene references wired in the inspector. The three tabs belong to one ToggleGroup.
        /// </summary>
        [Serializable]
        public class UI
        {
            [Header("Tabs")]
            public Toggle FriendsTab;
            public Toggle IgnoredTab;

            [Header("Players")]
            public Transform LobbyPlayerItemsParent;

            [Header("Popup")]
            public Transform Blocker;
            public PopupBuddy PopupBuddy;
        }

        /// <summary>
        /// Tag of friends' portraits, which the invitation slots accept.
        /// </summary>
        public const string FriendTag = "DraggableOnlineFriend";

        /// <summary>
        /// Tag of the other portraits, which no slot accepts.
        /// </summary>
        public const string NotDroppableTag = "Untagged";

        [Header("Prefab")]
        public LobbyPlayerItem LobbyPlayerItemPrefab;

        /// <summary>
        /// The lobby players view of the current scene, null outside the lobby.
        /// </summary>
        public static LobbyPlayersView Instance;

        public UI ui;

        private LobbyPlayersLogic _lobbyPlayersLogic;
        /// <summary>
        /// Items made so far; the list is rebuilt by reusing them.
        /// </summary>
        private readonly List<LobbyPlayerItem> _lobbyPlayerItems = new List<LobbyPlayerItem>();
        private bool _isDestroyed;

        #region MonoBehaviour

        private void Start()
        {
            Init();
        }

        private void OnDestroy()
        {
            // Set before detaching, so events already queued for this view are ignored.
            _isDestroyed = true;
            // Destroyed before its Start ran (its scene was left at once): nothing to detach.
            if (_lobbyPlayersLogic == null)
            {
                return;
            }
            if (Instance == this)
            {
                Instance = null;
            }
            _lobbyPlayersLogic.RefreshLobbyPlayerListEvent -= LobbyPlayersLogic_RefreshLobbyPlayerListEvent;
            _lobbyPlayersLogic.LobbyPlayerInfoEvent -= LobbyPlayersLogic_LobbyPlayerInfoEvent;
            // Dispose also leaves the lobby.
            _lobbyPlayersLogic.Dispose();
        }

        #endregion

        #region Init

        private void Init()
        {
            Instance = this;
            _lobbyPlayersLogic = new LobbyPlayersLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
            _lobbyPlayersLogic.LogEnabled = PlayRealManager.Instance.LogLogicEnabled;
            _lobbyPlayersLogic.RefreshLobbyPlayerListEvent += LobbyPlayersLogic_RefreshLobbyPlayerListEvent;
            _lobbyPlayersLogic.LobbyPlayerInfoEvent += LobbyPlayersLogic_LobbyPlayerInfoEvent;
            // Init enters the lobby and asks for the lists; the handlers are attached before.
            _lobbyPlayersLogic.Init();
        }

        /// <summary>
        /// Shows the players of the tab that is on as items, reusing the items made before and
        /// hiding the ones left over.
        /// </summary>
        private void RefreshLobbyPlayerList()
        {
            if (_isDestroyed)
            {
                return;
            }

            // An item's popup reads all three lists (GetBuddy, GetBuddyStatus), so no player is
            // shown until all three have arrived.
            List<IPlayer> online = _lobbyPlayersLogic.GetOnlinePlayers();
            List<IPlayer> friends = _lobbyPlayersLogic.GetFriendsPlayers();
            List<IPlayer> ignored = _lobbyPlayersLogic.GetIgnoredPlayers();
            List<IPlayer> players = new List<IPlayer>();
            string tag = NotDroppableTag;
            bool arrived = online != null && friends != null && ignored != null;
            if (arrived && ui.FriendsTab.isOn)
            {
                players = friends;
                tag = FriendTag;
            }
            else if (arrived && ui.IgnoredTab.isOn)
            {
                players = ignored;
            }
            else if (arrived)
            {
                // The connected player is not listed among the online players.
                int connectedId = PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id;
                players = online.FindAll(p => p.w_w_w_id != connectedId);
            }

            // A player gets back the item that showed them before, so an item keeps its player's
            // name across tabs and refreshes; the other players take the items left over.
            List<LobbyPlayerItem> free = new List<LobbyPlayerItem>(_lobbyPlayerItems);
            List<LobbyPlayerItem> kept = players.ConvertAll(p => free.Find(it => it.Player != null && it.Player.w_w_w_id == p.w_w_w_id));
            free.RemoveAll(kept.Contains);
            for (int i = 0; i < players.Count; i++)
            {
                LobbyPlayerItem item = kept[i];
                if (item == null && free.Count > 0)
                {
                    item = free[0];
                    free.RemoveAt(0);
                }
                else if (item == null)
                {
                    item = CreateLobbyPlayerItem();
                }
                // Items are listed in the players' order.
                item.transform.SetAsLastSibling();
                item.gameObject.SetActive(true);
                item.Player = players[i];
                item.name = "LobbyPlayerItem " + players[i].name;
                item.ui.PlayerName.text = players[i].name;
                // Clones of the draggable copy this tag, so it decides which slots accept them.
                item.ui.Draggable.gameObject.tag = tag;
            }

            foreach (LobbyPlayerItem item in free)
            {
                item.gameObject.SetActive(false);
            }
        }

        private LobbyPlayerItem CreateLobbyPlayerItem()
        {
            LobbyPlayerItem item = Instantiate(LobbyPlayerItemPrefab);
            // The listeners call the item itself, so they stay right when the item is reused.
            item.ui.BuddyListButton.onClick.AddListener(item.ShowPopupChangeBuddyState);
            item.ui.Draggable.OnDraggableCreated.AddListener(item.OnPlayerPortraitCreated);

            // SetParent keeps the world scale by default, so the local scale is reset to 1.
            item.transform.SetParent(ui.LobbyPlayerItemsParent);
            item.transform.localScale = Vector3.one;

            _lobbyPlayerItems.Add(item);
            return item;
        }

        /// <summary>
        /// Text of the popup's message for a player's info.
        /// </summary>
        private static string FormatPlayerInfo(LobbyPlayerInfoRequest lobbyPlayerInfoRequest)
        {
            // For example "Online\r\nKarma: 50\r\nScore: 1000\r\nGames: 3 won of 5".
            return string.Format("{0}\r\nKarma: {1}\r\nScore: {2}\r\nGames: {3} won of {4}",
                                 lobbyPlayerInfoRequest.player.online ? "Online" : "Offline",
                                 lobbyPlayerInfoRequest.karma,
                                 lobbyPlayerInfoRequest.rankscore,
                                 lobbyPlayerInfoRequest.games_won,
                                 lobbyPlayerInfoRequest.games_played);
        }

        #endregion

        #region Toggle tab

        /// <summary>
        /// Change handler of the online, friends and ignored tabs: the tab switched on is listed.
        /// </summary>
        public void ShowTab(bool isOn)
        {
            if (isOn)
            {
                RefreshLobbyPlayerList();
            }
        }

        /// <summary>
        /// Switches to the friends tab, whose portraits can be dropped into invitation slots.
        /// </summary>
        public void SelectFriendsTab()
        {
            // Setting isOn raises the tab's change handler only when it was off.
            ui.FriendsTab.isOn = true;
        }

        #endregion

        #region Buddies

        /// <summary>
        /// Opens the buddy popup for a player, behind the blocker, and asks the server for the
        /// player's info, which the popup's message then shows.
        /// </summary>
        public void ShowPopupBudddy(int DoWId)
        {
            ui.Blocker.gameObject.SetActive(true);
            ui.PopupBuddy.ui.Message.text = string.Empty;
            ui.PopupBuddy.Show(DoWId);
            // The popup closes itself at once when the player is on no list.
            if (ui.PopupBuddy.gameObject.activeSelf)
            {
                _lobbyPlayersLogic.AskPlayerInfos(DoWId);
            }
        }

        /// <summary>
        /// The player with this account id from the online, friend or ignore list, or null.
        /// </summary>
        public IPlayer GetBuddy(int DoWId)
        {
            return _lobbyPlayersLogic.GetBuddy(DoWId);
        }

        /// <summary>
        /// Whether the player is a friend, ignored or neither.
        /// </summary>
        public BuddyStatus GetBuddyStatus(int DoWId)
        {
            return _lobbyPlayersLogic.GetBuddyStatus(DoWId);
        }

        /// <summary>
        /// Makes the player a friend.
        /// </summary>
        public void AddToBuddyList(int DoWId)
        {
            _lobbyPlayersLogic.AddToBuddyList(DoWId);
        }

        /// <summary>
        /// Ignores the player.
        /// </summary>
        public void AddToIgnoreList(int DoWId)
        {
            _lobbyPlayersLogic.AddToIgnoreList(DoWId);
        }

        /// <summary>
        /// Removes the player from the friends.
        /// </summary>
        public void RemoveFromBuddyList(int DoWId)
        {
            _lobbyPlayersLogic.RemoveFromBuddyList(DoWId);
        }

        /// <summary>
        /// Stops ignoring the player.
        /// </summary>
        public void RemoveFromIgnoreList(int DoWId)
        {
            _lobbyPlayersLogic.RemoveFromIgnoreList(DoWId);
        }

        #endregion

        #region Callback from logic

        private void LobbyPlayersLogic_RefreshLobbyPlayerListEvent()
        {
            RefreshLobbyPlayerList();
        }

        private void LobbyPlayersLogic_LobbyPlayerInfoEvent(LobbyPlayerInfoRequest lobbyPlayerInfoRequest)
        {
            if (_isDestroyed)
            {
                return;
            }
            ui.PopupBuddy.ui.Message.text = FormatPlayerInfo(lobbyPlayerInfoRequest);
        }

        #endregion
    }
}
