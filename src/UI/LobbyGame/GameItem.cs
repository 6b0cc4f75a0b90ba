/*
 * List row for one game in the lobby, holding its UI references and the IGameDetails it shows;
 * Refreshed is a flag this class only stores for its caller.
 */
using com.zenmerix;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.LobbyGame
{
    public class GameItem : MonoBehaviour
    {
        #region Class UI

        [Serializable]
        public class UI
        {
            public Text GameName;
            public Text Detail;
            public Toggle Toggle;
        } 

        #endregion Class UI

        #region Properties

        public UI ui;

        public IGameDetails GameDetails { get; set; }
        public bool Refreshed { get; set; }

        #endregion Properties
    }
}
