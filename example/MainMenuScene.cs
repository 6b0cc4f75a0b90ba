/*
 * Builds the main menu scene in code: a MainMenuView on the new canvas, a status text, four
 * buttons wired to the view's own methods, a toggle group with one PlayerToggle per fixed login,
 * and a password field. Each toggle reports changes to the view's PlayerToggle_OnChanged.
 */
using System.Collections.Generic;
using RentaBex.PlayReal.Samples.UI.LobbyPlayers;
using RentaBex.PlayReal.Samples.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Example;

/// <summary>Builds scene 1_MainMenu: the MainMenuView and the objects its ui references.</summary>
internal static class MainMenuScene
{
    public static void Build()
    {
        Transform canvas = Kit.NewScene();
        MainMenuView view = canvas.gameObject.AddComponent<MainMenuView>();
        // Assigned before the loop, which reads and fills ui.PlayerToggles.
        view.ui = new MainMenuView.UI
        {
            StatusText = Kit.Text("Status", canvas),
            ConnectButton = Kit.Button("Connect", canvas, view.Connect),
            DisconnectButton = Kit.Button("Disconnect", canvas, view.Disconnect),
            SignInButton = Kit.Button("SignIn", canvas, view.SignIn),
            LobbyButton = Kit.Button("Lobby", canvas, view.ShowLobby),
            PlayerToggles = new List<PlayerToggle>(),
        };

        // One toggle per login, named by the login.
        ToggleGroup group = Kit.Group("Players", canvas, true);
        foreach (string login in new[] { "alice", "bob", "carol" })
        {
            Toggle toggle = Kit.Toggle(login, group.transform, group, view.PlayerToggle_OnChanged);
            PlayerToggle playerToggle = toggle.gameObject.AddComponent<PlayerToggle>();
            // The index is read from the count before the Add below, so alice, bob and carol get
            // 0, 1 and 2, their positions in the list; moving the Add above this line would shift
            // every index by one.
            playerToggle.Index = view.ui.PlayerToggles.Count;
            playerToggle.Login = login;
            playerToggle.ui = new PlayerToggle.UI
            {
                PlayerName = Kit.Text(login + "Name", toggle.transform, login),
                Toggle = toggle,
                Animator = toggle.gameObject.AddComponent<Animator>(),
            };
            view.ui.PlayerToggles.Add(playerToggle);
        }
        view.ui.PasswordInputField = Kit.Field("Password", canvas);
    }
}
