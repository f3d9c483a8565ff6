/*
 * Runs a pause menu for tuning the physics settings held as static members of
 * Physics.PhysicsObjectManager. Pause opens it and reloads the four row labels from those
 * settings. HandleInput moves a wrapping cursor over the rows, changes the setting under the
 * cursor on activate, rebuilds the labels, and closes the menu on start, back or B. Draw renders
 * the title and rows centred on the camera, and the caller polls Unpaused to learn when the menu
 * has been closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Screens
{
    public class OptMenu
    {
        int m_iPass;
        bool m_bPaused;
        bool m_bExitMainMenu;

        /// <summary>
        /// Upper bound for the contact count; stepping past it wraps to 4, not back to zero.
        /// </summary>
        const int MAX_CONTACTS = 20;

        string pauseString;
        /// <summary>
        /// Row labels in fixed order: index 0 iterations, 1 mode, 2 scaling, 3 contacts.
        /// HandleInput relies on this order when it matches the cursor index to a setting.
        /// </summary>
        List<string> buttons;
        /// <summary>
        /// Cursor row, kept within 0..buttons.Count-1 by HandleInput's wrap-around; Draw highlights
        /// this row.
        /// </summary>
        int m_iPauseIndex;

        public OptMenu()
        {
            m_iPass = 0;
            m_bPaused = false;
            m_bExitMainMenu = false;
            pauseString = "PAUSED";
            buttons = new List<String>();
            // The four rows are created only here; later code overwrites them by index, so the
            // count stays four.
            buttons.Add("Iterations " + Physics.PhysicsObjectManager.Iterations);
            buttons.Add("Mode: " + Physics.PhysicsObjectManager.UpdateByPlayerMode);
            buttons.Add("Scaling: " + Physics.PhysicsObjectManager.Scaling);
           buttons.Add("Contacts: " + Physics.PhysicsObjectManager.Contacts);
        }

        public void Pause()
        {
            m_bPaused = true;
            // Each pause starts with the cursor on the first row.
            m_iPauseIndex = 0;

            
            // Labels are rebuilt because the settings are static and may have changed since the
            // menu was last open.
            buttons[0] = "Iterations " + Physics.PhysicsObjectManager.Iterations;
            buttons[1] = "Mode: " + Physics.PhysicsObjectManager.UpdateByPlayerMode;
            buttons[2] = "Scaling: " + Physics.PhysicsObjectManager.Scaling;
            buttons[3] = "Contacts: " + Physics.PhysicsObjectManager.Contacts;
        }

        public void HandleInput(TimeTracker gameTime, int controller)
        {
            // Closing takes precedence: a press of start, back or B in the same frame as a
            // direction does not move the cursor.
            if (ControlManager.PressedStart(controller) || ControlManager.PressedBackButton(controller)
                || ControlManager.PressedButton(controller, Buttons.B))
            {
                m_bPaused = false;
            }
            else if (ControlManager.PressedDown(controller))
            {
                // Moving down past the last row wraps to the top, and moving up past the first
                // wraps to the bottom.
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

            // Checked outside the navigation chain, so activate still applies in a frame where the
            // menu was closed or the cursor moved.
            if (ControlManager.PressedActivate(controller))
            {
                if (m_iPauseIndex == 0)
                {
                    // Steps by one below 5 and by five from 5 up, then wraps past 50: 1, 2, 3, 4,
                    // 5, 10, ..., 50, then 55 becomes 1.
                    if (Physics.PhysicsObjectManager.Iterations >= 5)
                    {
                        Physics.PhysicsObjectManager.Iterations += 5;
                    }
                    else
                    {
                        Physics.PhysicsObjectManager.Iterations++;
                    }

                    if (Physics.PhysicsObjectManager.Iterations > 50)
                    {
                        Physics.PhysicsObjectManager.Iterations = 1;
                    }
                }
                else if (m_iPauseIndex == 1)
                {
                    Physics.PhysicsObjectManager.UpdateByPlayerMode = !Physics.PhysicsObjectManager.UpdateByPlayerMode;
                }
                else if (m_iPauseIndex == 2)
                {
                    Physics.PhysicsObjectManager.Scaling = !Physics.PhysicsObjectManager.Scaling;
                }
                else if (m_iPauseIndex == 3)
                {
                    // Counts up by one; 20 becomes 21, which exceeds MAX_CONTACTS and resets to 4.
                    Physics.PhysicsObjectManager.Contacts++;
                    if (Physics.PhysicsObjectManager.Contacts > MAX_CONTACTS)
                    {
                        Physics.PhysicsObjectManager.Contacts = 4;
                    }
                }
                
                // Labels are refreshed after any activate so the next Draw shows the new value.
                buttons[0] = "Iterations " + Physics.PhysicsObjectManager.Iterations;
                buttons[1] = "Mode: " + Physics.PhysicsObjectManager.UpdateByPlayerMode;
                buttons[2] = "Scaling: " + Physics.PhysicsObjectManager.Scaling;
                buttons[3] = "Contacts: " + Physics.PhysicsObjectManager.Contacts;
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            // The title is centred horizontally on the camera and placed 100 units above it, at
            // the same depth 7000 as the rows.
            SceneRenderer.DrawString(fonts.BigFont, pauseString, SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.BigFont, pauseString)/2,100), Color.White, 7000);
            for (int i = 0; i < buttons.Count; i++ )
            {
                Color c = Color.White;
                if (m_iPauseIndex == i)
                {
                    c = Color.Cyan;
                }
                // Subtracting a vector with Y of -i*70 places each row 70 units below the previous
                // one, starting at the camera centre; the selected row is drawn cyan.
                SceneRenderer.DrawString(fonts.MainFont, buttons[i], SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.MainFont, buttons[i]) / 2, -i * 70), c, 7000);
            }
        }

        public int Pass
        {
            set { m_iPass = value; }
        }

        /// <summary>
        /// True once HandleInput has seen a close button; Pause sets it back to false.
        /// </summary>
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
        }
    }
}
