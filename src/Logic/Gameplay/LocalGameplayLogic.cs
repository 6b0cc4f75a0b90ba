/*
 * Runs a game whose seats are all copied from persistence: Init fills the NextPlayers queue in
 * seat order and hands the turn to its head, and after each turn NextPlayer rotates that queue and
 * dispatches again. Robot seats are allowed to start their AI, and the game ends by saving a
 * replay locally.
 */
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Samples.Domain.Game;
using UnityEngine;
using RentaBex.Common.Plugin.Utils.Extensions;
using System;

namespace RentaBex.PlayReal.Samples.Logic.Gameplay
{
	[Serializable]
	public class LocalGameplayLogic : GameplayLogicBase
    {
		public LocalGameplayLogic(Persistence persistence, List<Die> dice) : base(null, persistence, dice)
        {
            this.PlayersSeats = new List<IPlayerSeat>(persistence.PlayerSeats);
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public override void Init()
        {
            base.Init();

			// Better to start a game with players on the first playing...
            this.GameState.NextPlayers = this.PlayersSeats.ConvertAll(ps => ps.LocalId);

			this.UpdateNextPlayer(this.GameState.NextPlayers, true);
        }

		/// <summary>
		/// Nexts the player.
		/// </summary>
        public override void NextPlayer()
        {
			// Rotates the queue by moving its head to the tail, e.g. [1, 2, 3] becomes [2, 3, 1],
			// so UpdateNextPlayer then dispatches the turn to seat 2.
			int idNextPlayer = this.GameState.NextPlayers.First();
			this.GameState.NextPlayers.RemoveAt(0);
			this.GameState.NextPlayers.Add(idNextPlayer);

			this.UpdateNextPlayer(this.GameState.NextPlayers, true);
        }

		/// <summary>
		/// Games the over.
		/// </summary>
		public override void GameOver()
        {
            this.SetGameOutcome(true);
        }
    }
}
