using System.Collections.Generic;
using RentaBex.PlayReal.Samples.UI;
using RentaBex.PlayReal.Samples.UI.LobbyGame;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using RentaBex.PlayReal.Samples.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// Builds scene 2_Lobby: LobbyGameView (tabs, panels, player slots, drag sources, game lists,
/// create settings, waiting popup, item prefabs) and LobbyPlayersView (tabs, player items,
/// buddy popup). Drop slots and drag sources get distinct rects, since drops are found by raycast.
/// </summary>
internal static class LobbyScene
{
    /// <summary>
    /// Entry i is the tag of drag source i built below, so this order must match the sources array.
    /// The local slots accept all four tags.
    /// </summary>
    private static readonly string[] LocalTags = { "DraggableLocalFriend", "DraggableAIEasy", "DraggableAINormal", "DraggableAIHard" };

    public static void Build()
    {
        Transform canvas = Kit.NewScene();
        LobbyGameView view = canvas.gameObject.AddComponent<LobbyGameView>();
        LobbyPlayersView players = canvas.gameObject.AddComponent<LobbyPlayersView>();
        LobbyGameView.UI ui = view.ui = new LobbyGameView.UI();
        ui.Canvas = canvas.GetComponent<Canvas>();

        // Tabs: local, online (join, resume, create; shown while online is on) and replay.
        ToggleGroup tabs = Kit.Group("Tabs", canvas, true);
        // Only the local and join toggles are kept in ui; the replay toggle is reached only
        // through its callback.
        ui.LocalToggle = Kit.Toggle("LocalTab", tabs.transform, tabs, view.ShowLocalTab);
        // This toggle gets no callback here. Its two listeners are added once the online sub-tab
        // group exists.
        Toggle online = Kit.Toggle("OnlineTab", tabs.transform, tabs, null);
        Kit.Toggle("ReplayTab", tabs.transform, tabs, view.ShowReplayTab);
        ToggleGroup onlineTabs = Kit.Group("OnlineTabs", canvas);
        // The sub-tabs start hidden, and the online toggle's value shows or hides them from then
        // on.
        onlineTabs.gameObject.SetActive(false);
        // Listeners run in the order they are added, so the sub-tab group is already active when
        // ShowOnlineTab runs.
        online.onValueChanged.AddListener(onlineTabs.gameObject.SetActive);
        online.onValueChanged.AddListener(view.ShowOnlineTab);
        ui.JoinToggle = Kit.Toggle("JoinTab", onlineTabs.transform, onlineTabs, view.ShowJoinTab);
        Kit.Toggle("ResumeTab", onlineTabs.transform, onlineTabs, view.ShowResumeTab);
        Kit.Toggle("CreateTab", onlineTabs.transform, onlineTabs, view.ShowCreateTab);

        // Panels, shown one at a time by the tabs.
        Transform local = ui.LocalGamePanel = Kit.Obj("LocalGamePanel", canvas, false, 500, 50).transform;
        Transform join = ui.JoinGamePanel = Kit.Obj("JoinGamePanel", canvas, false).transform;
        Transform resume = ui.ResumeGamePanel = Kit.Obj("ResumeGamePanel", canvas, false).transform;
        Transform create = ui.CreateGamePanel = Kit.Obj("CreateGamePanel", canvas, false, 500, 50).transform;
        Transform replay = ui.ReplayGamePanel = Kit.Obj("ReplayGamePanel", canvas, false).transform;

        // Local game: three slots, the drag sources and the create button.
        ToggleGroup localFirst = Kit.Group("LocalFirstPlayer", local, true);
        ui.LobbyPlayerSlots = new List<LobbyPlayerSlot>();
        // With i = 0, 1, 2 the slots take 100, 200 and 300 on row 300. The drag sources use row
        // 150, invitation slots 450 and waiting slots 600, which keeps every rect apart.
        for (int i = 0; i < 3; i++)
            ui.LobbyPlayerSlots.Add(Kit.Slot("LocalSlot" + (i + 1), local, 100 + 100 * i, 300, localFirst,
                view.LocalPanel_OnDraggableAdded, view.LocalPanel_OnDraggableDeleted, LocalTags));
        // Index-aligned with LocalTags: DragAIEasy carries DraggableAIEasy, and so on.
        string[] sources = { "DragLocalFriend", "DragAIEasy", "DragAINormal", "DragAIHard" };
        for (int i = 0; i < sources.Length; i++)
            Kit.Source(sources[i], local, LocalTags[i], 100 + 100 * i, 150);
        ui.CreateOfflineGameButton = Kit.Button("CreateLocalGame", local, view.CreateGame, false);

        // Open games to join.
        ui.OpenedGameItems = new List<GameItem>();
        ui.OpenedGameItemsParent = Kit.Group("OpenGames", join, true);
        ui.SelectedOpenedGameDetails = Kit.Text("OpenGameDetails", join);
        ui.OpenedGamePasswordFrame = Kit.Obj("PasswordFrame", join, false).transform;
        ui.OpenedGamePasswordInputField = Kit.Field("JoinPassword", ui.OpenedGamePasswordFrame);
        ui.OpenedGameJoinButton = Kit.Button("JoinGame", join, view.JoinGame, false);

        // Games in progress to resume.
        ui.ResumeGameItems = new List<GameItem>();
        ui.ResumeGameItemsParent = Kit.Group("ResumeGames", resume, true);
        ui.SelectedResumeGameDetails = Kit.Text("ResumeGameDetails", resume);
        // Resuming uses the same view.JoinGame handler as joining an open game.
        ui.ResumeGameJoinButton = Kit.Button("ResumeGame", resume, view.JoinGame, false);

        // Online game creation: quick, advanced or invitation.
        ToggleGroup createTabs = Kit.Group("CreateTabs", create);
        ui.QuickToggle = Kit.Toggle("QuickTab", createTabs.transform, createTabs, view.ShowQuickTab);
        ui.AdvancedToggle = Kit.Toggle("AdvancedTab", createTabs.transform, createTabs, view.ShowAdvancedTab);
        ui.InvitationToggle = Kit.Toggle("InvitationTab", createTabs.transform, createTabs, view.ShowInvitationTab);
        ui.InvitationPlayerSlots = Kit.Obj("InvitationSlots", create).transform;
        ToggleGroup inviteFirst = Kit.Group("InviteFirstPlayer", ui.InvitationPlayerSlots, true);
        ui.InvitationLobbyPlayerSlots = new List<LobbyPlayerSlot>();
        // These slots take only the friend tag, so the local and AI sources cannot be dropped
        // here.
        for (int i = 0; i < 3; i++)
            ui.InvitationLobbyPlayerSlots.Add(Kit.Slot("InviteSlot" + (i + 1), ui.InvitationPlayerSlots, 100 + 100 * i, 450, inviteFirst,
                view.InvitationPanel_OnDraggableAdded, view.InvitationPanel_OnDraggableDeleted, LobbyPlayersView.FriendTag));
        // The settings are their own slots, except the private toggle and password; nothing reads a
        // replace-by-bot option, so its slot is empty.
        ui.CountPlayersSlot = (ui.CountPlayersDropdown = Kit.Dropdown("PlayerCount", create, view.NumberOfPlayer_OnChanged, "2", "3")).transform;
        ui.FirstPlayerSlot = (ui.FirstPlayerDropdown = Kit.Dropdown("FirstPlayer", create, null, "1", "2")).transform;
        ui.MinimumKarmaSlot = (ui.MinimumKarmaDropdown = Kit.Dropdown("MinKarma", create, null, "20", "40", "60")).transform;
        ui.MinimumScoreSlot = (ui.MinimumScoreDropdown = Kit.Dropdown("MinScore", create, null, "0", "1000", "1100", "1200", "1300")).transform;
        ui.PrivateSlot = Kit.Obj("PrivateSlot", create).transform;
        // The private toggle and its password field share one slot, so they are shown or hidden
        // together.
        ui.PrivateToggle = Kit.Toggle("Private", ui.PrivateSlot, null, view.Private_OnChanged);
        ui.PrivatePasswordText = Kit.Field("PrivatePassword", ui.PrivateSlot);
        // The password field starts disabled and read-only. Private_OnChanged is the private
        // toggle's only listener.
        ui.PrivatePasswordText.interactable = false;
        ui.PrivatePasswordText.readOnly = true;
        ui.RankedSlot = (ui.RankedToggle = Kit.Toggle("Ranked", create, null, null)).transform;
        ui.DurationSlot = (ui.DurationDropdown = Kit.Dropdown("Duration", create, null, "1 minute", "3 minutes", "1 day", "1 week")).transform;
        ui.ReplaceByBotSlot = Kit.Obj("ReplaceByBotSlot", create).transform;
        ui.CreateOnlineGameButton = Kit.Button("CreateOnlineGame", create, view.CreateGame);

        // Saved replays.
        ui.ReplayGameItemsParent = Kit.Group("Replays", replay, true);
        ui.ReplayGameButton = Kit.Button("WatchReplay", replay, view.ReplayGame, false);

        // The waiting popup: players' slots (no first-player choice) and its buttons.
        PopupWaitingGame waiting = Kit.Popup<PopupWaitingGame>("PopupWaitingGame", canvas, true);
        // The slot list must exist before the loop below adds to it.
        waiting.uiPopupWaitingGame = new PopupWaitingGame.UIPopupWaitingGame { LobbyPlayerSlots = new List<LobbyPlayerSlot>() };
        for (int i = 0; i < 3; i++)
        {
            // These slots get no toggle group, no add or delete handlers and no accepted tags.
            LobbyPlayerSlot slot = Kit.Slot("WaitSlot" + (i + 1), waiting.transform, 100 + 100 * i, 600, null, null, null);
            // With no toggle group there is no first-player choice, so its toggle is hidden.
            slot.ui.FirstPlayer.gameObject.SetActive(false);
            waiting.uiPopupWaitingGame.LobbyPlayerSlots.Add(slot);
        }
        waiting.uiPopupWaitingGame.AcceptButton = Kit.Button("AcceptInvitation", waiting.transform, view.AcceptInvitation);
        waiting.uiPopupWaitingGame.DeclineButton = Kit.Button("DeclineInvitation", waiting.transform, view.DeclineInvitation);
        waiting.uiPopupWaitingGame.LeaveButton = Kit.Button("LeaveWaitingGame", waiting.transform, view.LeaveGame);
        ui.PopupWaitingGame = waiting;

        // Item prefabs of the game lists and the replay list.
        GameItem gameItem = view.GameItemPrefab = Kit.Prefab<GameItem>("GameItem");
        // t is reused for the replay prefab below.
        Transform t = gameItem.transform;
        // The Select toggle gets no group or callback here.
        gameItem.ui = new GameItem.UI { GameName = Kit.Text("Name", t), Detail = Kit.Text("Detail", t), Toggle = Kit.Toggle("Select", t, null, null) };
        ReplayGameItem replayItem = view.ReplayGameItemPrefab = Kit.Prefab<ReplayGameItem>("ReplayItem");
        t = replayItem.transform;
        replayItem.ui = new ReplayGameItem.UI { Date = Kit.Text("Date", t), Players = Kit.Text("Players", t), Toggle = Kit.Toggle("Select", t, null, null) };

        // The players view sits on the same canvas object as the game view and is built after it.
        BuildPlayers(players, canvas);
    }

