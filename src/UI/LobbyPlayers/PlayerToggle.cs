/*
 * A player toggle whose Select and Deselect drive the Animator's "Selected" flag. A selected
 * toggle is made non-interactable, so it cannot be clicked again until it is deselected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyPlayers
{
	public class PlayerToggle : MonoBehaviour
	{
		public UI ui;
		public int Index;
		public string Login;

		public void Select()
		{
			ui.Animator.SetBool("Selected", true);
			ui.Toggle.interactable = false;
		}
		
		public void Deselect()
		{
			ui.Animator.SetBool("Selected", false);
			ui.Toggle.interactable = true;
		}

		[Serializable]
		public class UI
		{
			public Image Avatar;
			public Text PlayerName;
			public Toggle Toggle;
			public Animator Animator;
		}
	}
}
