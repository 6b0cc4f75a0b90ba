/*
 * Tests the dice game's rules by driving the local gameplay logic, the replay logic and a fresh
 * game engine over hand-built event lists. Each game starts from a reset engine host with its own
 * temporary save folder, so saved replays from one test cannot be picked up by another. Rule
 * checks either play whole games turn by turn or replay an event list through `Compute` and read
 * one player's value back. The robot test advances engine frames until the turn returns to the
 * local seat.
 */
using System.Collections.Generic;
using System.Linq;
using com.zenmerix;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Manager.Save;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Domain.GameState.Events;
using RentaBex.PlayReal.Samples.Logic.Domain.GameState;
using RentaBex.PlayReal.Samples.Logic.Engine;
using RentaBex.PlayReal.Samples.Logic.Gameplay;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The game's rules, through the gameplay logic and the engine.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Die indices; a list so that it can be compared with a roll's rolled indices and searched
        /// with `FindAll`.
        /// </summary>
        static readonly List<int> All = new List<int> { 0, 1, 2 };
        static readonly int[] Ids = { 1, 2, 3 };

        /// <summary>
        /// Each die gets its own game object, and its `Index` equals its position in the list (0,
        /// 1, 2).
        /// </summary>
        static List<Die> NewDice() => All.ConvertAll(i => { var d = new GameObject("Die").AddComponent<Die>(); d.Index = i; return d; });

        static LocalGameplayLogic NewGame(params IPlayerSeat[] seats)
        {
            EngineHost.Reset();
            // A fresh folder per game means the replay search in the local-game test finds only
            // that game's file.
            EngineHost.PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString());
            var logic = new LocalGameplayLogic(new Persistence { PlayerSeats = seats.ToList(), ConnectedPlayer = new Player { name = "me" } }, NewDice());
            logic.Init();
            return logic;
        }

        static LocalGameplayLogic NewTwoPlayerGame() => NewGame(new LocalPlayerSeat(1, "A"), new LocalPlayerSeat(2, "B"));

        /// <summary>
        /// Rebuilds the state from the events with a new engine and evaluates it for one player, so
        /// each call is independent of any running game.
        /// </summary>
        static T Compute<T>(List<IEvent> events, int id, System.Func<GameState, int, T> evaluation)
            => new GameEngine().ComputeEvents(new GameStateBase { Events = events }, id, evaluation);

        /// <summary>One roll a turn to the game's end; gives each roll's faces.</summary>
        static List<List<int>> Play(LocalGameplayLogic logic, System.Action beforeEachTurn = null)
        {
            var faces = new List<List<int>>();
            // The 300-turn cap ends the loop even if no outcome is ever reached.
            for (int turn = 0; turn < 300 && !logic.IsGameOverOrGameOutcome(); turn++)
            {
                beforeEachTurn?.Invoke();
                logic.RollSelectedDice();
                faces.Add(logic.GetLastDiceValues());
                logic.EndOfTurn();
            }
            return faces;
        }

        [Fact]
        public void TwoRollsATurn_LimitResetsWhenTheTurnEnds()
        {
            var logic = NewTwoPlayerGame();
            logic.RollSelectedDice();
            Assert.True(logic.CanRollDice());
            logic.RollSelectedDice();
            Assert.False(logic.CanRollDice());
            logic.EndOfTurn();
            Assert.Equal(2, logic.CurrentPlayer.LocalId);
            Assert.True(logic.CanRollDice());
        }

        [Fact]
        public void TiedHighestSums_WinTheRoundTogether_AndSumsStartOver()
        {
            // The faces come from the events, so the loop tries each seed until players 1 and 2
            // roll equal sums and player 3 rolls lower.
            for (int seed = 0; ; seed++)
            {
                var events = new List<IEvent> { new GameInitialized(1, seed, 3) };
                foreach (int id in Ids)
                    events.AddRange(new IEvent[] { new DiceRolled(id, All), new TurnEnded(id) });
                int[] sums = Ids.Select(id => Compute(events, id, Evaluation.GetLastDiceSum)).ToArray();
                if (sums[0] != sums[1] || sums[2] >= sums[0])
                    continue;

                events.Add(new RoundEnded(3));
                Assert.Equal(new[] { 1, 2 }, Compute(events, 1, Evaluation.GetWinnerLastRound));
                Assert.Equal(new[] { 1, 1, 0 }, Ids.Select(id => Compute(events, id, Evaluation.GetScore)));
                // -1 as the last sum shows that the round's end clears the sums.
                Assert.Equal(-1, Compute(events, 1, Evaluation.GetLastDiceSum));
                return;
            }
        }

        [Fact]
        public void LocalGame_NoWinnerUntilMaxScore_AndItsReplayRecomputesThePlayedFaces()
        {
            var logic = NewTwoPlayerGame();
            // Checked before every turn, so a winner ordering may appear only once the game has
            // ended.
            var played = Play(logic, () => Assert.Null(logic.GetOrderedWinnerGame()));
            Assert.Equal(States.GameOutcome, logic.State);
            var winners = logic.GetOrderedWinnerGame().ConvertAll(p => p.LocalId);
            var scores = winners.ConvertAll(id => logic.GetScore(id));
            // The leader must hold 3 points and the runner-up no more.
            Assert.True(scores.Count == 2 && scores[0] == 3 && scores[1] <= 3);

            // The saved replay shows the same faces and winners.
            logic.Persistence.GameState = SaveManager.GetLocalGameState<GameStateBase>(@"RentaBex\PlayReal\me\*_v1.replay").Single();
            var replay = new ReplayGameplayLogic(logic.Persistence, NewDice());
            var replayed = new List<List<int>>();
            // Subscribing before `Init` records every roll the replay animates, from the first one
            // on.
            replay.RollDiceAnimationEvent += () => replayed.Add(replay.GetLastDiceValues());
            replay.Init();
            // Replay advances only on frames; 4000 quarter-second frames bound the wait.
            for (int i = 0; i < 4000 && replay.State != States.GameOutcome; i++)
                EngineHost.Frame(0.25f);

            Assert.Equal(played, replayed);
            Assert.Equal(winners, replay.GetOrderedWinnerGame().ConvertAll(p => p.LocalId));
        }

        [Fact]
        public void RobotFollowingRobot_BothPlayAndRerollTheirLowDice()
        {
            var me = new LocalPlayerSeat(1, "me");
            var logic = NewGame(me, new RobotPlayerSeat(2, "R2"), new RobotPlayerSeat(3, "R3"));
            logic.RollSelectedDice();
            logic.EndOfTurn();
            // The robots take their turns during frames, so frames run until the local seat plays
            // again.
            for (int i = 0; i < 200 && logic.CurrentPlayer != me; i++)
                EngineHost.Frame(0.25f);

            Assert.Same(me, logic.CurrentPlayer);
            var events = logic.GameState.Events;
            Assert.IsType<RoundEnded>(events.Last());
            foreach (int robot in Ids.Skip(1))
            {
                // All dice rolled, then those below 4 if any.
                var rolls = events.OfType<DiceRolled>().Where(r => r.PlayerLocalID == robot).ToList();
                // The robot's faces right after its first roll, taken from the events up to that
                // roll.
                var first = Compute(events.Take(events.IndexOf(rolls[0]) + 1).ToList(), robot, Evaluation.GestLastDiceValues);
                var low = All.FindAll(i => first[i] < 4);
                // For example, first faces {5, 2, 3} give low = {1, 2} and the expected rolls
                // [[0,1,2],[1,2]]; with no face below 4, only the first roll is expected.
                Assert.Equal(low.Count == 0 ? new[] { All } : new[] { All, low }, rolls.Select(r => r.DiceIndicesRolled));
            }
        }
    }
}
