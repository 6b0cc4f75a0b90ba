/*
 * Shows short messages one at a time in a panel driven by an Animator. AddTooltip appends a
 * message to a list and shows it at once only when nothing is on screen. RefreshTooltip takes the
 * oldest pending message and plays either a one-second trigger or a persistent "Show" state.
 * Nothing in this class calls RefreshTooltip when a message ends; the caller must call it again to
 * move to the next message. Hide empties the list and turns off "Show".
 */
using RentaBex.Common.Plugin.Utils.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI.Game
{
    public class InfoPanel : MonoBehaviour
    {
        #region Class UI

        [System.Serializable]
        public class UI
        {
            public Text InfoText;
            public Animator Animator;
        }

        #endregion Class UI

        #region Sub Class

        [System.Serializable]
        public class InfoTooltip
        {
            #region Properties

            public string Text { get; set; }
            /// <summary>
            /// True plays the "Show1Second" trigger; false sets the "Show" bool, which stays on
            /// until Hide sets it false.
            /// </summary>
            public bool ShowOnly1Second { get; set; }

            #endregion Properties

            #region Constructor

            public InfoTooltip(string text, bool showOnly1Second)
            {
                Text = text;
                ShowOnly1Second = showOnly1Second;
            }

            #endregion Constructor
        } 

        #endregion Sub Class

        #region Properties

        public UI ui;

        /// <summary>
        /// Keeps AddTooltip from replacing a message that is still on screen.
        /// </summary>
        private bool _isTooltipShown = false;
        private List<InfoTooltip> _infosTooltip = new List<InfoTooltip>();

        #endregion Properties

        #region Functions

        public void AddTooltip(string text, bool showOnly1Second = true)
        {
            _infosTooltip.Add(new InfoTooltip(text, showOnly1Second));

            if (!_isTooltipShown)
                RefreshTooltip();
        }

        public void RefreshTooltip()
        {
            // First here comes from RentaBex.Common.Plugin.Utils.Extensions, not LINQ; a null
            // result is treated as an empty list.
            InfoTooltip it = _infosTooltip.First();
            if (it != null)
            {
                // Messages leave in arrival order. Example: add A, then add B while A shows; A
                // stays on screen and B waits. The next RefreshTooltip shows B, and one more call
                // finds the list empty and blanks the text.
                _infosTooltip.Remove(it);

                ui.InfoText.text = it.Text;
                if (it.ShowOnly1Second)
                    ui.Animator.SetTrigger("Show1Second");
                else
                    ui.Animator.SetBool("Show", true);

                _isTooltipShown = true;
            }
            else
            {
                // Empty list: only the text is cleared; the Animator's state is left as it was.
                _isTooltipShown = false;
                ui.InfoText.text = string.Empty;
            }
        }

        public void Hide()
        {
            // Drops pending messages, so later RefreshTooltip calls show nothing new.
            _infosTooltip.Clear();
            ui.Animator.SetBool("Show", false);
        }

        #endregion Functions
    }
}
