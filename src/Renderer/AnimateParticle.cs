using System;
using Microsoft.Xna.Framework;

namespace Renderer
{
    /// <summary>
    /// One pooled particle: a sprite that flies from where it was set going with a velocity
    /// (pixels a second) bent by a gravity (pixels a second squared), turns by its spin
    /// (radians a second), and over its life blends its colour and its drawn size from the
    /// start values to the end values. When its life ends it is free again for
    /// ParticleManager.GetParticle.
    /// </summary>
    public class AnimateParticle
    {
        private RenderSprite m_spr;
        private bool m_bAlive;
        private int m_iPass;

        private int m_iLifeTime;
        private int m_iTimer;
        private Vector2 m_vVelocity;
        private Vector2 m_vGravity;
        private bool m_bFade;
        private Color m_colorFrom;
        private Color m_colorTo;
        private float m_fScaleFrom;
        private float m_fScaleTo;
        private bool m_bKeepRatio;
        private float m_fSpin;

        /// <summary>
        /// The draw pass the particle shows in. Initialize resets it to -1, which shows it in
        /// every pass (every player's view); a caller that draws in one pass only sets it after
        /// Initialize.
        /// </summary>
        public int Pass
        {
            get { return m_iPass; }
            set { m_iPass = value; }
        }

        /// <summary>
        /// True from Initialize until the life runs out.
        /// </summary>
        public bool Alive
        {
            get { return m_bAlive; }
        }

        /// <summary>
        /// Sets the particle going with no rotation, no spin and no origin offset.
        /// </summary>
        public void Initialize(SpriteImage img, Vector2 position, float depth, int lifeTime,
            Vector2 velocity, bool fade, Color colorFrom, Color colorTo, float scaleFrom, float scaleTo,
            bool keepRatio, Vector2 gravity)
        {
            Initialize(img, position, depth, lifeTime, velocity, fade, colorFrom, colorTo,
                scaleFrom, scaleTo, keepRatio, gravity, 0, 0, Vector2.Zero);
        }

        /// <summary>
        /// Sets the particle going. lifeTime is in milliseconds. fade takes the alpha from 1 down
        /// to 0 over the life. The scales are the drawn width at the start and at the end; the
        /// height is the same, so the image is drawn square, unless keepRatio keeps the image's
        /// own height to width. rotation is the start angle, spin is radians a second, and
        /// origin is the sprite's offset from its centre, as on RenderSprite.
        /// </summary>
        public void Initialize(SpriteImage img, Vector2 position, float depth, int lifeTime,
            Vector2 velocity, bool fade, Color colorFrom, Color colorTo, float scaleFrom, float scaleTo,
            bool keepRatio, Vector2 gravity, float rotation, float spin, Vector2 origin)
        {
            if (m_spr == null)
            {
                m_spr = new RenderSprite(img, position, depth);
            }
            else
            {
                m_spr.Initialize(img, position, depth);
            }
            m_spr.Rotation = rotation;
            m_spr.Origin = origin;

            m_iLifeTime = lifeTime;
            m_iTimer = 0;
            m_vVelocity = velocity;
            m_vGravity = gravity;
            m_bFade = fade;
            m_colorFrom = colorFrom;
            m_colorTo = colorTo;
            m_fScaleFrom = scaleFrom;
            m_fScaleTo = scaleTo;
            m_bKeepRatio = keepRatio;
            m_fSpin = spin;

            m_iPass = -1;
            m_bAlive = true;
            Animate();
        }

        /// <summary>
        /// Moves, turns and ages the particle by one frame; it dies once its life is used up.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            m_iTimer += gameTime.ElapsedMilli;
            if (m_iTimer >= m_iLifeTime)
            {
                m_bAlive = false;
                return;
            }

            float fSeconds = gameTime.FractionOfSecond;
            m_spr.Position += m_vVelocity * fSeconds;
            m_vVelocity += m_vGravity * fSeconds;
            m_spr.Rotation += m_fSpin * fSeconds;
            Animate();
        }

        public void Draw(TimeTracker gameTime)
        {
            m_spr.Draw(gameTime);
        }

        /// <summary>
        /// Sets the colour, alpha and drawn size for the part of the life gone by.
        /// </summary>
        private void Animate()
        {
            float fDone = m_iLifeTime > 0 ? Math.Min(1f, m_iTimer / (float)m_iLifeTime) : 1f;

            m_spr.Color = Color.Lerp(m_colorFrom, m_colorTo, fDone);
            m_spr.Alpha = m_bFade ? 1f - fDone : 1f;

            float fWidth = MathHelper.Lerp(m_fScaleFrom, m_fScaleTo, fDone);
            float fHeight = fWidth;
            if (m_bKeepRatio)
            {
                SpriteImage img = m_spr.GetSpriteImage();
                fHeight = fWidth * img.Height / img.Width;
            }
            m_spr.SurfaceScale = new Vector2(fWidth, fHeight);
        }
    }
}
