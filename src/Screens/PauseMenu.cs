/*
 * Runs the pause overlay. Pause opens it with the top entry selected, and HandleInput moves the
 * selection and acts on it. Draw shows either the entry list or the controls picture. Update drops
 * the purchase entry once the game is no longer a trial, and it sprays star particles around that
 * entry while it is highlighted. The caller polls Unpaused and ExitMainMenu to learn the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;
using PlayerData;

namespace Screens
{
    public class PauseMenu
    {
        const int PART_SPAWN_TIME = 20;
        bool m_bPaused;
        string pauseString;
        /// <summary>
        /// Entry order is tied to the index checks in HandleInput and to the fifth-entry checks in
        /// Update, so reordering or inserting entries means changing those too.
        /// </summary>
        List<String> buttons;
        int m_iPauseIndex;
        bool m_bExitMainMenu;

        int m_iParticleTimer;
        SpriteImage starImg;

        /// <summary>
        /// Draw pass given to each star particle; it is set through the write-only Pass property.
        /// </summary>
        int m_iPass;
        RenderSprite controls;
        bool m_bShowControls;
        public PauseMenu()
        {
            m_iPass = 0;
            m_iParticleTimer = 0;
            m_bPaused = false;
            m_bExitMainMenu = false;
            pauseString = "PAUSED";
            buttons = new List<string>();
            buttons.Add("Resume Game");
            buttons.Add("Controls");
            buttons.Add("Main Menu");
            buttons.Add("Exit Game");

            starImg = SpriteManager.GetImage("images/victorystar");

            if (Game1.IsTrial())
            {
                buttons.Add("Purchase Game");
            }

            m_bShowControls = false;
            controls = SpriteManager.GetSprite("images/controls", SceneRenderer.GetScreenDim() / 2, DepthConsts.HUDHEALTH_DEPTH + 6000);
        }

        /// <summary>
        /// Resets the selection to the top entry; m_bExitMainMenu keeps whatever value it already
        /// had.
        /// </summary>
        public void Pause()
        {
            m_bPaused = true;
            m_iPauseIndex = 0;
        }

        public void HandleInput(TimeTracker gameTime, int controller)
        {
            // While the controls picture is up, Start, Back, B or A only closes it, and the menu
            // stays paused.
            if (m_bShowControls)
            {
                if (ControlManager.PressedStart(controller) ||
                        ControlManager.PressedBackButton(controller) ||
                        ControlManager.PressedButton(controller, Buttons.B) ||
                        ControlManager.PressedButton(controller, Buttons.A))
                {
                    m_bShowControls = false;
                }
            }
            else
            {
            if (ControlManager.PressedStart(controller) || 
                ControlManager.PressedBackButton(controller) ||
                ControlManager.PressedButton(controller, Buttons.B))
            {
                m_bPaused = false;
            }
            else if (ControlManager.PressedDown(controller))
            {
                // Selection wraps: Down from the last entry goes to 0, and Up from 0 goes to the
                // last entry, which is index 3 or 4 depending on whether the purchase entry
                // exists.
                m_iPauseIndex++;
                if (m_iPauseIndex >= buttons.Count)
                    m_iPauseIndex = 0;

            }
            else if (ControlManager.PressedUp(controller))
            {
                m_iPauseIndex--;
                if (m_iPauseIndex <0)
                    m_iPauseIndex = buttons.Count-1;

            }
            // Checked after the navigation chain rather than as part of it, so an activate press
            // acts on the selection as it stands after any move made in the same call.
            if (ControlManager.PressedActivate(controller))
            {
                if (m_iPauseIndex == 0)
                    m_bPaused = false;
                else if (m_iPauseIndex == 1)
                    m_bShowControls = true;
                else if (m_iPauseIndex == 2)
                    m_bExitMainMenu = true;
                else if (m_iPauseIndex == 3)
                    Game1.ExitGame();
                else if (m_iPauseIndex == 4)
                    Game1.ShowPurchaseScreen(controller);
            }
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            if (m_bShowControls)
            {
                controls.Position = SceneRenderer.GetCameraPosition();
                controls.Draw(gameTime);
            }
            else
            {
                SceneRenderer.DrawString(fonts.Arial, pauseString, SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.Arial, pauseString) / 2, 200), Color.White, DepthConsts.HUDHEALTH_DEPTH + 6000);
                // Entries are centred horizontally and stacked 70 apart. Entry 0 is drawn at
                // camera y minus 100 and entry 4 at camera y plus 180; the selected entry is drawn
                // in cyan.
                for (int i = 0; i < buttons.Count; i++)
                    {
                            Color write = Color.White;
                            if (m_iPauseIndex == i)
                                write = Color.Cyan;
                            SceneRenderer.DrawString(fonts.MenuFont, buttons[i],
                                SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.MenuFont, buttons[i]) / 2, 100 - i * 70), write, DepthConsts.HUDHEALTH_DEPTH + 6000);
                    }
            }

        }

        public int Pass
        {
            set
            {
                m_iPass = value;
            }
        }

        public bool Unpaused()
        {
            return !m_bPaused;
        }
        public bool ExitMainMenu()
        {
            return m_bExitMainMenu;
        }

        public void Update(TimeTracker gameTime)
        {
            // Resetting the index keeps the selection from pointing past the end of the shortened
            // list.
            if (!Game1.IsTrial() && buttons.Count == 5)
            {
                buttons.Remove(buttons.Last());
                m_iPauseIndex = 0;
            }
            if (buttons.Count == 5 && m_iPauseIndex == 4)
            {
                m_iParticleTimer += gameTime.ElapsedMilli;

                // Carries the remainder, so a star spawns about every 20 ms, but never more than
                // one per call.
                if (m_iParticleTimer > PART_SPAWN_TIME)
                {
                    m_iParticleTimer -= PART_SPAWN_TIME;

                    float width = SceneRenderer.GetStringWidth(fonts.MenuFont, buttons[m_iPauseIndex]);
                    float direction = SceneRenderer.GetRand(0, (float)Math.PI * 2);
                    Color col = new Color(SceneRenderer.GetRand(0, 1),
                        SceneRenderer.GetRand(0, 1), SceneRenderer.GetRand(0, 1));

                    AnimateParticle part = ParticleManager.GetParticle();
                    // Each star starts at a random x across the entry's text width and 15 past the
                    // entry's row in y; for index 4 that is camera y plus 195.
                    part.Initialize(starImg, SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetRand(-width / 2, width / 2), 100 - m_iPauseIndex * 70 - 15), DepthConsts.HUDHEALTH_DEPTH + 7000,
                        (int)SceneRenderer.GetRand(700, 1300),
                        new Vector2((float)Math.Cos(direction), (float)Math.Sin(direction)) * SceneRenderer.GetRand(100, 200), true,
                        col, col, 1, 60, true, new Vector2(), SceneRenderer.GetRand(0, (float)Math.PI * 2), 0, new Vector2());
                    part.Pass = m_iPass;
                }
            }
        }
    }
}
