/*
 * Attaches a gun to an enemy that fires pooled point projectiles, either on its own millisecond
 * timer or in step with a shared doll clock. Update hands the movement direction to UpdateShoot.
 * When a shot is due, GetProjectile reuses a destroyed projectile or grows the pool, and the
 * projectile is launched from the offset turned by the enemy's rotation. Doll launchers read only
 * the static timer, so they fire only while UpdateDoll keeps advancing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Physics;
using Renderer;
using Microsoft.Xna.Framework;
using Weapons;
using Microsoft.Xna.Framework.Graphics;
using MathTools;
using PlayerData;
using TopDownRPGLike;

namespace Enemies.Attachabales
{
    public class ProjectileLauncher : Attachment
    {
        /// <summary>
        /// Doll firing interval in milliseconds, compared against the shared static timer.
        /// </summary>
        private const int DOLL_WAIT = 1000;
        
        int m_iShootWait = 0;
        int m_iShootTimer;
        /// <summary>
        /// Static, so every doll launcher reads the same clock and they all fire in the same update
        /// window.
        /// </summary>
        static int m_iDollTimer = 0;

        float m_fProjectileSpeed;
        float m_fProjectileRange;

        ObjectProperties m_properties;
        SpriteImage m_img;
        Vector2 m_imgOffset;

        List<PointProjectile> m_projectiles;
        Vector2 m_offset;
        float m_fAngle;

        bool m_bIsDoll;
        public ProjectileLauncher(EnemyBase e, int shootTime, 
            float projectileSpeed, float projectileRange, 
            Vector2 offset, 
            float angleDiff, 
            SpriteImage img, Vector2 imgOffset, bool isDoll)
            : base(e)
        {
            Initialize(e, shootTime, projectileSpeed, projectileRange, offset, angleDiff, img, imgOffset, isDoll);
        }
        public ProjectileLauncher(EnemyBase e, int shootTime,
            float projectileSpeed, float projectileRange,
            Vector2 offset,
            float angleDiff,
            SpriteImage img, Vector2 imgOffset)
            : base(e)
        {

            Initialize(e,shootTime, projectileSpeed, projectileRange,
                offset, angleDiff, img, imgOffset, false);

        }
        public void Initialize(EnemyBase e, int shootTime, 
            float projectileSpeed, float projectileRange, Vector2 offset,
            float angleDiff, SpriteImage img, Vector2 imgOffset, bool isDoll)
        {
            m_bIsDoll = isDoll;
            m_imgOffset = imgOffset;
            m_img = img;
            m_properties = e.GetProperties();
            m_iShootWait = shootTime;
            m_iShootTimer = 0;
            m_fProjectileRange = projectileRange;
            m_fProjectileSpeed = projectileSpeed;
            m_offset = offset;
            m_fAngle = angleDiff;
            // Sizes the pool for the shots alive at once: range over speed, divided by the
            // interval in seconds, plus one. Example: range 600, speed 300 and shootTime 500 give
            // 600 / 300 / 0.5 + 1 = 5 projectiles.
            int numProjectiles = (int)Math.Ceiling(projectileRange / projectileSpeed / (shootTime / 1000f) + 1);
            // With shootTime zero or less the pool starts empty, and UpdateShoot never fires for a
            // non-doll launcher; a doll launcher grows it as it fires.
            m_projectiles = new List<PointProjectile>();
            if (m_iShootWait>0)
            {
                for (int i = 0; i < numProjectiles; i++)
                {
                    RenderSprite spr = new RenderSprite(m_img, 
                        e.Position + offset, DepthConsts.PROJECTILE_DEPTH);
                    spr.Origin = m_imgOffset;
                    m_projectiles.Add(new PointProjectile(spr));
                }
            }
        }
        public override void Update(TimeTracker gameTime, Vector2 dirMove)
        {
            UpdateShoot(gameTime,dirMove);
        }
        public override void Draw(TimeTracker gameTime)
        {
        }

        /// <summary>
        /// Write-only; lets a caller place a launcher part way into its interval.
        /// </summary>
        public int Timer
        {
            set { m_iShootTimer = value; }
        }

        /// <summary>
        /// Returns the first pooled projectile flagged Destroyed; otherwise it appends a new one,
        /// so the pool only grows.
        /// </summary>
        PointProjectile GetProjectile()
        {
            for (int i = 0; i < m_projectiles.Count; i++)
            {
                if (m_projectiles[i].Destroyed)
                    return m_projectiles[i];
            }
            RenderSprite spr = new RenderSprite(m_img, 
                m_enemyRef.Position + m_offset, DepthConsts.PROJECTILE_DEPTH);
            spr.Origin = m_imgOffset;
            m_projectiles.Add(new PointProjectile(spr));
            return m_projectiles.Last();
        }

        /// <summary>
        /// Subtracts before adding, so the timer stays above DOLL_WAIT only until the next call.
        /// Example: 990 plus 16 gives 1006 and doll launchers fire; the next call drops it to 6,
        /// then adds 16 to reach 22.
        /// </summary>
        public static void UpdateDoll(TimeTracker gameTime)
        {
            if (m_iDollTimer > DOLL_WAIT)
                m_iDollTimer -= DOLL_WAIT;
            
            m_iDollTimer += gameTime.ElapsedMilli;
        }
        void UpdateShoot(TimeTracker gameTime, Vector2 dirMove)
        {
            if (m_bIsDoll)
            {
                if (m_iDollTimer > DOLL_WAIT)
                {
                    PointProjectile proj = GetProjectile();
                        Vector2 rotMove = Vector2.Zero;
                        // Velocity is dirMove turned by the fixed angle, negated and scaled by
                        // speed; the offset is turned by the enemy's rotation so the spawn point
                        // follows its facing.
                        VectorTools.Rotate(ref dirMove, m_fAngle, ref rotMove);
                        Vector2 rotOff = Vector2.Zero;
                        VectorTools.Rotate(ref m_offset, m_enemyRef.Rotation, ref rotOff);
                        proj.Initialize(-rotMove * m_fProjectileSpeed,
                            m_properties, m_fProjectileRange, true, false, true, true,m_enemyRef.Position + rotOff);

                    // Adds every physics geometry of the firing enemy to the projectile's ignore
                    // list.
                    foreach (PhysicalRepresentation p in m_enemyRef.GetPhysicsObjects())
                    {
                        proj.AddIgnoreGeom(p.GetGeom());
                    }
                }
            }
            else if (m_iShootWait > 0)
            {
                // Keeps the remainder after a shot. Example: wait 500, timer 490 plus 16 is 506,
                // one shot, 6 carried over; at most one shot per call, however long the frame.
                m_iShootTimer += gameTime.ElapsedMilli;

                if (m_iShootTimer > m_iShootWait)
                {
                    m_iShootTimer -= m_iShootWait;
                    PointProjectile proj = GetProjectile();
                    Vector2 rotMove = Vector2.Zero;
                    VectorTools.Rotate(ref dirMove, m_fAngle, ref rotMove);
                    Vector2 rotOff = Vector2.Zero;
                    VectorTools.Rotate(ref m_offset, m_enemyRef.Rotation, ref rotOff);
                    proj.Initialize(-rotMove * m_fProjectileSpeed,
                        m_properties, m_fProjectileRange,true,false,true, true, m_enemyRef.Position + rotOff);

                    foreach (PhysicalRepresentation p in m_enemyRef.GetPhysicsObjects())
                    {
                        proj.AddIgnoreGeom(p.GetGeom());
                    }
                }
            }
        }
    }
}
