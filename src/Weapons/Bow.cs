/*
 * A ranged weapon with a cooldown. SetParameters records where the owner stands and faces, and
 * moves the bow sprite there. When the cooldown has run out, Fire takes a projectile from the
 * owner, launches it from that spot and plays a shot sound. Update counts the cooldown down in
 * milliseconds, and GetRechargePercent reports it as a 0 to 1 fraction.
 */
using System;
using System.Linq;
using PlayerData;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Audio;
using Physics;

namespace Weapons
{
    class Bow : Weapon
    {
        string m_image;
        Rectangle m_imgRect;
        float m_fRange, m_fSpeed;

        Vector2 m_vStartLoc;
        float m_fRotation;
        int m_iCoolTimer, m_iCoolWait;

        RenderSprite m_bowSpr;
        SpriteImage m_spriteImage;

        SoundEffect m_shoot;

        public Bow(ObjectProperties properties, RenderSprite bowSpr, string img,
            Rectangle imgRect, float range, float speed, int coolWait)
        : base(properties)
        {
            m_imgRect = imgRect;
            m_bowSpr = bowSpr;
            m_fRange = range;
            m_image = img;
            m_spriteImage = SpriteManager.GetImage(m_image, m_imgRect);
            m_fSpeed = speed;

            m_vStartLoc = new Vector2();
            m_fRotation = 0;



            m_iCoolWait = coolWait;
            m_iCoolTimer = 0;

            m_shoot = SoundManager.GetSoundEffect("sounds/bow");
        }

        // Firing gets you a projectile, which we will then initialize
        public override void Fire()
        {
            // Firing restarts the cooldown; further calls do nothing until Update runs it down to
            // zero or below.
            if (m_iCoolTimer <= 0)
            {
                m_iCoolTimer = m_iCoolWait;

                PointProjectile projectile = GetProjectile();

                // The direction is (-sin r, cos r) scaled by speed, so rotation 0 fires along +Y
                // at full speed.
                projectile.Initialize(m_fSpeed *
                    new Vector2(-(float)Math.Sin(m_fRotation), (float)Math.Cos(m_fRotation)), m_properties,
                    m_fRange, false, true, true, true, m_vStartLoc);

                //Don't run into our own stuff
                projectile.AddIgnoreGeom(m_properties.GetPlayerOwner().GetPhysicsObj().GetGeom());

                SoundManager.AddSoundToPlay(m_shoot, 1.0f, 0, 0);
            }
        }
        private PointProjectile GetProjectile()
        {
            return m_properties.GetPlayerOwner().GetProjectile(m_spriteImage);       
        }

        public override void SetParameters(Vector2 playerPos, float rotation)
        {
            m_vStartLoc = playerPos;
            m_fRotation = rotation;

            m_bowSpr.Position = playerPos;
            m_bowSpr.Rotation = rotation;
        }

        public override void Update(TimeTracker gameTime)
        {
            // Counting stops once the timer drops below zero, so it settles at a small negative
            // value instead of falling forever.
            if (m_iCoolTimer >= 0)
                m_iCoolTimer -= gameTime.ElapsedMilli;
        }

        public override void Draw(TimeTracker gameTime)
        {
            if(m_bEnabled)
                m_bowSpr.Draw(gameTime);
        }
        
        public override float GetRechargePercent()
        {
            // With a 500 ms wait and 250 ms left, this gives 1 - 250/500 = 0.5; a negative timer
            // counts as fully charged.
            return 1.0f - (float)Math.Max(0,m_iCoolTimer) / m_iCoolWait;
        }
    }
}
