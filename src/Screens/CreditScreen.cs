/*
 * A credits screen that fades its text and back button in over half a second on a black full-view
 * background. Draw renders two centred blocks of lines, each with its own font and spacing. Any of
 * several buttons on any of four controllers switches the screen into fading out. When the alpha
 * reaches zero, the screen pops itself off the stack. Update drives one shared alpha value, which
 * both the text colour and the button use.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Renderer;

namespace Screens
{
    public class CreditScreen : Screen
    {
        RenderSprite m_bg;
        List<string> m_lMainCredits;
        List<string> m_lOtherCredits;

        private bool leaveScreen;

        private RenderSprite m_backButton;
        private string m_backButtonText;

        float textAlpha;
        public CreditScreen()
            : base(false, true, false)
        {
            m_backButton = SpriteManager.GetSprite("images/Buttons-Small/small_face_b", SceneRenderer.GetScreenDim() / 2 + new Vector2(250, 270), 2010);
            m_backButtonText = "Go Back";
            m_backButton.Alpha = 0;
            leaveScreen = false;
            // The white square is scaled to the projection size and tinted black. Its centre sits
            // at half that size, so it covers the whole view.
            m_bg = SpriteManager.GetSprite("images/whitesquare", SceneRenderer.GetScreenDim() / 2, 2000);
            Rectangle projRect = SceneRenderer.GetProjectionRect();
            m_bg.SurfaceScale = new Vector2(projRect.Width, projRect.Height);
            m_bg.Position = m_bg.SurfaceScale / 2;
            m_bg.Color = Color.Black;

            textAlpha = 0f;

            m_lMainCredits = new List<string>();
            m_lOtherCredits = new List<string>();

            m_lMainCredits.Add("Design and Development");
            m_lMainCredits.Add("Alex Morgan");
            m_lMainCredits.Add("www.alexmorgan.example");
            m_lMainCredits.Add("");

            m_lOtherCredits.Add("Music");
            m_lOtherCredits.Add("Jordan Blake");
            m_lOtherCredits.Add("www.jordanblake.example");
            m_lOtherCredits.Add("");

            m_lOtherCredits.Add("XNA Button Pack");
            m_lOtherCredits.Add("Casey Reed");
            m_lOtherCredits.Add("www.caseyreed.example");
        }

        public override void Update(TimeTracker gameTime)
        {
            if (leaveScreen)
            {
                // One unit of alpha per 500 ms; with 16 ms frames, each frame moves it by 0.032, a
                // fade of about 31 frames.
                textAlpha -= gameTime.GameTime.ElapsedGameTime.Milliseconds / 500.0f;
                if (textAlpha <= 0)
                {
                    textAlpha = 0;
                    // Alpha is clamped before popping, so the last frame draws fully transparent
                    // text.
                    TopDownRPGLike.Game1.PopScreen("");
                }
            }
            else
            {
                textAlpha += gameTime.GameTime.ElapsedGameTime.Milliseconds / 500.0f;
                if (textAlpha > 1)
                {
                    textAlpha = 1;
                }
            }
            // The button sprite follows the same fade as the text.
            m_backButton.Alpha = textAlpha;
        }

        public override void Draw(TimeTracker gameTime, int pass)
        {
            Color c = new Color(1, 1, 1, textAlpha);
            SceneRenderer.DrawRenderSprite(m_bg);
            for (int i = 0; i < m_lMainCredits.Count + m_lOtherCredits.Count; i++)
            {
                if (i < m_lMainCredits.Count)
                {
                    float stringWidth = SceneRenderer.GetStringWidth(fonts.Font1, m_lMainCredits[i]);
                    SceneRenderer.DrawString(fonts.Font1, m_lMainCredits[i], SceneRenderer.GetScreenDim() / 2 - new Vector2(stringWidth / 2, 250 - i * 45), c, 2001);
                }
                else
                {
                    float stringWidth = SceneRenderer.GetStringWidth(fonts.Font2, m_lOtherCredits[i - m_lMainCredits.Count]);
                    // The second block starts 200 - m_lMainCredits.Count*30 pixels above the
                    // centre, with 30-pixel line spacing. With four first-list lines, that is 80
                    // pixels above the centre.
                    SceneRenderer.DrawString(fonts.Font2, m_lOtherCredits[i - m_lMainCredits.Count], SceneRenderer.GetScreenDim() / 2 - new Vector2(stringWidth / 2, 200 - m_lMainCredits.Count * 30 - (i - m_lMainCredits.Count) * 30), c, 2001);
                }
            }
            m_backButton.Draw(gameTime);
            // The label is offset 20 right and 15 up from the button centre and uses the faded
            // colour.
            SceneRenderer.DrawString(fonts.Font2, m_backButtonText, m_backButton.Position + new Vector2(20, -15), c, 2001);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Controllers 0–3 are all polled. Nothing resets leaveScreen, so once the fade-out
            // starts it always completes.
            for (int i = 0; i < 4; i++)
            {
                if (ControlManager.PressedActivate(i) || ControlManager.PressedBackButton(i) || ControlManager.PressedStart(i) || ControlManager.PressedButton(i, Buttons.B))
                {
                    leaveScreen = true;
                }
            }
        }
    }
}
