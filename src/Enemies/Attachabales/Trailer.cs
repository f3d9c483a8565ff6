/*
 * Leaves a damaging trail behind an enemy from a fixed pool of sprites, each with its own
 * millisecond countdown. Update spawns at most one piece per call at the enemy's current position.
 * It then ages every live piece, shrinking its width and checking it against the player. Draw
 * shows only pieces whose countdown is above zero, so a slot frees up once its timer runs out or
 * the piece hits the player.
 */
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using PlayerData;
using Physics;

namespace Enemies.Attachabales
{
    class Trailer : Attachment
    {
        private List<RenderSprite> m_lSprites;
        private List<int> m_lLiveTimer;
        private int m_iNumSpawnable;
        private int m_iSpawnWait;
        private int m_iTimeAlive;
        private float m_fStartWidth;
        private int m_iSpawnTimer;

        public Trailer(EnemyBase e, SpriteImage img, int timeAlive, int spawnWait, float startWidth)
            :base(e)
        {
            m_iTimeAlive = timeAlive;
            m_iSpawnWait = spawnWait;
            m_iSpawnTimer = spawnWait;
            m_fStartWidth = startWidth;

            // Pool size is the most pieces that can be alive at once, plus one; for timeAlive 1000
            // and spawnWait 300 that is 1000/300 + 1 = 4. spawnWait must not be zero because it
            // divides here.
            m_iNumSpawnable = (timeAlive / spawnWait) + 1;

            m_lSprites = new List<RenderSprite>(m_iNumSpawnable);
            m_lLiveTimer = new List<int>(m_iNumSpawnable);

            for (int i = 0; i < m_iNumSpawnable; i++)
            {
                m_lSprites.Add(new RenderSprite(img, new Vector2(), DepthConsts.PROJECTILE_DEPTH));
                m_lLiveTimer.Add(0);
            }
        }
        public override void Draw(TimeTracker gameTime)
        {
            for (int i = 0; i < m_iNumSpawnable; i++)
            {
                if (m_lLiveTimer[i] > 0)
                {
                    m_lSprites[i].Draw(gameTime);
                }
            }
        }

        public override void Update(TimeTracker gameTime, Vector2 dirMove)
        {
            m_iSpawnTimer -= gameTime.ElapsedMilli;
            //Check to see if we need to spawn an animated object
            if (m_iSpawnTimer < 0)
            {
                // Adding the wait instead of resetting the timer keeps the leftover time, so
                // spawning stays on schedule across uneven frames.
                m_iSpawnTimer += m_iSpawnWait;

                // Only the first free slot is taken; if every slot is live, nothing spawns this
                // time.
                for (int i = 0; i < m_iNumSpawnable; i++)
                {
                    //Turn it on if its off
                    if (m_lLiveTimer[i] <= 0)
                    {
                        m_lLiveTimer[i] = m_iTimeAlive;
                        m_lSprites[i].Position = m_enemyRef.Position;
                        m_lSprites[i].WidthScale = m_fStartWidth;

                        break;
                    }
                }
            }

            //Update all particles
            for (int i = 0; i < m_iNumSpawnable; i++)
            {
                if (m_lLiveTimer[i] > 0)
                {
                    m_lLiveTimer[i] -= gameTime.ElapsedMilli;
                    // Width falls linearly with remaining life: with 500 of 1000 ms left and a
                    // start width of 2, the width becomes 1.
                    if (m_lLiveTimer[i] > 0)
                    {
                        //Shrink that sucker
                        m_lSprites[i].WidthScale = m_fStartWidth * (m_lLiveTimer[i] / (float)m_iTimeAlive);

                        //See if we should damage the player
                        Geom col = PhysicsObjectManager.GetPlayerCollision(m_lSprites[i].Position);
                        // A hit spends the piece by zeroing its timer, so one piece deals damage
                        // at most once.
                        if (col != null && col.CollisionCategories == PhysicsObjectManager.PlayerCollisionGroup())
                        {
                            //Damage the player
                            PhysicsObjectManager.GetPlayer(col).Damage(m_enemyRef.GetProperties());

                            //Turn off this particle
                            m_lLiveTimer[i] = 0;
                        }
                    }
                }
            }
        }
    }
}
