/*
 * Drives the game in trial mode through the shared fixture and checks what the trial adds. That
 * means the upsell screen between levels, the refused purchase and its error screen, the pause
 * menu's extra entry, the cap on the join screen's depth, and the error screen of a save that
 * cannot be written. Private fields of screens are read by reflection with the ANY flags. Levels
 * are advanced with NextLevel, which takes the level's lock the way the game does. The fixture
 * runs in trial mode by default, so any test that turns it off puts it back in finally.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// Trial mode: the upsell at each new level from shown depth 2, the purchase that a local
    /// profile may not make, the pause menu's purchase entry, the trial depth cap, and the error
    /// screens of a refused purchase and a failed save.
    /// </summary>
    [Collection("Game")]
    public class TrialTests
    {
        /// <summary>
        /// Matches a field whatever its access and whether or not it is static, so one set of flags
        /// serves every reflective lookup here.
        /// </summary>
        private const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        private readonly GameFixture m_game;

        public TrialTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void UpsellShowsFromDepthTwoInTrialAndGoesWhenTheTrialEnds()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            // After one next level the game stays on top; only the second brings up the upsell.
            NextLevel(level);
            m_game.Frames(2);
            m_game.Top<Screens.StartScreen>();
            NextLevel(level);
            m_game.Frames(2);
            m_game.Top<Screens.UpsellScreen>();
            try
            {
                // Leaving trial mode removes the upsell within one frame and leaves the same level
                // instance on top.
                Guide.IsTrialMode = false;
                m_game.Frames(1);
                Assert.Same(level, m_game.Top<Screens.StartScreen>());
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void PurchaseFromTheUpsellIsRefusedWithItsErrorScreenAndBGoesBackToTheGame()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            NextLevel(level);
            NextLevel(level);
            m_game.Top<Screens.UpsellScreen>();
            // Space on the upsell attempts the purchase, which the local profile may not make.
            m_game.Press(Keys.Space);
            Assert.Contains("can purchase", Message(m_game.Top<Screens.GenericErrScreen>()));
            // B closes the error back to the upsell, and a second B leaves the upsell for the
            // game.
            m_game.Press(Keys.B);
            m_game.Top<Screens.UpsellScreen>();
            m_game.Press(Keys.B);
            Assert.Same(level, m_game.Top<Screens.StartScreen>());
        }

        [Fact]
        public void AFailedSaveAfterTheShopShowsItsErrorScreenAndAClosesIt()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            // A folder where the player's save file goes makes the write throw.
            string blocked = Path.Combine(OptionsTests.Storage(m_game), "EquipmentDefinitionPlayer1.sav");
            Directory.CreateDirectory(blocked);
            try
            {
                PlayerData.Player player = Level.Players(level)[0];
                // With the player marked as passed, the frames and key presses below lead through
                // the shop to the save that the folder makes fail.
                player.HasPassed = true;
                m_game.Frames(90);
                m_game.Press(Keys.Space);
                m_game.Press(Keys.Enter);
                m_game.Frames(90);
                Assert.Contains("error has occurred", Message(m_game.Top<Screens.GenericErrScreen>()));
                // Space closes the error screen and returns to the same level.
                m_game.Press(Keys.Space);
                Assert.Same(level, m_game.Top<Screens.StartScreen>());
            }
            finally
            {
                // The folder was never written into, so Directory.Delete can remove it and later
                // saves can create the file again.
                Directory.Delete(blocked);
            }
        }

        [Fact]
        public void ATrialLevelAtShownDepthThreeIsAPyramidWithTheUpsellAgain()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            NextLevel(level);
            NextLevel(level);
            // B dismisses the upsell from the second next level before the third is built.
            m_game.Press(Keys.B);
            NextLevel(level);
            m_game.Top<Screens.UpsellScreen>();
            // Three next levels from level 1 leave Game1's current level at 6, which the test name
            // counts as shown depth three.
            Assert.Equal(6, Game1.GetCurrentLevel());
            // The map builder's private type field shows which layout was generated for this
            // level.
            object map = typeof(Screens.StartScreen).GetField("mapBuilder", ANY).GetValue(level);
            Assert.Equal(Enemies.LEVEL_TYPES.PYRAMID, map.GetType().GetField("m_type", ANY).GetValue(map));
        }

        [Theory]
        [InlineData(true, 40, 20)]
        [InlineData(false, 40, 40)]
        [InlineData(true, 14, 14)]
        public void AJoinCapsTheDepthButtonAtShownTenInTrial(bool trial, int savedLevel, int maxDepth)
        {
            // The rows cap 40 at 20 in trial, keep 40 outside trial, and keep 14, which is already
            // under the cap; 20 is the value the test name calls shown ten.
            Weapons.PlayerSaveData save = new Weapons.PlayerSaveData();
            save.SetLevel(savedLevel);
            bool retrieving;
            // Written through the game's own storage device so the join below reads it back; the
            // out flag is not used.
            save.SaveData(Game1.GetStorageDevice(out retrieving), 0);
            try
            {
                Guide.IsTrialMode = trial;
                Screens.JoinScreen join = Level.Join(m_game, 1);
                Assert.Equal(maxDepth, typeof(Screens.JoinScreen).GetField("max_depth", ANY).GetValue(join));
                // The depth button starts at the cap, so both fields hold the same value.
                Assert.Equal(maxDepth, typeof(Screens.JoinScreen).GetField("depth", ANY).GetValue(join));
            }
            finally
            {
                Guide.IsTrialMode = true;
                // Deleting the saves keeps the raised level from reaching later joins.
                Level.DeleteSaves(m_game);
            }
        }

        [Fact]
        public void ThePauseMenusPurchaseEntryShowsTheSameErrorAndGoesWhenTheTrialEnds()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            // Seventy frames pass before Enter opens the pause menu; four S presses then move to
            // the fifth entry, the purchase.
            m_game.Frames(70);
            m_game.Press(Keys.Enter);
            for (int i = 0; i < 4; i++)
            {
                m_game.Press(Keys.S);
            }
            m_game.Press(Keys.Space);
            Assert.Contains("can purchase", Message(m_game.Top<Screens.GenericErrScreen>()));
            m_game.Press(Keys.Space);
            object pause = typeof(Screens.StartScreen).GetField("m_pauseMenu", ANY).GetValue(level);
            System.Collections.IList buttons = (System.Collections.IList)pause.GetType().GetField("buttons", ANY).GetValue(pause);
            // There are five entries in trial. Once trial ends, one frame is enough for this same
            // list, read by reflection, to drop to four.
            Assert.Equal(5, buttons.Count);
            try
            {
                Guide.IsTrialMode = false;
                m_game.Frames(1);
                Assert.Equal(4, buttons.Count);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Theory]
        [InlineData(-1, Keys.Space, true)]
        [InlineData(-1, Keys.Decimal, true)]
        [InlineData(0, Keys.B, true)]
        [InlineData(1, Keys.Space, false)]
        [InlineData(0, Keys.Enter, false)]
        public void AnErrorScreenClosesOnAOrBFromItsController(int controller, Keys key, bool closes)
        {
            // The rows show that a screen for -1 closes on Space or Decimal, one for 0 closes on B
            // but not Enter, and one for 1 ignores Space.
            m_game.NewJoinRoom();
            m_game.Frames(2);
            // Constructing the screen is enough to put it on top, which the PeekScreen check after
            // the key press relies on.
            new Screens.GenericErrScreen(controller, "message");
            m_game.Press(key);
            Assert.Equal(closes, !(Game1.PeekScreen() is Screens.GenericErrScreen));
        }

        /// <summary>
        /// Builds the next level as Update does: holding the lock that keeps the physics thread out.
        /// </summary>
        internal static void NextLevel(Screens.StartScreen level)
        {
            // This is the same AutoResetEvent the level's Update takes; WaitOne blocks while the
            // physics thread holds it, and Set lets one waiter through again.
            AutoResetEvent gate = (AutoResetEvent)typeof(Screens.StartScreen).GetField("myLock2", ANY).GetValue(level);
            gate.WaitOne();
            level.InitNextRound();
            gate.Set();
        }

        internal static string Message(Screens.GenericErrScreen screen)
        {
            // Reads the private message text so tests can match a fragment of it.
            return (string)typeof(Screens.GenericErrScreen).GetField("m_message", ANY).GetValue(screen);
        }
    }
}
