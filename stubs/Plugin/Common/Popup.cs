// Stand-in for the game plugin's Popup: a panel with a title, a message and buttons.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.Common.Plugin.UI
{
    /// <summary>A popup shown by activating its object and hidden by deactivating it.</summary>
    public class Popup : MonoBehaviour
    {
        /// <summary>Scene references of the popup.</summary>
        [Serializable]
        public class UI
        {
            public Text Title;
            public Text Message;
            public Button CloseButton;
            public List<Button> Buttons;
        }

        public UI ui;

        /// <summary>Shows the popup as it is.</summary>
        public void Show() => this.gameObject.SetActive(true);

        /// <summary>Sets the title and message texts and shows the popup.</summary>
        public void Show(string title, string message)
        {
            this.ui.Title.text = title;
            this.ui.Message.text = message;
            this.Show();
        }

        /// <summary>Hides the popup.</summary>
        public virtual void Hide() => this.gameObject.SetActive(false);
    }
}
