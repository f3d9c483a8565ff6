using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using TopDownRPGLike;

namespace Screens
{
    /// <summary>
    /// Shows a message over a darkened view of the screen below, which is drawn but neither
    /// updated nor given input, until the given controller (any of the four for -1) presses A or
    /// B; then it pops itself.
    /// </summary>
    public class GenericErrScreen : Screen
    {
        private int m_iController;
        private string m_message;
        private RenderSprite m_bg;

        public GenericErrScreen(int controller, string message)
            : base(false, true, false)
        {
            m_iController = controller;
            m_message = message;
            // Half-transparent black over the screen below; Draw centres it on the camera.
            m_bg = SpriteManager.GetSprite("images/whitesquare", new Vector2(), 4000);
            m_bg.Color = Color.Black;
            m_bg.Alpha = 0.7f;
            m_bg.SurfaceScale = new Vector2(1280, 1280);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                if ((m_iController == -1 || m_iController == i) &&
                    (ControlManager.PressedButton(i, Buttons.A) || ControlManager.PressedButton(i, Buttons.B)))
                {
                    Game1.PopScreen("");
                    break;
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
        }

        public override void Draw(TimeTracker gameTime, int pass)
        {
            m_bg.Position = SceneRenderer.GetCameraPosition();
            m_bg.Draw(gameTime);
            // The messages pad their lines with spaces to centre them, so the block is placed by
            // its widest line.
            SceneRenderer.DrawString(fonts.MainFont, m_message,
                SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.MainFont, m_message) / 2, 60), Color.White, 7000);
        }
    }
}
