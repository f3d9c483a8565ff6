/*
 * A static registry that updates and draws every live point projectile. Initialize must run first,
 * because it creates both lists. Update advances each projectile and removes those that report
 * Destroyed only after the loop. Draw then shows only the survivors.
 */
using System.Collections.Generic;

namespace Weapons
{
    public static class PointProjectileManager
    {
        static private List<PointProjectile> m_Projectiles;
        static private List<PointProjectile> m_garbageProjectiles;

        static public void Initialize()
        {
            m_Projectiles = new List<PointProjectile>();
            m_garbageProjectiles = new List<PointProjectile>();
        }

        static public void AddProjectile(PointProjectile p)
        {
            m_Projectiles.Add(p);
        }

        static public void Update(TimeTracker gameTime)
        {
            foreach (PointProjectile p in m_Projectiles)
            {
                p.Update(gameTime);
                if (p.Destroyed)
                {
                    // Destroyed projectiles are collected here rather than removed, because
                    // removing from m_Projectiles inside its own foreach would throw.
                    m_garbageProjectiles.Add(p);
                }
            }
            foreach(PointProjectile p in m_garbageProjectiles)
            {
                m_Projectiles.Remove(p);
            }
            // Clearing keeps the next frame from removing stale entries again.
            m_garbageProjectiles.Clear();
        }

        static public void Draw(TimeTracker gameTime)
        {
            foreach (PointProjectile p in m_Projectiles)
            {
                p.Draw(gameTime);
            }
        }

    }
}
