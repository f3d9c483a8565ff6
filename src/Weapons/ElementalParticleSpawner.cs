/*
 * Spawns element particles over a sprite at a fixed millisecond interval. It picks ice, fire,
 * poison or vampire art with odds proportional to those attack values. Update picks the image, and
 * GetSpawnPosition places it on the sprite's rotated surface.
 */
using System;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PlayerData;

namespace Weapons
{
    public class ElementalParticleSpawner
    {
        int m_iSpawnWait;
        int m_iSpawnTimer;
        ObjectProperties m_properties;
        RenderSprite m_Spr;
        SpriteImage m_imageIce;
        SpriteImage m_imageFire;
        SpriteImage m_imagePoison;
        SpriteImage m_imageVamp;
        int m_iDrawIndex;
        Vector2 m_gravity;

        /// <summary>
        /// Computed once in the constructor as the sum of all attack values minus physical. Later
        /// property changes move the thresholds in Update but not this total.
        /// </summary>
        float m_fTotalProperties;
        public ElementalParticleSpawner(ObjectProperties properties, int spawnWait, RenderSprite sprite, int drawIndex, Vector2 gravity)
        {
            m_gravity = gravity;
            m_iDrawIndex = drawIndex;
            m_Spr = sprite;
            m_properties = properties;
            m_iSpawnWait = spawnWait;
            m_iSpawnTimer = 0;
            m_imageIce = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(673, 0, 38, 38));
            m_imageFire = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(713, 3, 36, 36));
            m_imagePoison = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(754, 7, 34, 34));
            m_imageVamp = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(788, 1, 47, 47));

            m_fTotalProperties = m_properties.GetAttackProperties().Sum() - m_properties.GetAttackProperty(AttackProperties.PHYSICAL);
        }

        public void Update(TimeTracker gameTime)
        {
            m_iSpawnTimer +=gameTime.ElapsedMilli;
            Color tint = Color.White;
            // Loops so that a long frame catches up: a wait of 50 and a timer of 130 give two
            // spawns and leave 30.
            while (m_iSpawnTimer > m_iSpawnWait)
            {
                SpriteImage img = null;

                // Cumulative pick: with ice 2, fire 3, poison 0 and vampire 5 (total 10), a rand
                // of 4 fails ice at 2 and hits fire at 5.
                float rand = SceneRenderer.GetRand(0,m_fTotalProperties);

                float cur = m_properties.GetAttackProperty(AttackProperties.ICE);
                if (cur > rand)
                    img = m_imageIce;
                else
                {
                    cur += m_properties.GetAttackProperty(AttackProperties.FIRE);
                    if (cur > rand)
                        img = m_imageFire;
                    else
                    {
                        cur += m_properties.GetAttackProperty(AttackProperties.POISON);
                        if (cur > rand)
                            img = m_imagePoison;
                        else
                        {
                            cur += m_properties.GetAttackProperty(AttackProperties.VAMPIRE);
                            if (cur > rand)
                                img = m_imageVamp;
                        }
                    }
                }
                

                m_iSpawnTimer -= m_iSpawnWait;
                // When no threshold passes, no particle spawns, but the interval is still used up.
                if (img !=null)
                {
                    AnimateParticle part = ParticleManager.GetParticle();
                    part.Initialize(img, GetSpawnPosition(), DepthConsts.WEAPON_PARTICLE_DEPTH, 700,
                        new Vector2(0, 0), true, tint, tint, 30, 0, false, m_gravity);
                    part.Pass = m_iDrawIndex;
                }
            }
        }

        private Vector2 GetSpawnPosition()
        {
            // Takes a random point within 80% of the sprite's scaled size and shifts it by the
            // sprite's origin. It then rotates the point by the sprite's rotation and adds the
            // sprite's position.
            Vector2 pos = new Vector2(SceneRenderer.GetRand(-m_Spr.SurfaceScale.X / 2, m_Spr.SurfaceScale.X / 2) * .8f,
                SceneRenderer.GetRand(-m_Spr.SurfaceScale.Y / 2, m_Spr.SurfaceScale.Y / 2) * .8f) - m_Spr.Origin;


            return m_Spr.Position + pos.X * new Vector2(-(float)Math.Cos(m_Spr.Rotation), (float)Math.Sin(m_Spr.Rotation))
                        + pos.Y * new Vector2(-(float)Math.Sin(m_Spr.Rotation), (float)Math.Cos(m_Spr.Rotation));
        }
    }
}
