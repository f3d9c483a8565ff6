using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Renderer;

namespace Screens
{
    /// <summary>
    /// Credits screen whose text fades in over 500 ms and fades out the same way before the screen
    /// is popped.
    /// </summary>
    public class CreditScreen : Screen
    {
        RenderSprite m_bg;
        List<string> text;
        List<string> text2;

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
            m_bg = SpriteManager.GetSprite("images/whitesquare", SceneRenderer.GetScreenDim() / 2, 2000);
            Rectangle projRect = SceneRenderer.GetProjectionRect();
            m_bg.SurfaceScale = new Vector2(projRect.Width, projRect.Height);
            // The black backdrop is centred on the projection area so it covers it fully.
            m_bg.Position = m_bg.SurfaceScale / 2;
            m_bg.Color = Color.Black;

            textAlpha = 0f;

            text = new List<string>();
            text2 = new List<string>();

            text.Add("Design and Development");
            text.Add("Alex Morgan");
            text.Add("www.alexmorgan.example");
            text.Add("");

            text2.Add("Music");
            text2.Add("Jordan Blake");
            text2.Add("www.jordanblake.example");
            text2.Add("");

            text2.Add("XNA Button Pack");
            text2.Add("Casey Reed");
            text2.Add("www.caseyreed.example");
        }

        public override void Update(TimeTracker gameTime)
        {
            if (leaveScreen)
            {
                // The screen pops only once the fade-out reaches zero, so leaving is never
                // instant.
                textAlpha -= gameTime.GameTime.ElapsedGameTime.Milliseconds / 500.0f;
                if (textAlpha <= 0)
                {
                    textAlpha = 0;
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
            m_backButton.Alpha = textAlpha;
        }

        public override void Draw(TimeTracker gameTime, int pass)
        {
            Color c = new Color(1, 1, 1, textAlpha);
            SceneRenderer.DrawRenderSprite(m_bg);
            // One loop walks both lists; indices past the first list's end are mapped into the
            // second.
            for (int i = 0; i < text.Count + text2.Count; i++)
            {
                if (i < text.Count)
                {
                    float stringWidth = SceneRenderer.GetStringWidth(fonts.Font1, text[i]);
                    SceneRenderer.DrawString(fonts.Font1, text[i], SceneRenderer.GetScreenDim() / 2 - new Vector2(stringWidth / 2, 250 - i * 45), c, 2001);
                }
                else
                {
                    float stringWidth2 = SceneRenderer.GetStringWidth(fonts.Font2, text2[i - text.Count]);
                    // The second block starts 200 - text.Count*30 pixels above the centre, with
                    // 30-pixel line spacing. With four first-list lines, that is 80 pixels above
                    // the centre.
                    SceneRenderer.DrawString(fonts.Font2, text2[i - text.Count], SceneRenderer.GetScreenDim() / 2 - new Vector2(stringWidth2 / 2, 200 - text.Count * 30 - (i - text.Count) * 30), c, 2001);
                }
            }
            m_backButton.Draw(gameTime);
            SceneRenderer.DrawString(fonts.Font2, m_backButtonText, m_backButton.Position + new Vector2(20, -15), c, 2001);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Any of the four controllers can leave. Once set, leaveScreen is never cleared.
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
