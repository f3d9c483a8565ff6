/*
 * A game-over menu for when lives run out, with a message that depends on whether play is
 * single-player. It offers two choices. HandleInput moves a wrapping selection for one controller
 * and acts on activation: the first choice only raises a flag the caller reads through
 * ExitMainMenu, and the second exits the game at once. Pause resets the selection to the first
 * entry, and Unpaused reports the paused flag. Draw centres everything on the camera position.
 */
using System.Collections.Generic;

using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Screens
{
    public class DeathScreen
    {
        const int PART_SPAWN_TIME = 20;
        private bool m_bPaused;
        string pauseString;
        List<string> buttons;

        int m_iPauseIndex;

        bool m_bExitMainMenu;

        private int m_iParticleTimer;

        private SpriteImage starImg;
        private int m_iPass;

        public int Pass { set { m_iPass = value; } }

        public DeathScreen(bool isSinglePlayer)
        {
            m_iPass = 0;
            m_iParticleTimer = 0;
            m_bPaused = false;
            m_bExitMainMenu = false;

            if (isSinglePlayer)
            {
                pauseString = "You died and are out of lives.";
            }
            else
            {
                pauseString = "All players are out of lives.";
            }
            buttons = new List<string>();
            buttons.Add("Return to Main Menu");
            buttons.Add("Exit Game");
        }

        public void Pause()
        {
            m_bPaused = true;
            m_iPauseIndex = 0;
        }

        public bool Unpaused()
        {
            return !m_bPaused;
        }
        public bool ExitMainMenu() { return m_bExitMainMenu; }

        public void HandleInput(TimeTracker gameTime, int controller)
        {
            // Selection wraps both ways. With two entries, each up or down press toggles between
            // them.
            if (ControlManager.PressedDown(controller))
            {
                m_iPauseIndex++;
                if (m_iPauseIndex >= buttons.Count)
                {
                    m_iPauseIndex = 0;
                }
            }
            else if (ControlManager.PressedUp(controller))
            {
                m_iPauseIndex--;
                if (m_iPauseIndex < 0)
                {
                    m_iPauseIndex = buttons.Count - 1;
                }
            }

            // Activation is checked after movement in the same call, so it acts on the index
            // already updated this frame.
            if (ControlManager.PressedActivate(controller))
            {
                if (m_iPauseIndex == 0)
                {
                    // Returning to the menu is left to the caller, which must poll ExitMainMenu.
                    m_bExitMainMenu = true;
                }
                else if (m_iPauseIndex == 1)
                {
                    TopDownRPGLike.Game1.ExitGame();
                }
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            // The message is centred horizontally, 100 pixels above the camera position, at depth
            // 7000.
            SceneRenderer.DrawString(fonts.Font1, pauseString, SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.Font1, pauseString) / 2, 100), Color.White, 7000);

            for (int i = 0; i < buttons.Count; i++)
            {
                Color c = Color.White;
                // The selected entry is drawn in cyan and the others in white.
                if (m_iPauseIndex == i)
                {
                    c = Color.Cyan;
                }
                // Buttons are measured and drawn with Font2. Each one sits 70 pixels below the
                // previous, starting at the camera centre.
                SceneRenderer.DrawString(fonts.Font2, buttons[i], SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.Font2, buttons[i]) / 2, -i * 70), c, 7000);
            }
        }

        public void Update(TimeTracker gameTime)
        {
        }
    }
}
