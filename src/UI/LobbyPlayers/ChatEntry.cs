/*
 * Holds one chat message's data; ChatItem.Init reads its flags to pick the date format, name
 * colour and censored styling.
 */
using System;

namespace RentaBex.PlayReal.Samples.UI.LobbyPlayers
{
    public class ChatEntry
    {
        public string PlayerName { get; set; }
        public string Text { get; set; }
        public DateTime DateTime { get; set; }
        public bool ShowDate { get; set; }
        public bool IsLocalPlayer { get; set; }
        public bool IsCensored { get; set; }
      
    }
}
