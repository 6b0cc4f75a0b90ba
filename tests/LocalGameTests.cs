/*
 * Drives the client as alice through text commands and checks the listing that `show` returns. The
 * constructor sends standard error to a buffer, enters the lobby and opens the local tab. Dispose
 * puts stderr back and fails the test if anything was written to it. Console.SetError is
 * process-wide, so the assembly turns off parallel test runs. Replays are saved to, or read from,
 * alice's folder under the persistent data path.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.Logic.Gameplay;
using RentaBex.PlayReal.Samples.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Local games and replays, as alice runs them from the lobby.</summary>
    public class LocalGameTests : ClientTest, IDisposable
    {
        /// <summary>
        /// Holds everything written to stderr while the test runs. Dispose asserts that it stays
        /// empty.
        /// </summary>
        readonly StringWriter errors = new StringWriter();
        /// <summary>
        /// The real error writer, kept so Dispose can restore it. Without it, later tests would
        /// keep writing into this test's buffer.
        /// </summary>
        readonly TextWriter stderr = Console.Error;

        public LocalGameTests()
        {
            // Redirected before entering the lobby, so handler failures during setup also fail the
            // test.
            Console.SetError(errors);
            this.EnterLobby("alice");
            this.Do("toggle LocalTab");
        }

        /// <summary>Also fails the test when a handler failed (the engine logs it to stderr).</summary>
        public new void Dispose()
        {
            base.Dispose();
            // Restored before the assertion, so a failed assertion does not leave the console
            // redirected.
            Console.SetError(stderr);
            Assert.True(errors.ToString().Length == 0, errors.ToString());
        }

        static string Show() => Commands.Execute("show");
        /// <summary>
        /// Matches a whole line, so "button RollDice" does not match "button RollDice (disabled)".
        /// </summary>
        static bool Shown(string line) => Show().Split('\n').Contains(line);
        /// <summary>
        /// Reads one digit per die, in listing order. For example, "die Die1: 4 picked\ndie Die2:
        /// 6" gives [4, 6].
        /// </summary>
        static int[] Faces(string show) => Regex.Matches(show, @"die Die\d: (\d)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        static string Replays => Path.Combine(EngineHost.PersistentDataPath, "RentaBex", "PlayReal", "alice");

        /// <summary>Runs `wait 1` until `show` lists the text (replays take a minute of game time).</summary>
        string AwaitShown(string text)
        {
            // Gives up after 300 waits. The Assert.Contains that follows then reports the listing.
            for (int i = 0; i < 300 && !Show().Contains(text); i++)
                this.Do("wait 1");
            Assert.Contains(text, Show());
            return Show();
        }

        /// <summary>Rolls and waits for the dice to stop; gives the listing.</summary>
        string Roll()
        {
            // Enabled buttons are listed without "(disabled)", so the exact-line check means that
            // button is usable. An enabled EndTurn is taken as the sign that the dice have
            // settled.
            this.Until(() => Shown("button RollDice"), "roll enabled");
            this.Do("click RollDice");
            this.Until(() => Shown("button EndTurn"), "dice stopped");
            return Show();
        }

        [Fact]
        public void SetUp_FriendNamedAndRobot_FirstPlayerLeads()
        {
            // Stays disabled until a second slot is filled.
            Assert.True(Shown("button CreateLocalGame (disabled)"));
            this.Do("drag DragLocalFriend LocalSlot2");
            this.Do("type LocalSlot2NameField Bea");
            this.Do("drag DragAIHard LocalSlot3");
            Assert.Contains("text LocalSlot3Name: \"AI Hard\"", Show());
            // Marks the friend in slot 2 as the one who leads.
            this.Do("toggle LocalSlot2First");
            this.Do("click CreateLocalGame");

            // Seats turn so that the first player leads and the order is kept.
            string s = this.UntilShown("playing User1");
            // "playing" is listed directly above the seat's name, which puts Bea in seat 1.
            Assert.Contains("playing User1\ntext User1Name: \"Bea\"", s);
            Assert.Contains("text User2Name: \"Hard bot\"", s);
            Assert.Contains("text User3Name: \"alice\"", s);
            Assert.Contains("It's your turn", s);
        }

        [Fact]
        public void SlotItems_ReplacedAndRemoved()
        {
            this.Do("drag DragAIEasy LocalSlot2");
            this.Do("drag DragAINormal LocalSlot2");
            string s = Show();
            Assert.Contains("text LocalSlot2Name: \"AI Normal\"", s);
            // The next slot's first-player toggle appears only while slot 2 holds an item.
            Assert.Contains("toggle LocalSlot3First", s);

            // Dragged off its slot, the item goes: one empty slot is left and nothing to create.
            this.Do("drag " + s.Split('\n').Single(l => l.StartsWith("draggable DragAINormal#")).Substring(10) + " LocalTab");
            s = Show();
            Assert.DoesNotContain("LocalSlot2Name", s);
            Assert.DoesNotContain("LocalSlot3First", s);
            Assert.Contains("button CreateLocalGame (disabled)", s);

            // A source that creates another item, one not yet started, fills the slot with that item.
            GameObject robot = EngineHost.MakePrefab(new GameObject("Robot"));
            // The slot name follows the created item's tag, so the slot reads "AI Hard".
            robot.tag = "DraggableAIHard";
            Draggable source = UnityEngine.Object.FindObjectOfType<Draggable>();
            source.ItemToCreate = robot.AddComponent<Draggable>();
            this.Do("drag " + source.name + " LocalSlot2");
            Assert.Contains("text LocalSlot2Name: \"AI Hard\"", Show());
        }

        [Fact]
        public void AgainstRobot_PlayedToTheWinner_WithCrowns_AndSaved()
        {
            this.Do("drag DragAIEasy LocalSlot2");
            this.Do("click CreateLocalGame");
            string s = this.UntilShown("playing User1");
            // Ending the turn is blocked until the player has rolled.
            Assert.Contains("button EndTurn (disabled)", s);
            // A die clicked before the first roll is marked picked.
            this.Do("click Die1");
            Assert.Matches("die Die1: \\d picked", Show());

            // Two rolls: the picked die is rolled again, the others keep their faces.
            int[] first = Faces(this.Roll());
            // The shown sum is the total of all die faces.
            Assert.Contains($"text User1Sum: \"{first.Sum()}\"", Show());
            this.Do("click Die1");
            Assert.True(Shown($"die Die1: {first[0]} picked"));
            int[] second = Faces(this.Roll());
            Assert.Equal(first.Skip(1), second.Skip(1));
            Assert.Contains($"text User1Sum: \"{second.Sum()}\"", Show());
            this.Do("click Die2");
            // After two rolls, clicking Die2 does not pick it and RollDice stays disabled, so
            // there is no third roll.
            Assert.True(Shown($"die Die2: {second[1]}") && Shown("button RollDice (disabled)"), "no third roll\n" + Show());
            this.Do("click EndTurn");
            Assert.Contains("playing User2", this.UntilShown("text InfoText: \"Easy bot's turn\""));

            // Turns until a player has won three rounds.
            for (int i = 0; i < 40 && !Show().Contains("Winner"); i++)
            {
                // Waits for either alice's turn or the end of the game. The outer loop is capped
                // at 40 turns.
                this.Until(() => Shown("button RollDice") || Show().Contains("Winner"), "alice's turn or the end");
                if (!Show().Contains("Winner"))
                {
                    this.Roll();
                    this.Do("click EndTurn");
                }
            }
            s = this.UntilShown("Crown3");
            // The first winner shown (two players can reach three crowns in the same round).
            string winner = Regex.Match(s, "Winner : \\\\n(\\w[\\w ]*)").Groups[1].Value;
            // The game-over text escapes line breaks as a literal "\n", which the regex matches
            // before the name. alice was seated without the first toggle, so she is seat 1 and the
            // robot is seat 2.
            int seat = winner == "alice" ? 1 : 2;
            Assert.Contains($"text User{seat}Name: \"{winner}\"", s);
            Assert.Contains($"image User{seat}Crown2\nimage User{seat}Crown3", s);
            // Exactly one replay file with the _v1 suffix is saved when the game ends.
            Assert.Single(Directory.GetFiles(Replays, "*_v1.replay"));
        }

        [Fact]
        public void QuitPopup_ClosedThenLeft_BackToTheLobby_NothingSaved()
        {
            this.Do("drag DragAINormal LocalSlot2");
            this.Do("toggle LocalSlot2First");
            this.Do("click CreateLocalGame");
            // The robot was toggled first, so it takes seat 1.
            Assert.Contains("text User1Name: \"Normal bot\"", this.UntilShown("playing User1"));

            this.Do("click Quit");
            string s = Show();
            Assert.Contains("popup PopupQuit\ntext PopupQuitTitle: \"QUIT\"\ntext PopupQuitMessage: \"Are you sure you want to quit?\"", s);
            // A local game's quit popup offers no forfeit.
            Assert.DoesNotContain("Forfeit", s);
            this.Do("click PopupQuitClose");
            Assert.DoesNotContain("popup PopupQuit", Show());

            this.Do("click Quit");
            this.Do("click Leave");
            this.UntilShown("scene 2_Lobby");
            // Gives any saving time to happen before checking that no replay folder was created.
            this.Do("wait 5");
            Assert.False(Directory.Exists(Replays));
        }

        [Fact]
        public void SavedReplay_Listed_WatchedToTheSameWinner_ThenMainMenu()
        {
            // A game alice played with a friend, saved in her folder.
            var dice = Enumerable.Range(0, 3).Select(i => { var d = new GameObject("D").AddComponent<Die>(); d.Index = i; return d; }).ToList();
            // The logic records through the manager's persistence, which is what puts this game in
            // alice's replay list.
            var persistence = PlayRealManager.Instance.Persistence;
            persistence.PlayerSeats = new[] { new LocalPlayerSeat(1, "Ann"), new LocalPlayerSeat(2, "Ben") }.ToList<IPlayerSeat>();
            var game = new LocalGameplayLogic(persistence, dice);
            game.Init();
            // Each turn rolls the selected dice and ends, capped at 300 turns.
            for (int turn = 0; turn < 300 && !game.IsGameOverOrGameOutcome(); turn++)
            {
                game.RollSelectedDice();
                game.EndOfTurn();
            }
            // Keeps every player at three wins, in the order the game ranks them. There can be
            // two.
            var winners = game.GetOrderedWinnerGame().FindAll(p => game.GetScore(p.LocalId) == 3);

            this.Do("toggle ReplayTab");
            Assert.Contains("text ReplayItem#1.Players: \"Ann - Ben\"", Show());
            Assert.True(Shown("button WatchReplay (disabled)"));
            this.Do("toggle ReplayItem#1.Select");
            this.Do("click WatchReplay");

            string s = this.AwaitShown("Winner");
            // Each winner's name follows an escaped line break. For example, "Winner : \nAnn".
            Assert.Contains("GameOverText: \"Winner : " + string.Concat(winners.Select(w => "\\n" + w.Name)) + "\"", s);
            s = this.AwaitShown("Crown3");
            foreach (int id in new[] { 1, 2 })
            {
                int score = game.GetScore(id);
                // A score of 0 needs no crown. Otherwise the crown matching the score must be
                // shown and the next one absent. For example, a score of 2 needs Crown2 and no
                // Crown3.
                Assert.True((score == 0 || s.Contains($"User{id}Crown{score}")) && !s.Contains($"User{id}Crown{score + 1}"), "crowns of " + id);
            }
            // A replay shows no roll button.
            Assert.False(Shown("button RollDice"));

            this.Do("click BackToMenu");
            // Back in the lobby, the status line shows alice still signed in.
            this.UntilShown("text Status: \"Signed in as alice\"");
        }
    }
}
