using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>The start: Game1 opens to the splash, then the join room, where a player joins and walks.</summary>
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture m_game;

        public StartTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void JoinRoomOpensAndAPlayerJoinsAndWalks()
        {
            Screens.JoinScreen join = m_game.NewJoinRoom();
            m_game.Frames(40);
            m_game.Press(Keys.Space);
            m_game.Frames(3);
            PlayerData.Player player = GetPlayer(join, 0);
            Assert.False(player.Static);
            Microsoft.Xna.Framework.Vector2 start = player.Position;
            m_game.Hold(Keys.D);
            m_game.Frames(20);
            m_game.Hold();
            Assert.True(player.Position.X > start.X + 20);
        }

        internal static PlayerData.Player GetPlayer(Screens.JoinScreen join, int index)
        {
            var field = typeof(Screens.JoinScreen).GetField("m_players",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return ((PlayerData.Player[])field.GetValue(join))[index];
        }
    }
}
