/*
 * Plays the ending screen, where white lines of text fade in one by one over a black backdrop.
 * Bursts of coin particles and coin sounds go off at random intervals. spawnTimer counts
 * milliseconds since the screen first ran and drives both the fades and the burst schedule. After
 * 5000 ms, a button on any controller pops this screen and creates a JoinScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Renderer;
using TopDownRPGLike;

namespace Screens
{   
    public class WinScreen : Screen
    {
        List<string> m_text;
        /// <summary>
        /// Milliseconds on this screen; zero means not started, which Draw and Update both turn
        /// into 1 before using it.
        /// </summary>
        int spawnTimer;
        /// <summary>
        /// The spawnTimer value past which the next coin burst fires.
        /// </summary>
        int nextSpawn;

        SpriteImage m_coin;
        SoundEffect m_coinSound;

        RenderSprite m_bg;

        public WinScreen():base(false, false, false)
        {
            m_coin = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(965, 68, 16, 16));
            m_coinSound = SoundManager.GetSoundEffect("sounds/coin");

            m_bg = SpriteManager.GetSprite("images/whitesquare", new Vector2(), 0);
            m_bg.Color = Color.Black;

            m_text = new List<string>();
            m_text.Add("YOU WIN!");
            m_text.Add("Congratulations");
            m_text.Add( "I hope you've enjoyed this game");
            m_text.Add("");
            m_text.Add("and got some sw33t l00tz.");
            m_text.Add("");
            m_text.Add("");
            m_text.Add("Regards,");
            m_text.Add("Alex Morgan");
            m_text.Add("Developer");

            spawnTimer = 0;
            GenerateNextSpawn();
        }

        public override void Draw(TimeTracker gameTime, int pass)
        { 
            if (spawnTimer == 0)
                spawnTimer = 1;

            // A 1280 by 1280 square centred on the camera covers the view in black.
            m_bg.SurfaceScale = new Vector2(1280, 1280);

            m_bg.Position = SceneRenderer.GetCameraPosition();
            m_bg.Draw(gameTime);
            for (int i = 0; i<m_text.Count; i++)
            {
                Color c = Color.White;
                c.A = (byte)(255 * Math.Min(1.0f,Math.Max(0.0f, ((spawnTimer - i * 1000) / 500.0f))));
                SceneRenderer.DrawString(fonts.Times, m_text[i],
                    SceneRenderer.GetCameraPosition() - new Vector2(SceneRenderer.GetStringWidth(fonts.Times, m_text[i]) / 2, 200-i*40), c, 100);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            // The first Update only marks the start, so time before it is not counted.
            if (spawnTimer == 0)
                spawnTimer = 1;
            else
                spawnTimer += gameTime.ElapsedMilli;

            if (spawnTimer > nextSpawn)
            {
                // At most one burst fires per Update, and the next time is rolled right after.
                SpawnCoinParticles(40);
                PlayCoinSound();
                GenerateNextSpawn();
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                if (ControlManager.PressedActivate(i) ||
                    ControlManager.PressedButton(i, Buttons.B) ||
                    ControlManager.PressedBackButton(i) ||
                    ControlManager.PressedStart(i))
                {
                    // Any of the four controllers can leave, but only after 5000 ms on this
                    // screen, and the screen is left once.
                    if (spawnTimer > 5000)
                    {
                        ExitMainMenu();
                        return;
                    }
                }
            }
        }

        public void GenerateNextSpawn()
        {
            // A random 300 to 1000 ms past the current time; for example, spawnTimer 4000 and a
            // roll of 650 give 4650.
            nextSpawn = spawnTimer + (int)SceneRenderer.GetRand(300, 1000);
        }

        public void ExitMainMenu()
        {
            Game1.PopScreen("");
            new JoinScreen();
        }

        #region Sounds and Particles
        private void PlayCoinSound()
        {
            // Three copies of the coin sound are queued per burst, each with randomized playback
            // arguments.
            for (int i = 0; i < 3; i++)
            {
                SoundManager.AddSoundToPlay(m_coinSound, SceneRenderer.GetRand(0.7f, 1.0f), SceneRenderer.GetRand(-0.3f, 0.3f),
                    (int)SceneRenderer.GetRand(0, 300));
            }
        }

        private void SpawnCoinParticles(int count)
        {
            // All coins in one burst start from the same random point inside the visible screen
            // rectangle. That rectangle is found from the camera centre minus half the screen
            // size.
            Vector2 vWindowPos = SceneRenderer.GetCameraPosition() - SceneRenderer.GetScreenDim() / 2 +
                    new Vector2(SceneRenderer.GetRand(0, SceneRenderer.GetScreenDim().X), 
                    SceneRenderer.GetRand(0, SceneRenderer.GetScreenDim().Y));

            for (int i = 0; i < count; i++)
            {
                AnimateParticle particle = ParticleManager.GetParticle();

                // Each coin gets its own random integer from 800 to 2000 and a vector with X from
                // -200 to 200 and Y from -400 to -200. The coin image's width is passed for both
                // size arguments.
                particle.Initialize(m_coin, vWindowPos, DepthConsts.CHEST_COIN_DEPTH,
                    (int)SceneRenderer.GetRand(800, 2000),
                    new Vector2(SceneRenderer.GetRand(-200, 200),
                    SceneRenderer.GetRand(-200, -400)),
                    true, Color.White, Color.White, m_coin.GetPageRect().Width,
                    m_coin.GetPageRect().Width, false, new Vector2(0, 1000));
            }
        }
        #endregion
    }
}
