/*
 * Attaches helper objects to an enemy and moves them along with it. Attachment holds the owning
 * enemy and an enabled flag. SpinShield moves a sprite in a circle around that enemy on each
 * Update and damages the player when the sprite touches them. After a hit it waits out a cooldown
 * before it can hit again. Draw only renders the sprite where the last Update placed it.
 */
using System;
using Renderer;
using Physics;
using MathTools;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies.Attachabales
{
    /// <summary>
    /// Base class for objects that ride on an enemy; subclasses read their owner through
    /// m_enemyRef, which the constructor sets and SetEnemyRef can change later.
    /// </summary>
    public abstract class Attachment
    {
        protected EnemyBase m_enemyRef;
        protected bool m_bEnabled;

        public Attachment(EnemyBase e) { SetEnemyRef(e); }
        public abstract void Update(TimeTracker gameTime, Microsoft.Xna.Framework.Vector2 dirMove);
        public abstract void Draw(TimeTracker gameTime);
        public void SetEnemyRef(EnemyBase e) { m_enemyRef = e; }
        public virtual void Enable() { m_bEnabled = true; }
        public virtual void Disable() { m_bEnabled = false; }
    }

    class SpinShield : Attachment
    {
        //a shield that circles a base object and occasionally would cause damage

        RenderSprite m_spr;
        float m_fTransitionSpeed;
        /// <summary>
        /// Orbit angle in radians, brought back into 0 to 2π by the wrap in Update.
        /// </summary>
        float m_fPosition;
        float m_fDistance;
        /// <summary>
        /// Counts down by ElapsedMilli each frame while positive; the shield can only hit once it
        /// is zero or below.
        /// </summary>
        int m_iDamageTimer;
        int m_iDamageWait;

        public SpinShield(EnemyBase e, RenderSprite spr, float transitionSpeed, float startPos, float dist, int damageWait)
            : base(e)
        {
            m_spr = spr;
            m_fTransitionSpeed = transitionSpeed;
            m_fPosition = startPos;
            m_fDistance = dist;
            m_iDamageTimer = 0;
            m_iDamageWait = damageWait;
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_spr.Draw(gameTime);
        }

        public override void Update(TimeTracker gameTime, Microsoft.Xna.Framework.Vector2 dirMove)
        {
            // The step is scaled by the frame's fraction of a second, so the speed is per second;
            // one wrap step pulls the angle back into range, e.g. 6.3 becomes about 0.017.
            m_fPosition += m_fTransitionSpeed * gameTime.FractionOfSecond;
            if (m_fPosition < 0)
                m_fPosition += (float)(2 * Math.PI);
            else if (m_fPosition > (2 * Math.PI))
                m_fPosition -= (float)(2 * Math.PI);
            // The offset starts along Y at the orbit radius, is rotated by the current angle, and
            // is then added to the owner's position.
            var pos = new Microsoft.Xna.Framework.Vector2(0, m_fDistance);
            VectorTools.Rotate(ref pos, m_fPosition, ref pos);
            m_spr.Position = m_enemyRef.Position + pos;
            if (m_iDamageTimer <= 0)
            {
                // This runs only while the cooldown is spent, and the category test makes sure the
                // geometry found is the player's before it takes the owner's attack properties as
                // damage.
                Geom g = PhysicsObjectManager.GetPlayerCollision(m_spr.Position);
                if (g != null && g.CollisionCategories == PhysicsObjectManager.PlayerCollisionGroup())
                {
                    PhysicsObjectManager.GetPlayer(g).Damage(m_enemyRef.GetProperties());
                    //make it feel less punishing. Stops repeated hits
                    m_iDamageTimer = m_iDamageWait;
                }
            }
            else
                m_iDamageTimer -= gameTime.ElapsedMilli;
        }
    }
}
