using Microsoft.Xna.Framework;
using Renderer;
using TopDownRPGLike;

namespace Screens
{
    /// <summary>
    /// Covers the screen for a set time at start-up, then pops itself and
    /// leaves the screen below (JoinScreen) on top. The screen below is neither drawn, updated
    /// nor given input meanwhile.
    /// </summary>
    public class SplashScreen : Screen
    {
        private int m_iTimeLeft;
        private RenderSprite m_bg;

        public SplashScreen(int milliseconds)
            : base(false, false, false)
        {
            m_iTimeLeft = milliseconds;
            // A white square tinted dark and scaled to 1280 serves as the backdrop; Draw centres
            // it on the camera.
            m_bg = SpriteManager.GetSprite("images/whitesquare", SceneRenderer.GetScreenDim() / 2, 2000);
            m_bg.SurfaceScale = new Vector2(1280, 1280);
            m_bg.Color = new Color(33, 28, 43);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
        }

        public override void Update(TimeTracker gameTime)
        {
            m_iTimeLeft -= gameTime.ElapsedMilli;
            if (m_iTimeLeft <= 0)
            {
                Game1.PopScreen("");
            }
        }

        public override void Draw(TimeTracker gameTime, int pass)
        {
            m_bg.Position = SceneRenderer.GetCameraPosition();
            m_bg.Draw(gameTime);
        }
    }
}
