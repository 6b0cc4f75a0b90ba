using System.Collections;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Manager.Coroutine;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Logic.Gameplay;
using UnityEngine;

namespace RentaBex.PlayReal.Samples.Logic.ArtificialIntelligence
{
    /// <summary>
    /// Plays the robot seats of a game: rolls all dice, rerolls the dice below 4 once if any, and
    /// ends the turn, pausing so the view can animate each step. A turn that a player who left had
    /// started goes on from its rolls.
    /// </summary>
    public class AI
    {
        #region Properties

        /// <summary>
        /// Pause before the first roll, so the view shows whose turn it is.
        /// </summary>
        public const float TurnStartPause = 1f;

        /// <summary>
        /// Pause after a roll; longer than the 1.75 s dice animation of the view.
        /// </summary>
        public const float RollPause = 2.5f;

        /// <summary>
        /// Pause between picking the dice and rerolling them.
        /// </summary>
        public const float PickPause = 1f;

        /// <summary>
        /// Step of the robot's turn; Idle when no robot is playing.
        /// </summary>
        public AIStates AIState { get; private set; }

        private readonly GameplayLogicBase logic;

        #endregion Properties

        #region Functions

        /// <summary>
        /// A robot player for the game the logic runs.
        /// </summary>
        public AI(GameplayLogicBase logic)
        {
            this.logic = logic;
            this.AIState = AIStates.Idle;
        }

        /// <summary>
        /// Sets the step; StartPlaying plays the current player's turn.
        /// </summary>
        public void SetState(AIStates state)
        {
            this.AIState = state;

            if (state == AIStates.StartPlaying)
                CoroutineManager.StartCoroutine(this.PlayTurn());
        }

        private IEnumerator PlayTurn()
        {
            yield return new WaitForSeconds(TurnStartPause);
            if (this.Stopped())
                yield break;

            // A new turn starts with all dice selected: roll them all. A turn already rolled in goes
            // on from its last roll, in the state LocalPlayerTurn gives such a turn.
            if (this.logic.IsFirtDiceRoll())
            {
                this.Roll(AIStates.DiceRolled);
                yield return new WaitForSeconds(RollPause);
                if (this.Stopped())
                    yield break;
            }
            else
                this.logic.State = States.DiceRolled;

            // Pick the dice below 4, and only those, while a roll is left.
            List<int> values = this.logic.GetLastDiceValues(this.logic.CurrentPlayer.LocalId);
            bool reroll = false;
            foreach (Die die in this.logic.Dice)
            {
                bool low = values[die.Index] < 4;
                reroll |= this.logic.TryChangeDiceSelection(die.Index, low) && low;
            }

            if (reroll)
            {
                yield return new WaitForSeconds(PickPause);
                if (this.Stopped())
                    yield break;

                this.Roll(AIStates.DiceRerolled);
                yield return new WaitForSeconds(RollPause);
                if (this.Stopped())
                    yield break;
            }

            // Idle first: ending the turn may start the next robot's turn at once.
            this.AIState = AIStates.Idle;
            this.logic.EndOfTurn();
        }

        private void Roll(AIStates state)
        {
            this.AIState = state;
            this.logic.RollSelectedDice();
            this.logic.RollDiceAnimation();
        }

        /// <summary>
        /// True, and Idle, once the game is over or its scene is gone (the dice destroyed).
        /// </summary>
        private bool Stopped()
        {
            if (!this.logic.IsGameOverOrGameOutcome() && !this.logic.Dice.Exists(d => d == null))
                return false;

            this.AIState = AIStates.Idle;
            return true;
        }

        #endregion Functions
    }
}