    /// <summary>LobbyPlayersView: the online/friends/ignored tabs, the items' parent, the buddy popup and the item prefab.</summary>
    private static void BuildPlayers(LobbyPlayersView view, Transform canvas)
    {
        LobbyPlayersView.UI ui = view.ui = new LobbyPlayersView.UI();
        ToggleGroup tabs = Kit.Group("PlayerTabs", canvas);
        // All three tabs call the same ShowTab. Only FriendsTab and IgnoredTab are stored in ui.
        Kit.Toggle("PlayersTab", tabs.transform, tabs, view.ShowTab, true);
        ui.FriendsTab = Kit.Toggle("FriendsTab", tabs.transform, tabs, view.ShowTab);
        ui.IgnoredTab = Kit.Toggle("IgnoredTab", tabs.transform, tabs, view.ShowTab);
        ui.LobbyPlayerItemsParent = Kit.Obj("Players", canvas).transform;
        // The blocker starts inactive.
        ui.Blocker = Kit.Obj("Blocker", canvas, false).transform;

        PopupBuddy popup = Kit.Popup<PopupBuddy>("PopupBuddy", canvas, true);
        // These buttons call the popup's own methods, not the view's.
        popup.uiPopupBuddy = new PopupBuddy.UIPopupBuddy
        {
            AddToBuddyListButton = Kit.Button("AddFriend", popup.transform, popup.AddToBuddyList),
            AddToIgnoreListButton = Kit.Button("Ignore", popup.transform, popup.AddToIgnoreList),
            RemoveFromBuddyListButton = Kit.Button("RemoveFriend", popup.transform, popup.RemoveFromBuddyList),
            RemoveFromIgnoreListButton = Kit.Button("Unignore", popup.transform, popup.RemoveFromIgnoreList),
        };
        ui.PopupBuddy = popup;

        // The view adds the item's listeners when it instantiates one.
        LobbyPlayerItem item = view.LobbyPlayerItemPrefab = Kit.Prefab<LobbyPlayerItem>("LobbyPlayerItem");
        item.ui = new LobbyPlayerItem.UI
        {
            PlayerName = Kit.Text("Name", item.transform),
            BuddyListButton = Kit.Button("Info", item.transform, null),
            Draggable = Kit.Source("Portrait", item.transform, LobbyPlayersView.NotDroppableTag, 800, 150),
        };
    }
}
