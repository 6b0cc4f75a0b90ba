/*
 * Shows one seat in a running game: avatar, name, an online indicator, and a highlight for local
 * seats. Init binds the item to an IPlayerSeat and activates it, and Refresh later updates the
 * turn frame and the indicator. The nullable online flag works the same way in both methods: null
 * hides the indicator, true shows it green, false shows it red.
 */
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.Game
{
    public class UserItem : MonoBehaviour
    {
        #region Class UI

        [System.Serializable]
        public class UI
        {
            public Animator AnimatorFrame;
            public UnityEngine.UI.Image BackgroundCurrentPlayer;
            public UnityEngine.UI.Image AvatarImage;
            public UnityEngine.UI.Text UserName;
            public UnityEngine.UI.Image ConnectivityState;
            public Text Sum;
            public List<UnityEngine.Animator> AnimatorCrowns;
        } 

        #endregion Class UI

        #region Properties
        public UI ui;
        /// <summary>
        /// -1 until set. Init only overwrites it when the seat has a DoWPlayer, so otherwise it
        /// keeps its previous value.
        /// </summary>
        public int PlayerDowId = -1;
        public int PlayerLocalId = -1;

        #endregion Properties

        #region functions
        public void Init(IPlayerSeat playerSeat, bool? isOnline)
        {
            gameObject.SetActive(true);

            if (playerSeat.DoWPlayer != null)
                PlayerDowId = playerSeat.DoWPlayer.w_w_w_id;
            PlayerLocalId = playerSeat.LocalId;
            AvatarPortraitLoader.LoadPlayerAvatar(playerSeat.DoWPlayer, ui.AvatarImage);
            ui.UserName.text = playerSeat.Name;

            // The indicator and the background are optional references; either may be left empty
            // in the Inspector.
            if (ui.ConnectivityState != null)
            {
                ui.ConnectivityState.gameObject.SetActive(isOnline.HasValue);
                // Example: null hides the indicator (its colour is set to red but not seen); true
                // shows it green; false shows it red.
                ui.ConnectivityState.color = isOnline.HasValue && isOnline.Value ? Color.green : Color.red;
            }

            if (ui.BackgroundCurrentPlayer != null)
            {
                // The background is shown only for LocalPlayerSeat seats and hidden for every
                // other seat type.
                ui.BackgroundCurrentPlayer.gameObject.SetActive(playerSeat is LocalPlayerSeat);
            }
        }

        public void Refresh(bool isCurrentPlayer, bool? isOnline)
        {
            // Sets the Animator bool "Active" on the frame to mark whose turn it is.
            ui.AnimatorFrame.SetBool("Active", isCurrentPlayer);
            if (ui.ConnectivityState != null)
            {
                ui.ConnectivityState.gameObject.SetActive(isOnline.HasValue);
                if (isOnline.HasValue)
                {
                    if (isOnline.Value)
                    {
                        ui.ConnectivityState.color = Color.green;
                    }
                    else
                    { 
                        ui.ConnectivityState.color = Color.red;
                    }
                }
            }
        }

        #endregion functions
    }
}
