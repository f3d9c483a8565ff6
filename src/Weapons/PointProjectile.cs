/*
 * Models a projectile with no size that moves as a single point and tests collisions only at that
 * point. The constructor leaves it destroyed, and each Initialize call rearms it, resets its state
 * and registers it with PointProjectileManager. Because of that reset, one object can be fired
 * repeatedly. On each Update it moves in one or two substeps, uses up its range, and checks the
 * physics world at its new position. Depending on its flags it damages and stops at enemies or the
 * player, and walls always stop it. Once its range is used up it stops colliding and fades out
 * until Destroyed becomes true.
 */
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using PlayerData;
using Renderer;

namespace Weapons
{
    /// <summary>
    /// projectile that has no volume/size;
    /// </summary>
    public class PointProjectile
    {
        private const float FADEOUT_TIME = .2f;
        RenderSprite m_spr;
        Vector2 m_vVelocity;
        ObjectProperties m_properties;
        float m_fRange;
        bool m_bDestroyed;
        float m_fSpeed;
        bool m_bDamagesPlayer;
        bool m_bDamagesEnemy;
        bool m_bCollidesPlayer;
        bool m_bCollidesEnemy;
        List<Geom> m_ignoreGeom;
        public PointProjectile(RenderSprite spr)
        {
            m_spr = spr;
            // Starting out destroyed marks the projectile as inactive until Initialize arms it.
            m_bDestroyed = true;
            m_ignoreGeom = new List<Geom>(10);
        }
        public void SetImage(SpriteImage img)
        {
            m_spr.Initialize(img, m_spr.Position, m_spr.Depth);
        }
        public void Initialize(Vector2 velocity, ObjectProperties properties, float range, bool damagesPlayer,
            bool damagesEnemy, bool collidesPlayer, bool collidesEnemy, Vector2 startLoc)
        {
            m_spr.Position = startLoc;
            m_spr.Alpha = 1;
            
            // The ignore list is cleared on each use, so AddIgnoreGeom must be called after
            // Initialize or its entries are lost.
            m_ignoreGeom.Clear();
            // A quarter turn is subtracted from the velocity's angle so the sprite image points
            // along its direction of travel.
            m_spr.Rotation = MathTools.VectorTools.GetAngleFromVector(velocity) - (float)System.Math.PI / 2;
            m_vVelocity = velocity;
            // The speed is cached here so Update can take distance travelled off the range without
            // recomputing the length each frame.
            m_fSpeed = m_vVelocity.Length();

            m_properties = properties;
            m_fRange = range;
            m_bDestroyed = false;

            m_bDamagesEnemy = damagesEnemy;
            m_bDamagesPlayer = damagesPlayer;
            m_bCollidesEnemy = collidesEnemy;
            m_bCollidesPlayer = collidesPlayer;

            PointProjectileManager.AddProjectile(this);
        }

        public void AddIgnoreGeom(Geom ignore)
        {
            m_ignoreGeom.Add(ignore);
        }
        public void Update(TimeTracker gameTime)
        {
            float steps = 1;
            // Above 1000 units per second the frame is split into two half-steps, so a single
            // point check does not skip over thin geometry. For example, at 1200 units per second
            // and 1/60 s per frame the projectile moves 20 units, and it is checked at 10 and then
            // at 20.
            if (m_fSpeed > 1000)
            {
                steps = 2;
            }
            // The loop stops as soon as a hit, a wall or the end of the fade marks the projectile
            // destroyed.
            for (int i = 0; i < steps && !m_bDestroyed; ++i)
            {
                m_spr.Position += m_vVelocity * gameTime.FractionOfSecond / steps;
                m_fRange -= m_fSpeed * gameTime.FractionOfSecond / steps;
                if (m_fRange > 0)
                {
                    Geom collision = Physics.PhysicsObjectManager.GetCollision(m_spr.Position);
                    // Ignored geoms, such as the shooter's own body, are passed through without
                    // any effect.
                    if (collision != null && !m_ignoreGeom.Contains(collision))
                    {
                        // The collision categories must equal the group exactly for this case to
                        // match.
                        if (m_bCollidesEnemy && collision.CollisionCategories == Physics.PhysicsObjectManager.EnemyCollisionGroup())
                        {
                            if (m_bDamagesEnemy)
                            {
                                Physics.PhysicsObjectManager.GetEnemy(collision).Damage(m_properties);
                            }
                            m_bDestroyed = true;
                        }
                        if (m_bCollidesPlayer && collision.CollisionCategories == Physics.PhysicsObjectManager.PlayerCollisionGroup())
                        {
                            if (m_bDamagesPlayer)
                            {
                                Physics.PhysicsObjectManager.GetPlayer(collision).Damage(m_properties);
                            }
                            m_bDestroyed = true;
                        }
                        // Walls stop the projectile whatever its damage and collision flags are
                        // set to.
                        if (collision.CollisionCategories == Physics.PhysicsObjectManager.WallCollisionGroup())
                        {
                            m_bDestroyed = true;
                        }
                    }
                }
                else if (m_spr.Alpha > 0)
                {
                    // Past its range the projectile no longer collides and fades from alpha 1 to 0
                    // over 0.2 s, a step's share of the frame at a time.
                    m_spr.Alpha -= gameTime.FractionOfSecond / steps / FADEOUT_TIME;
                    if (m_spr.Alpha <= 0)
                    {
                        m_spr.Alpha = 0;
                        m_bDestroyed = true;
                    }
                }
                else
                {
                    // This branch is reached when the alpha is already at or below zero, so the
                    // projectile is simply finished.
                    m_spr.Alpha = 0;
                    m_bDestroyed = true;
                }
            }

        }

        public void Draw(TimeTracker gameTime)
        {
            m_spr.Draw(gameTime);
        }

        /// <summary>
        /// True before the first Initialize, and after a hit, a wall or the end of the fade.
        /// </summary>
        public bool Destroyed
        {
            get { return m_bDestroyed; }
        }

    }
}
