using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// The start: Game1 opens to the splash over the join room; in the join room a player joins,
    /// walks, stops at the walls and starts a game through the start exit.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture m_game;

        public StartTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void GameOpensToTheSplashOverTheJoinRoomAndTheSplashLeavesByItself()
        {
            Assert.Collection(m_game.FirstScreens,
                s => Assert.IsType<Screens.JoinScreen>(s),
                s => Assert.IsType<Screens.SplashScreen>(s));

            m_game.NewJoinRoom();
            new Screens.SplashScreen(1000);
            m_game.Frames(3);
            m_game.Top<Screens.SplashScreen>();
            m_game.Frames(70);
            m_game.Top<Screens.JoinScreen>();
        }

        [Fact]
        public void APlayerJoinsWalksStopsAtTheWallAndStartsTheGameAtTheExit()
        {
            Screens.JoinScreen join = m_game.NewJoinRoom();
            m_game.Frames(40);
            PlayerData.Player player = GetPlayer(join, 0);
            Assert.True(player.Static);
            m_game.Press(Keys.Space);
            m_game.Frames(3);
            Assert.False(player.Static);

            // The left wall of the room ends 241 units in from the 1280-wide backdrop's left edge.
            m_game.Hold(Keys.A);
            m_game.Frames(90);
            float fStopped = player.Position.X;
            m_game.Frames(10);
            Assert.InRange(player.Position.X, 241, fStopped + 1);

            // Straight down from the join spot lies the start exit.
            m_game.Hold(Keys.D);
            m_game.Frames(40);
            m_game.Hold(Keys.S);
            for (int i = 0; i < 300 && !(Game1.PeekScreen() is Screens.StartScreen); i++)
            {
                m_game.Frames(1);
            }
            m_game.Hold();
            m_game.Top<Screens.StartScreen>();
        }

        internal static PlayerData.Player GetPlayer(Screens.JoinScreen join, int index)
        {
            var field = typeof(Screens.JoinScreen).GetField("m_players",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return ((PlayerData.Player[])field.GetValue(join))[index];
        }
    }
}
