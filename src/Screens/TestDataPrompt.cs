/*
 * Shows a full-screen message asking the player to record play statistics read from
 * TopDownRPGLike.Game1, and dismisses itself on A or space. Update accumulates elapsed
 * milliseconds. HandleInput ignores all input until more than five seconds have passed, so the
 * prompt stays up at least that long. On dismissal it pops the screen and then saves the global
 * options.
 */
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Screens
{
    public class TestDataPrompt : Screen
    {
        /// <summary>
        /// Milliseconds since construction, added to by Update; HandleInput treats it as a minimum
        /// display time.
        /// </summary>
        int time;
        RenderSprite m_bg;

        public TestDataPrompt()
            : base(false, false, false)
        {
            time = 0;
            // A white square scaled to 1280 by 1280 and tinted black serves as an opaque backdrop.
            m_bg = SpriteManager.GetSprite("images/whitesquare", SceneRenderer.GetScreenDim() / 2);
            m_bg.SurfaceScale = new Vector2(1280, 1280);
            m_bg.Color = Color.Black;
        }

        public override void Draw(TimeTracker gameTime, int pass)
        {
            // The backdrop is recentred on the camera each frame so it follows the camera.
            m_bg.Position = SceneRenderer.GetCameraPosition();
            // The text is anchored 200 units right and 100 units down from the screen's top-left
            // corner in world space. The statistics are fetched again on every draw, and the level
            // number is divided by 2 before it is shown.
            SceneRenderer.DrawString(fonts.MainFont, "Before you continue on, if you choose to do so,\n"+
                "it would help me greatly if you could record the\n"+
                "following information to assist in analysing various\n" +
                "aspects of my game. Thanks for your cooperation.\n" +
                "Latest Level Played: " + TopDownRPGLike.Game1.GetCurrentLevel()/2 +
                "\n% time in Game: " + TopDownRPGLike.Game1.GetPlayPercent() +
                "\nCoins Collected: " + TopDownRPGLike.Game1.GetCoinsCollected() +
                "\nEnemies destroyed: " + TopDownRPGLike.Game1.GetEnemiesDestroyed() +
                "\nDeaths: " + TopDownRPGLike.Game1.GetPlayerDeaths() +
                "\nHow you would rate this experience so far, from 1 to 5?" +
                "\n\nIs there any other information you can think of at this stage\n"+
                "that could help us? \nAnything particularly dull, interesting, confusing, etc?\n\n" +
                "Thanks for Playtesting and your assistance in\n" +
                "improving Mega Monster Mania\n\n" + 
                "Press A to continue\n",
                SceneRenderer.GetCameraPosition() - SceneRenderer.GetScreenDim()/2 + new Vector2(200, 100), Color.White, 60000);
            m_bg.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (time > 5000)
            {
                // Polls controllers 0 to 3. The space key check is repeated in each iteration, so
                // space alone dismisses the prompt on the first pass.
                for (int i = 0; i < 4; i++)
                {
                    if (ControlManager.PressedButton(i, Buttons.A) || ControlManager.KeyPressed(Keys.Space))
                    {
                        // The break ends the loop after the first match, so each press pops the
                        // screen and saves the options only once.
                        TopDownRPGLike.Game1.PopScreen("");
                        TopDownRPGLike.Game1.SaveGlobalOptions();
                        break;
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            time += gameTime.ElapsedMilli;
        }
    }
}
