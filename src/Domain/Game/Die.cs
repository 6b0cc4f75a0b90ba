using UnityEngine;

namespace RentaBex.PlayReal.Samples.Domain.Game
{
    /// <summary>
    /// One of the three dice of the game scene: its index, whether it is picked for the next roll,
    /// its selection animator and its rotation.
    /// </summary>
    public class Die : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Position of the die (0 to 2), also its index in the faces the engine computes.
        /// </summary>
        public int Index;

        /// <summary>
        /// True when the die is picked to be rolled.
        /// </summary>
        public bool Selected;

        /// <summary>
        /// Plays the selection animation (bool "Selected").
        /// </summary>
        public Animator Animator;

        /// <summary>
        /// Turns the die to show a face.
        /// </summary>
        public AutoRotation AutoRotation;

        #endregion Properties
    }
}
