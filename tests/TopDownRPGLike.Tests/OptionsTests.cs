/*
 * Checks, through the running game in the shared fixture, three things about the global options.
 * It checks how they survive a save and a later join, how a join falls back to defaults when the
 * options file is another version, missing or unreadable, and when the playtest prompt opens and
 * closes. The tests read and write Game1's private statics by reflection and read the saved XML
 * with the same serializer type the game uses. Each test ends by restoring defaults and deleting
 * every PlaytestReview.sav under the fixture's save root, so later tests in the collection start
 * without a file.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// The options file (PlaytestReview.sav), which a join loads and SaveGlobalOptions writes, and
    /// the playtest prompt that opens once after the message minute of play.
    /// </summary>
    [Collection("Game")]
    public class OptionsTests
    {
        /// <summary>
        /// Shared by every test in the Game collection, so game state changed here carries into
        /// later tests unless it is put back.
        /// </summary>
        private readonly GameFixture m_game;

        public OptionsTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void TheOptionsFileRoundTripsThroughSaveAndAJoin()
        {
            m_game.NewJoinRoom();
            m_game.Frames(2);
            // Non-default values are set directly so that what the assertions see can only come
            // from the round trip.
            SetStatic("m_bMessageDisplayed", true);
            SetStatic("m_iMessageDisplayMinute", 3);
            SetStatic("m_iTimePlayed", 150000);
            try
            {
                Game1.SaveGlobalOptions();
                m_game.Frames(1);
                // Resetting to defaults before the join means the values asserted below can only
                // have come back from the file the join loaded.
                Game1.SetOptionsDefault();
                Level.Join(m_game, 1);
                Assert.True((bool)GetStatic("m_bMessageDisplayed"));
                Assert.Equal(3, GetStatic("m_iMessageDisplayMinute"));
                // The 150000 stored comes back as 2, consistent with milliseconds cut down to
                // whole minutes (2.5 to 2).
                Assert.Equal(2, Game1.GetTimePlayed());
            }
            finally
            {
                Game1.SetOptionsDefault();
                DeleteOptionsFile();
            }
        }

        /// <summary>
        /// Version 0 stands for no file at all, -1 for a damaged one; either way the options can
        /// be saved again after the join.
        /// </summary>
        [Theory]
        [InlineData(2)]
        [InlineData(0)]
        [InlineData(-1)]
        public void AJoinGivesTheDefaultsForAnOtherVersionMissingOrDamagedOptionsFile(int version)
        {
            Game1.optionSet options = new Game1.optionSet();
            options.SaveVersion = version;
            options.MessageDisplayed = true;
            options.MessageDisplayMinute = 5;
            // Storage saves the options once so the folder exists; the file it wrote is deleted
            // next, so the join sees only what this test puts there.
            string file = Path.Combine(Storage(m_game), "PlaytestReview.sav");
            File.Delete(file);
            // Version 2 gets a well-formed file with an unexpected SaveVersion, -1 gets XML that
            // stops inside an element, and 0 leaves no file at all.
            if (version > 0)
            {
                using (FileStream stream = File.Open(file, FileMode.Create))
                {
                    new XmlSerializer(typeof(Game1.optionSet)).Serialize(stream, options);
                }
            }
            else if (version < 0)
            {
                File.WriteAllText(file, "<optionSet><SaveVersion>1");
            }
            // Non-default values beforehand show that the join really reset them, to false and
            // minute 8.
            SetStatic("m_bMessageDisplayed", true);
            SetStatic("m_iMessageDisplayMinute", 4);
            try
            {
                Level.Join(m_game, 1);
                Assert.False((bool)GetStatic("m_bMessageDisplayed"));
                Assert.Equal(8, GetStatic("m_iMessageDisplayMinute"));
                Game1.SaveGlobalOptions();
                m_game.Frames(1);
                // Reading the file back shows that the defaults, not the 5 written above, were
                // saved.
                Assert.Equal(8, ReadOptionsFile().MessageDisplayMinute);
            }
            finally
            {
                Game1.SetOptionsDefault();
                DeleteOptionsFile();
            }
        }

        [Fact]
        public void ThePromptOpensOnceAfterTheMessageMinuteAndSpaceDismissesItAfterFiveSeconds()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Game1.SetOptionsDefault();
            // This is 50 short of eight minutes, the default message minute, so the ten frames
            // below cross it.
            SetStatic("m_iPlayTime", 8 * 60 * 1000 - 50);
            try
            {
                m_game.Frames(10);
                Screens.TestDataPrompt prompt = m_game.Top<Screens.TestDataPrompt>();
                Assert.Equal(100, Game1.GetPlayPercent());
                // The first Space leaves the prompt up because its private time has not passed
                // 5000; setting it to 5001 lets the second Space close it.
                m_game.Press(Keys.Space);
                m_game.Top<Screens.TestDataPrompt>();
                typeof(Screens.TestDataPrompt).GetField("time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(prompt, 5001);
                m_game.Press(Keys.Space);
                Assert.Same(level, m_game.Top<Screens.StartScreen>());
                // Three more frames with the same level on top show that the prompt does not open
                // a second time.
                m_game.Frames(3);
                Assert.Same(level, m_game.Top<Screens.StartScreen>());
                // By now the options have been written with the prompt marked as shown and a
                // nonzero play time.
                Game1.optionSet saved = ReadOptionsFile();
                Assert.True(saved.MessageDisplayed);
                Assert.True(saved.TimePlayed > 0);
            }
            finally
            {
                // Play time goes back to 0 so the prompt's trigger does not carry into later
                // tests.
                SetStatic("m_iPlayTime", 0);
                Game1.SetOptionsDefault();
                DeleteOptionsFile();
            }
        }

        /// <summary>The game's storage container folder, made by saving the options once.</summary>
        internal static string Storage(GameFixture game)
        {
            Game1.SaveGlobalOptions();
            game.Frames(1);
            // Single throws unless exactly one folder exists under the save root.
            return Directory.GetDirectories(game.SaveRoot).Single();
        }

        private Game1.optionSet ReadOptionsFile()
        {
            // Searching all folders avoids needing the container path; Single fails if the file is
            // absent or found twice.
            using (FileStream stream = File.OpenRead(Directory.GetFiles(m_game.SaveRoot, "PlaytestReview.sav", SearchOption.AllDirectories).Single()))
            {
                return (Game1.optionSet)new XmlSerializer(typeof(Game1.optionSet)).Deserialize(stream);
            }
        }

        private void DeleteOptionsFile()
        {
            foreach (string file in Directory.GetFiles(m_game.SaveRoot, "PlaytestReview.sav", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }

        private static object GetStatic(string name)
        {
            // GetField returns null for a misspelled name, so a wrong name surfaces here, and in
            // SetStatic, as a NullReferenceException.
            return typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static void SetStatic(string name, object value)
        {
            typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }
    }
}
