/*
 * Checks the level's menus by pressing keys through the shared game and reading private flags on
 * the level, its menus and Game1 by reflection. Several tests wait 70 frames before pressing
 * Enter, because Start is ignored while the level fades in. Static settings a test changes are put
 * back afterwards, and Game1's exit request is cleared once read. Thread shutdown is checked by
 * joining the level's physics thread with a two-second limit.
 */
using System.Collections;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// The level's menus: pause, the physics options (O), the death screen, the credits and
    /// quitting, driven through Game1's frame loop.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>
        /// These flags cover both Game1's static fields and the instance members of the screens.
        /// </summary>
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private readonly GameFixture m_game;

        public MenuTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void StartPausesTheLevelAndResumeLetsItRunAgain()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            m_game.Frames(70);
            m_game.Press(Keys.Enter);
            Assert.True(Level.Get<bool>(level, "m_bIsPaused"));
            PlayerData.Player player = Level.Players(level)[0];
            Vector2 start = player.Position;
            int played = PlayTime();
            m_game.Hold(Keys.D);
            m_game.Frames(10);
            m_game.Hold();
            // While paused, held movement keys do nothing and Game1's play time does not advance.
            Assert.Equal(start, player.Position);
            Assert.Equal(played, PlayTime());
            m_game.Press(Keys.Space);
            Assert.False(Level.Get<bool>(level, "m_bIsPaused"));
            m_game.Frames(10);
            // Ten running frames must add more than 100 to the play time.
            Assert.True(PlayTime() > played + 100);
        }

        [Fact]
        public void OOpensTheOptionsWhereActivateChangesASettingAndBCloses()
        {
            bool mode = Physics.PhysicsObjectManager.UpdateByPlayerMode;
            Screens.StartScreen level = Level.Start(m_game, 1);
            m_game.Press(Keys.O);
            Assert.True(Level.Get<bool>(level, "m_bIsOpt"));
            // Space alone changes Iterations, the first option. S moves the selection to the next
            // option, and Space then flips UpdateByPlayerMode.
            m_game.Press(Keys.S);
            m_game.Press(Keys.Space);
            Assert.Equal(!mode, Physics.PhysicsObjectManager.UpdateByPlayerMode);
            m_game.Press(Keys.B);
            Assert.False(Level.Get<bool>(level, "m_bIsOpt"));
            Physics.PhysicsObjectManager.UpdateByPlayerMode = mode;
        }

        [Fact]
        public void OutOfLivesTheDeathScreenReturnsToTheJoinRoom()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            // With the only player out of lives, the death screen appears within two frames and
            // uses the one-player wording.
            Kill(Level.Players(level)[0]);
            m_game.Frames(2);
            Assert.Equal("You died and are out of lives.", Level.Get<string>(Level.Get<Screens.DeathScreen>(level, "m_deathMenu"), "pauseString"));
            m_game.Press(Keys.Space);
            m_game.Top<Screens.JoinScreen>();
            // Join returns false if the thread is still running after two seconds, which fails the
            // test.
            Assert.True(Level.Get<Thread>(level, "physicsThread").Join(2000));
        }

        [Fact]
        public void TheCreditsExitOpensTheCreditsAndBReturnsToTheJoinRoom()
        {
            Screens.JoinScreen join = Level.Join(m_game, 1);
            PlayerData.Player player = StartTests.GetPlayer(join, 0);
            // The player is placed near the credits exit. Holding S walks it in, and the loop
            // stops once the credit screen is on top or after 120 frames.
            player.Position = new Vector2(891, 600);
            m_game.Hold(Keys.S);
            for (int i = 0; i < 120 && !(Game1.PeekScreen() is Screens.CreditScreen); i++)
            {
                m_game.Frames(1);
            }
            m_game.Hold();
            m_game.Top<Screens.CreditScreen>();
            m_game.Frames(30);
            m_game.Press(Keys.B);
            // The credits fade out before they return.
            m_game.Top<Screens.CreditScreen>();
            // Thirty-five frames cover the fade-out. After that the same join room is back on top,
            // its credits flag is cleared and the player stands at (565, 190).
            m_game.Frames(35);
            Assert.Same(join, Game1.PeekScreen());
            Assert.False(Level.Get<bool>(join, "m_bLoadCredits"));
            Assert.True(Vector2.Distance(new Vector2(565, 190), player.Position) < 1);
        }

        [Fact]
        public void ExitGameFromThePauseMenuEndsThePhysicsThread()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            m_game.Frames(70);
            m_game.Press(Keys.Enter);
            // Two W presses move the pause selection to the exit entry, and Space held for one
            // frame chooses it.
            m_game.Press(Keys.W);
            m_game.Press(Keys.W);
            m_game.Hold(Keys.Space);
            m_game.Frames(1);
            m_game.Hold();
            // Choosing exit only sets Game1's exit request. The test clears the request and calls
            // OnExiting itself, which must end the physics thread.
            Assert.True(TakeExitRequest());
            Exiting();
            Assert.True(Level.Get<Thread>(level, "physicsThread").Join(2000));
        }

        /// <summary>
        /// The trial's purchase entry opens an error screen over the level (no Live account), and
        /// quitting from there still ends the level's physics thread.
        /// </summary>
        [Fact]
        public void QuittingUnderThePurchaseErrorScreenStillEndsThePhysicsThread()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            m_game.Frames(70);
            m_game.Press(Keys.Enter);
            m_game.Press(Keys.W);
            m_game.Press(Keys.Space);
            m_game.Top<Screens.GenericErrScreen>();
            Exiting();
            Assert.True(Level.Get<Thread>(level, "physicsThread").Join(2000));
        }

        [Fact]
        public void StartDoesNotPauseWhileTheLevelFadesIn()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            // Enter is pressed right after the start, with no 70-frame wait, and must be ignored.
            m_game.Press(Keys.Enter);
            Assert.False(Level.Get<bool>(level, "m_bIsPaused"));
        }

        [Fact]
        public void BShutsTheControlsPictureButLeavesThePauseMenu()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            m_game.Frames(70);
            m_game.Press(Keys.Enter);
            m_game.Press(Keys.S);
            m_game.Press(Keys.Space);
            Screens.PauseMenu menu = Level.Get<Screens.PauseMenu>(level, "m_pauseMenu");
            Assert.True(Level.Get<bool>(menu, "m_bShowControls"));
            m_game.Press(Keys.B);
            Assert.False(Level.Get<bool>(menu, "m_bShowControls"));
            Assert.True(Level.Get<bool>(level, "m_bIsPaused"));
        }

        [Fact]
        public void MainMenuFromThePauseMenuEndsTheLevelAndOpensTheJoinRoom()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            m_game.Frames(70);
            m_game.Press(Keys.Enter);
            // Three W presses reach the main menu entry.
            m_game.Press(Keys.W);
            m_game.Press(Keys.W);
            m_game.Press(Keys.W);
            m_game.Press(Keys.Space);
            m_game.Top<Screens.JoinScreen>();
            Assert.True(Level.Get<Thread>(level, "physicsThread").Join(2000));
        }

        [Theory]
        [InlineData(4, 5)]
        [InlineData(5, 10)]
        [InlineData(50, 1)]
        public void OptionsStepTheIterationsByOneThenFiveAndWrapPastFifty(int before, int after)
        {
            int iterations = Physics.PhysicsObjectManager.Iterations;
            Level.Start(m_game, 1);
            // The value is set before the options open. Space on the first option then steps it,
            // as the cases show: 4 goes to 5, 5 to 10, and 50 wraps to 1.
            Physics.PhysicsObjectManager.Iterations = before;
            m_game.Press(Keys.O);
            m_game.Press(Keys.Space);
            int result = Physics.PhysicsObjectManager.Iterations;
            // The old value is restored before the assertion, so a failure does not leave the
            // changed value for later tests.
            Physics.PhysicsObjectManager.Iterations = iterations;
            Assert.Equal(after, result);
        }

        /// <summary>
        /// With two players the death screen waits for both to be out of lives, says so for all,
        /// and the second player's controller can choose too.
        /// </summary>
        [Fact]
        public void TwoPlayersSeeTheDeathScreenOnlyWhenBothAreOutAndEitherCanChoose()
        {
            Screens.StartScreen level = Level.Start(m_game, 2);
            Kill(Level.Players(level)[0]);
            // With only the first player dead the level keeps running, so play time still grows
            // over five frames.
            int played = PlayTime();
            m_game.Frames(5);
            Assert.True(PlayTime() > played);
            Kill(Level.Players(level)[1]);
            m_game.Frames(2);
            Assert.Equal("All players are out of lives.", Level.Get<string>(Level.Get<Screens.DeathScreen>(level, "m_deathMenu"), "pauseString"));
            // K and NumPad0 here belong to the second keyboard set. Holding NumPad0 for one frame
            // picks an entry that sets the exit request.
            m_game.Press(Keys.K);
            m_game.Hold(Keys.NumPad0);
            m_game.Frames(1);
            m_game.Hold();
            Assert.True(TakeExitRequest());
        }

        /// <summary>Game1's play time, which grows only while a level runs.</summary>
        private static int PlayTime()
        {
            return (int)typeof(Game1).GetField("m_iPlayTime", Any).GetValue(null);
        }

        private static void Kill(PlayerData.Player player)
        {
            // Emptying the private hearts list leaves the player with no lives, without any hit.
            Level.Get<IList>(player, "m_hearts").Clear();
        }

        /// <summary>Reads and clears Game1's exit request, so the shared game keeps running.</summary>
        private static bool TakeExitRequest()
        {
            FieldInfo exit = typeof(Game1).GetField("m_bExit", Any);
            bool requested = (bool)exit.GetValue(null);
            // The request is reset after the read, so the next test starts with none pending.
            exit.SetValue(null, false);
            return requested;
        }

        /// <summary>Game1's own OnExiting, as the window closing or Exit would call it.</summary>
        private void Exiting()
        {
            // OnExiting is non-public, so it is found with NonPublic flags and invoked with the
            // game as sender and a fresh ExitingEventArgs.
            typeof(Game1).GetMethod("OnExiting", Any).Invoke(m_game.Game, new object[] { m_game.Game, new ExitingEventArgs() });
        }
    }
}
