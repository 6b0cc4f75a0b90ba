using RentaBex.PlayReal.Plugin.Domain.GameState;
using System;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyGame
{
    /// <summary>
    /// List row for one stored game in the replay list: its date and player texts, a toggle, and
    /// the GameStateBase it stands for.
    /// </summary>
    public class ReplayGameItem : UnityEngine.MonoBehaviour
    {
        #region Class UI

        [Serializable]
        public class UI
        {
            public Text Date;
            public Text Players;
            public Toggle Toggle;
        } 

        #endregion Class UI

        #region Properties
        public UI ui;

        public GameStateBase GameState;
        #endregion Properties
    }
}
