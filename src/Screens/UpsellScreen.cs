/*
 * Shows a full-screen purchase prompt while the game runs as a trial. Any of four controllers can
 * open the purchase screen for itself or back out. Update closes the screen as soon as the game is
 * no longer a trial.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using TopDownRPGLike;

namespace Screens
{
    public class UpsellScreen : Screen
    {
        RenderSprite m_background;

        public UpsellScreen():base(false, false, false)
        {
            m_background = SpriteManager.GetSprite("images/upsellscreen", new Vector2(), 0);
        }

        public override void Draw(TimeTracker gameTime, int pass)
        { 
            // Placing the background at the camera position keeps it centred on screen wherever
            // the camera is.
            m_background.Position = SceneRenderer.GetCameraPosition();
            m_background.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (Game1.IsTrial())
            {
                // Controllers are checked in index order, and the loop stops at the first one that
                // pressed a button, so only one action runs per frame.
                for (int i = 0; i < 4; i++)
                {
                    if (ControlManager.PressedActivate(i) || ControlManager.PressedStart(i))
                    {
                        //Buy and play the game
                        Game1.ShowPurchaseScreen(i);
                        break;
                    }
                    else if (ControlManager.PressedBackButton(i) || ControlManager.PressedButton(i, Buttons.B))
                    {
                        //Pop the screen
                        Game1.PopScreen("");
                        break;
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            if (!Game1.IsTrial())
                Game1.PopScreen("");
        }

    }
}
