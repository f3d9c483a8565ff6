/*
 * Mounts a turret on an enemy that fires pooled point projectiles in a fixed direction from a
 * rotated muzzle offset. Initialize pre-fills the pool for timed launchers, and GetProjectile
 * reuses a destroyed projectile or grows the pool. Update drives UpdateShoot, which fires either
 * on this instance's own timer or, for doll launchers, on a static timer shared by every instance.
 * UpdateDoll must run once per frame, separately from the instances' Update calls, for doll
 * launchers to fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Enemies.Attachabales
{
    public class FixedAngleProjectileLauncher : Attachment
    {
        /// <summary>
        /// Doll fire interval in milliseconds, checked against the shared static timer.
        /// </summary>
        private const int DOLL_WAIT = 1000;
        
        private int m_iShootWait;
        private int m_iShootTimer;
        /// <summary>
        /// Static, so every doll launcher reads the same value and they all fire on the same
        /// frames; only UpdateDoll changes it.
        /// </summary>
        private static int m_iDollTimer;
        private float m_fProjectileSpeed;
        private float m_fProjectileRange;
        private PlayerData.ObjectProperties m_properties;

        private Renderer.SpriteImage m_img;
        private Vector2 m_imgOffset;

        private List<Weapons.PointProjectile> m_projectiles;

        private Vector2 m_offset;
        /// <summary>
        /// Firing angle given to the rotate helper. Unlike m_offset, it is never combined with the
        /// enemy's rotation, so the shot direction does not turn with the enemy.
        /// </summary>
        private float m_fAngle;

        private bool m_bIsDoll;

        public FixedAngleProjectileLauncher(EnemyBase e, int shootTime, float projectileSpeed, float projectileRange, Vector2 offset, float angleDiff, Renderer.SpriteImage img, Vector2 imgOffset, bool isDoll)
            : base(e)
        {
            Initialize(e, shootTime, projectileSpeed, projectileRange, offset, angleDiff, img, imgOffset, isDoll);
        }
        public FixedAngleProjectileLauncher(EnemyBase e, int shootTime, float projectileSpeed, float projectileRange, Vector2 offset, float angleDiff, Renderer.SpriteImage img, Vector2 imgOffset)
            : base(e)
        {
            Initialize(e, shootTime, projectileSpeed, projectileRange, offset, angleDiff, img, imgOffset, false);
        }

        public void Initialize(EnemyBase e, int shootTime, float projectileSpeed, float projectileRange, Vector2 offset, float angleDiff, Renderer.SpriteImage img, Vector2 imgOffset, bool isDoll)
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
            // Pool size is about the number of shots alive at once, plus one. For example, range
            // 600, speed 300 and shootTime 500 give 600/300 = 2, then 2/0.5 = 4, plus 1, so 5
            // projectiles. The result is only used when the wait is positive.
            int numProjectiles = (int)Math.Ceiling(projectileRange / projectileSpeed  / (shootTime / 1000.0f) + 1);
            
            // A wait of zero or less means no timed fire and an empty pool, which the doll path
            // grows through GetProjectile.
            m_projectiles = new List<Weapons.PointProjectile>();
            if (m_iShootWait > 0)
            {
                for (int i = 0; i < numProjectiles; i++)
                {
                    Renderer.RenderSprite sprite = new Renderer.RenderSprite(m_img, e.Position + offset, DepthConsts.PROJECTILE_DEPTH);
                    sprite.Origin = m_imgOffset;
                    m_projectiles.Add(new Weapons.PointProjectile(sprite));
                }
            }
        }

        public override void Update(TimeTracker gameTime, Vector2 dirMove)
        {
            UpdateShoot(gameTime, dirMove);
        }

        public override void Draw(TimeTracker gameTime)
        {
        }

        public int Timer
        {
            set { m_iShootTimer = value; }
        }

        /// <summary>
        /// A projectile flagged Destroyed is free for reuse; if none is free, a new one is built at
        /// the current muzzle position and appended, so the pool only grows.
        /// </summary>
        private Weapons.PointProjectile GetProjectile()
        {
            for (int loop = 0; loop < m_projectiles.Count; loop++)
            {
                if (m_projectiles[loop].Destroyed)
                {
                    return m_projectiles[loop];
                }
            }

            Renderer.RenderSprite sprite = new Renderer.RenderSprite(m_img, m_enemyRef.Position + m_offset, DepthConsts.PROJECTILE_DEPTH);
            sprite.Origin = m_imgOffset;
            m_projectiles.Add(new Weapons.PointProjectile(sprite));
            return m_projectiles.Last();
        }

        /// <summary>
        /// Subtracts before adding, so the timer stays above DOLL_WAIT until the next call. With
        /// 990 and a 16 ms frame it becomes 1006, dolls fire during that frame, and the next call
        /// leaves 6 + 16 = 22.
        /// </summary>
        public static void UpdateDoll(TimeTracker gameTime)
        {
            if (m_iDollTimer > DOLL_WAIT)
            {
                m_iDollTimer -= DOLL_WAIT;
            }

            m_iDollTimer += gameTime.ElapsedMilli;
        }

        private void UpdateShoot(TimeTracker gameTime, Vector2 dirMove)
        {
            // The caller's movement direction is discarded; every shot starts from (0, 1) rotated
            // by m_fAngle.
            dirMove = new Vector2(0, 1);

            if (m_bIsDoll)
            {
                // Fires on every Update while the shared timer is above DOLL_WAIT, so each doll
                // shoots once per window only if Update runs once per frame between UpdateDoll
                // calls.
                if (m_iDollTimer > DOLL_WAIT)
                {
                    Weapons.PointProjectile proj = GetProjectile();
                    Vector2 shootDir = Vector2.Zero;
                    MathTools.VectorTools.Rotate(ref dirMove, m_fAngle, ref shootDir);

                    Vector2 offset = Vector2.Zero;
                    // The muzzle offset does follow the enemy's rotation, so the spawn point moves
                    // with the enemy's facing.
                    MathTools.VectorTools.Rotate(ref m_offset, m_enemyRef.Rotation, ref offset);
                    // The rotated direction is negated before scaling by speed.
                    proj.Initialize(-shootDir * m_fProjectileSpeed, m_properties,
                        m_fProjectileRange, true, false, true, true, m_enemyRef.Position + offset);

                    // Each of the firing enemy's physics geometries is added to the projectile's
                    // ignore set.
                    foreach (Physics.PhysicalRepresentation phys in m_enemyRef.GetPhysicsObjects())
                    {
                        proj.AddIgnoreGeom(phys.GetGeom());
                    }
                }
            }
            else if (m_iShootWait > 0)
            {
                // Projectiles
                m_iShootTimer += gameTime.ElapsedMilli;
                if (m_iShootTimer > m_iShootWait)
                {
                    // Keeps the remainder instead of zeroing it. With a wait of 500 and a timer at
                    // 510 the timer becomes 10, so the period does not drift. At most one shot
                    // fires per frame, even after a long frame.
                    m_iShootTimer -= m_iShootWait;
                    
                    Weapons.PointProjectile proj = GetProjectile();
                    Vector2 shootDir = Vector2.Zero;
                    MathTools.VectorTools.Rotate(ref dirMove, m_fAngle, ref shootDir);

                    Vector2 offset = Vector2.Zero;
                    MathTools.VectorTools.Rotate(ref m_offset, m_enemyRef.Rotation, ref offset);
                    proj.Initialize(-shootDir * m_fProjectileSpeed, m_properties,
                        m_fProjectileRange, true, false, true, true, m_enemyRef.Position + offset);

                    foreach (Physics.PhysicalRepresentation phys in m_enemyRef.GetPhysicsObjects())
                    {
                        proj.AddIgnoreGeom(phys.GetGeom());
                    }
                }
            }
        }
    }
}
