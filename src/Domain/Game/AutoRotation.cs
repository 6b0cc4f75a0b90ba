using UnityEngine;

namespace RentaBex.PlayReal.Samples.Domain.Game
{
    /// <summary>
    /// Spins a die a number of turns, then leaves it showing the asked face.
    /// </summary>
    public class AutoRotation : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Seconds a spin lasts (shorter than the 1.75 s the game view waits after a roll).
        /// </summary>
        public float Duration = 1.5f;

        private int turns;
        private Vector3 faceUp;
        private float elapsed;
        private bool spinning;

        #endregion Properties

        #region Functions

        /// <summary>
        /// Spins the die the given number of turns, ending on faceUp (local euler angles). 0 turns
        /// sets faceUp at once.
        /// </summary>
        public void StartAutoritation(int turns, Vector3 faceUp)
        {
            this.turns = turns;
            this.faceUp = faceUp;
            this.elapsed = 0f;
            this.spinning = turns > 0;

            if (!this.spinning)
                this.transform.localEulerAngles = faceUp;
        }

        private void Update()
        {
            if (!this.spinning)
                return;

            this.elapsed += Time.deltaTime;
            if (this.elapsed >= this.Duration)
            {
                // The spin is over: show the face exactly.
                this.spinning = false;
                this.transform.localEulerAngles = this.faceUp;
                return;
            }

            // Whole turns around x and y, offset from the final face, shrinking to zero at the end.
            float angle = 360f * this.turns * (1f - this.elapsed / this.Duration);
            this.transform.localEulerAngles = new Vector3(this.faceUp.x + angle, this.faceUp.y + angle, this.faceUp.z);
        }

        #endregion Functions
    }
}
