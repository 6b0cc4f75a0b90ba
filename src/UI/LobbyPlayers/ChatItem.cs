/*
 * Renders one ChatEntry as a chat row. Init fills in the name, timestamp and text, attaches the
 * row under the given parent, and then styles it. The censored check comes before the local-player
 * check, so a censored local message keeps the real name instead of "You".
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyPlayers
{
	public class ChatItem : MonoBehaviour
	{

        public Color OtherPlayerColor;
        public Color CurrentPlayerColor;
        public Color CensureColor;

        public UI ui;

        public void Init(ChatEntry chatEntry, Transform parent)
        {
            ui.PlayerName.text = chatEntry.PlayerName;
            
            if (chatEntry.ShowDate)
            {
                // Example: a message sent at 14:05 on 3 March reads "03-03 14:05" when ShowDate is
                // set and "14:05" otherwise.
                ui.DateTime.text = chatEntry.DateTime.ToString(@"dd-MM HH:mm");
            }
            else
            {
                ui.DateTime.text = chatEntry.DateTime.ToString(@"HH:mm");    
            }
            
            ui.Text.text = chatEntry.Text;
            
            // Scale and position are reset after parenting because SetParent(parent) keeps the
            // world transform, which would carry over scale and offset from the previous parent.
            transform.SetParent(parent);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;

            //Censure gameplay
            if (chatEntry.IsCensored)
            {
                ui.PlayerName.color = CensureColor;
                ui.DateTime.gameObject.SetActive(false);
                ui.Text.fontStyle = FontStyle.Italic;
                ui.Text.color = CensureColor;
            }
            else if (chatEntry.IsLocalPlayer)
            {
                ui.PlayerName.color = CurrentPlayerColor;
                ui.PlayerName.text = "You";
            }
            else
            {
                ui.PlayerName.color = OtherPlayerColor;
            }
        }

		[Serializable]
		public class UI
		{
			public Text PlayerName;
			public Text DateTime;
			public Text Text;
		}
	}
}
