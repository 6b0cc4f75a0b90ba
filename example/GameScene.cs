using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.UI;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.UI.Game;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using RentaBex.PlayReal.Samples.Views;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// Builds scene 3_Game: GameView with its user items, dice, buttons, popups, info panel (and
/// its animation events), game-over panel and chat.
/// </summary>
internal static class GameScene
{
    /// <summary>Local euler angles that show faces 1 to 6 on top.</summary>
    private static readonly Vector3[] FaceRotations =
    {
        new Vector3(0, 0, 0), new Vector3(90, 0, 0), new Vector3(0, 0, 90),
        new Vector3(0, 0, 270), new Vector3(270, 0, 0), new Vector3(180, 0, 0),
    };

    public static void Build()
    {
        Transform canvas = Kit.NewScene();
        GameView view = canvas.gameObject.AddComponent<GameView>();
        view.DiceFaceUpRotation = new List<Vector3>(FaceRotations);
        GameView.UI ui = view.ui = new GameView.UI { UserItems = new List<UserItem>(), Dice = new List<Die>() };

        // One item per seat, hidden until the view fills it; one crown per round a player can win.
        for (int i = 1; i <= 3; i++)
        {
            string name = "User" + i;
            UserItem user = Kit.Add<UserItem>(name, canvas, false);
            Transform t = user.transform;
            user.ui = new UserItem.UI
            {
                AnimatorFrame = user.gameObject.AddComponent<Animator>(), AvatarImage = Kit.Image(name + "Avatar", t),
                UserName = Kit.Text(name + "Name", t), ConnectivityState = Kit.Image(name + "Online", t, true),
                Sum = Kit.Text(name + "Sum", t), AnimatorCrowns = new List<Animator>(),
            };
            for (int c = 1; c <= 3; c++)
            {
                // A crown shows when its "Active" animation ends.
                Image crown = Kit.Image(name + "Crown" + c, t, true);
                crown.gameObject.SetActive(false);
                Animator animator = crown.gameObject.AddComponent<Animator>();
                EngineHost.AddClipEvent(animator, "Active", true, 0.5f, () => crown.gameObject.SetActive(true));
                user.ui.AnimatorCrowns.Add(animator);
            }
            ui.UserItems.Add(user);
        }

        // Dice: a click on one picks it (or unpicks it) through the view.
        for (int i = 0; i < 3; i++)
        {
            Die die = Kit.Add<Die>("Die" + (i + 1), canvas);
            die.Index = i;
            die.Animator = die.gameObject.AddComponent<Animator>();
            die.AutoRotation = die.gameObject.AddComponent<AutoRotation>();
            ui.Dice.Add(die);
        }
        ui.RollDiceButton = Kit.Button("RollDice", canvas, view.RollDice);
        ui.EndTurnButton = Kit.Button("EndTurn", canvas, view.EndTurn);
        ui.RollDiceButton.gameObject.SetActive(false);
        ui.EndTurnButton.gameObject.SetActive(false);
        Kit.Button("Quit", canvas, view.ShowPopupQuit);

        // Quit popup: button 0 forfeits (online games); button 1 leaves the game (local games, and oneway online games).
        Popup quit = Kit.Popup<Popup>("PopupQuit", canvas, true);
        quit.ui.Buttons.Add(Kit.Button("Forfeit", quit.transform, view.Forfeit));
        quit.ui.Buttons.Add(Kit.Button("Leave", quit.transform, view.LeaveGame));
        ui.PopupQuit = quit;
        Popup error = Kit.Popup<Popup>("PopupConnectionError", canvas, false);
        error.ui.Buttons.Add(Kit.Button("LeaveToMenu", error.transform, view.ShowMainMenuView));
        ui.PopupConnectionError = error;

        // Info panel: its clips call RefreshTooltip when they end.
        InfoPanel info = Kit.Add<InfoPanel>("InfoPanel", canvas);
        info.ui = new InfoPanel.UI { InfoText = Kit.Text("InfoText", info.transform), Animator = info.gameObject.AddComponent<Animator>() };
        EngineHost.AddClipEvent(info.ui.Animator, "Show1Second", true, 1f, info.RefreshTooltip);
        EngineHost.AddClipEvent(info.ui.Animator, "Show", false, 0.3f, info.RefreshTooltip);
        ui.InfoPanel = info;

        // Game over panel, with the ways back.
        ui.GameOverPanel = Kit.Obj("GameOver", canvas, false).transform;
        ui.GameOverText = Kit.Text("GameOverText", ui.GameOverPanel);
        Kit.Button("BackToLobby", ui.GameOverPanel, view.ShowLobbyView);
        Kit.Button("BackToMenu", ui.GameOverPanel, view.ShowMainMenuView);

        // Chat: its animator unfolds the panel (scroll view with content, input field); the button toggles it.
        GameObject chat = Kit.Obj("Chat", canvas);
        ui.AnimatorChat = chat.AddComponent<Animator>();
        GameObject panel = Kit.Obj("ChatPanel", chat.transform, false);
        EngineHost.AddClipEvent(ui.AnimatorChat, "Unfold", true, 0.3f, () => panel.SetActive(true));
        EngineHost.AddClipEvent(ui.AnimatorChat, "Unfold", false, 0.3f, () => panel.SetActive(false));
        ui.ChatItemsParent = Kit.Add<ScrollRect>("ChatScroll", panel.transform);
        ui.ChatItemsParent.content = (RectTransform)Kit.Obj("ChatContent", ui.ChatItemsParent.transform).transform;
        ui.ChatInputField = Kit.Field("ChatInput", panel.transform, view.ChatInput_OnEndEdit);
        ui.ChatButton = Kit.Button("ChatButton", canvas, view.ToggleChat);

        ChatItem chatItem = view.ChatItemPrefab = Kit.Prefab<ChatItem>("ChatItem");
        chatItem.OtherPlayerColor = Color.black;
        chatItem.CurrentPlayerColor = new Color(0, 0, 1);
        chatItem.CensureColor = Color.gray;
        Transform ct = chatItem.transform;
        chatItem.ui = new ChatItem.UI { PlayerName = Kit.Text("Name", ct), DateTime = Kit.Text("Time", ct), Text = Kit.Text("Text", ct) };
    }

    /// <summary>Clicks a die as the scene's pointer handler does.</summary>
    public static void ClickDie(Die die)
    {
        PointerEventData data = new PointerEventData(EventSystem.current) { rawPointerPress = die.gameObject };
        UnityEngine.Object.FindObjectOfType<GameView>().Dice_PointerClicked(data);
    }

    /// <summary>The face (1 to 6) a die shows, or 0 while it turns.</summary>
    public static int FaceUp(Die die)
    {
        Vector3 e = die.transform.localEulerAngles;
        static bool Same(float a, float b) => Math.Abs(Math.IEEERemainder(a - b, 360)) < 0.5;
        return Array.FindIndex(FaceRotations, f => Same(e.x, f.x) && Same(e.y, f.y) && Same(e.z, f.z)) + 1;
    }
}
