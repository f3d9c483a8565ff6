/*
 * Emits small effect particles around an owner sprite, picking each particle's image at random,
 * weighted by four effect strengths (ice, fire, poison, vamp). GlobalInitialize loads the shared
 * images once. Each instance then takes the strengths through its setters and calls Update every
 * frame. Update builds up elapsed time and, for every full spawn interval, draws one weighted pick
 * and may emit a particle at a random point on the rotated sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;using Renderer;
using System;
using System.Linq;

namespace PlayerData
{
    /// <summary>
    /// We use this class to spawn particles depending on the owner's
    /// properties/conditions. If call this class's update function it
    /// will emit particles depending on various properties
    /// </summary>
    public class CharacterParticleSpawner
    {
        /// <summary>
        /// The four images are shared by all spawners and stay null until GlobalInitialize runs.
        /// Until then, a pick that lands in a band gets a null image and emits nothing.
        /// </summary>
        private static SpriteImage sm_imageIce;
        private static SpriteImage sm_imageFire;
        private static SpriteImage sm_imagePoison;
        private static SpriteImage sm_imageVamp;
        private RenderSprite m_spr;

        private int m_iSpawnWait;
        private int m_iSpawnTimer;

        /// <summary>
        /// Weights for the four effects; m_fTotalProperties holds their sum, but never less than 1.
        /// </summary>
        float m_fIcePower;
        float m_fFirePower;
        float m_fPoisonPower;
        float m_fVampPower;
        float m_fTotalProperties;

        public static void GlobalInitialize()
        {
            sm_imageIce = Renderer.SpriteManager.GetImage("images/fullspritesheet", new Rectangle(673, 0, 38, 38));
            sm_imageFire = Renderer.SpriteManager.GetImage("images/fullspritesheet", new Rectangle(713, 3, 36, 36));
            sm_imagePoison = Renderer.SpriteManager.GetImage("images/fullspritesheet", new Rectangle(754, 7, 34, 34));
            sm_imageVamp = Renderer.SpriteManager.GetImage("images/fullspritesheet", new Rectangle(788, 1, 47, 47));
        }

        public CharacterParticleSpawner(RenderSprite spr, int spawnWait)
        {
            m_spr = spr;

            // Starting the total at 1 with every power at zero means each roll falls past all the
            // bands, so a new spawner emits nothing until a setter raises a power.
            m_fTotalProperties = 1;

            m_iSpawnWait = spawnWait;
            m_iSpawnTimer = 0;
        }

        public void SetIce(float f)
        {
            m_fIcePower = f;
            CalcTotal();
        }

        public void SetFire(float f)
        {
            m_fFirePower = f;
            CalcTotal();
        }

        public void SetPoison(float f)
        {
            m_fPoisonPower = f;
            CalcTotal();
        }

        public void SetVamp(float f)
        {
            m_fVampPower = f;
            CalcTotal();
        }

        private void CalcTotal()
        {
            // Clamping at 1 thins out emission when the powers are small. With ice 0.25 alone,
            // rolls span 0..1 but only those below 0.25 hit a band, so about a quarter of the
            // intervals spawn a particle.
            m_fTotalProperties = Math.Max(1, m_fIcePower + m_fFirePower + m_fPoisonPower + m_fVampPower);
        }

        public void Update(TimeTracker gameTime)
        {
            // Elapsed time builds up across frames, so a long frame can pay for several spawns in
            // one Update.
            m_iSpawnTimer += gameTime.ElapsedMilli;

            Color clrColor = Color.White;

            // One pass per whole interval; because the test is strict, a timer exactly equal to
            // the wait holds until the next frame. The loop ends only if spawnWait is positive.
            while (m_iSpawnTimer > m_iSpawnWait)
            {
                SpriteImage image = null;

                // The powers lie end to end as bands. With ice 2, fire 1 and a total of 3, a roll
                // of 2.4 passes the ice band (ending at 2) and lands in the fire band (ending at
                // 3).
                float roll = SceneRenderer.GetRand(0, m_fTotalProperties);
                float bandEnd = m_fIcePower;
                if (bandEnd > roll)
                {
                    image = sm_imageIce;
                }
                else
                {
                    bandEnd += m_fFirePower;
                    if (bandEnd > roll)
                    {
                        image = sm_imageFire;
                    }
                    else
                    {
                        bandEnd += m_fPoisonPower;
                        if (bandEnd > roll)
                        {
                            image = sm_imagePoison;
                        }
                        else
                        {
                            bandEnd += m_fVampPower;
                            if (bandEnd > roll)
                            {
                                image = sm_imageVamp;
                            }
                        }
                    }
                }

                // The interval is used up whether or not a band was hit, so misses still cost
                // spawn time.
                m_iSpawnTimer -= m_iSpawnWait;

                if (image != null)
                {
                    AnimateParticle ap = ParticleManager.GetParticle();

                    // A random angle and a random speed from 0 to 300 give the particle's velocity
                    // as speed times the unit vector (sin, cos).
                    float angle = SceneRenderer.GetRand(0, (float)Math.PI * 2);

                    ap.Initialize(image,
                        GetSpawnPosition(),
                        DepthConsts.ENEMY_DEPTH + SceneRenderer.GetRand(100, 101),
                        700,
                        SceneRenderer.GetRand(0, 300) * new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)),
                        true,
                        clrColor,
                        clrColor,
                        30,
                        0,
                        false,
                        new Vector2());
                }
            }
        }

        /// <summary>
        /// Gets the position of the spawn
        /// </summary>
        private Vector2 GetSpawnPosition()
        {
            // Random offset inside the sprite's scaled box, centred on zero and shrunk to 80% so
            // particles stay within the sprite.
            Vector2 pos = new Vector2(SceneRenderer.GetRand(-m_spr.SurfaceScale.X / 2.0f, m_spr.SurfaceScale.X / 2.0f), SceneRenderer.GetRand(-m_spr.SurfaceScale.Y / 2.0f, m_spr.SurfaceScale.Y / 2.0f)) * 0.8f;

            pos -= m_spr.Origin;
            // The offset, shifted by the origin, is turned into world space along the sprite's
            // rotated axes. At rotation 0 these axes are (-1, 0) and (0, 1), so the local X is
            // mirrored.
            return m_spr.Position + pos.X * new Vector2(-(float)Math.Cos(m_spr.Rotation), -(float)Math.Sin(m_spr.Rotation)) + pos.Y * new Vector2(-(float)Math.Sin(m_spr.Rotation), (float)Math.Cos(m_spr.Rotation));
        }
    }
}
