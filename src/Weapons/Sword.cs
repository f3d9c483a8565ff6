/*
 * A melee weapon that sweeps a wedge-shaped sensor in front of its holder. Fire starts a swing
 * only when the cooldown has run out: it sets both timers and enables collisions. Each frame
 * SetParameters places the sensor and rotates the sprite across the arc as the fire timer drains.
 * Update counts both timers down, and when the swing ends it disables collisions and forgets which
 * enemies were hit. The collision handler damages each enemy at most once per swing, and Draw
 * shows the blade and four fading trails only while a swing is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FarseerGames.FarseerPhysics.Collisions;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Physics;
using PlayerData;
using Enemies;
using Renderer;

namespace Weapons
{
    public class Sword : Weapon
    {
        private RenderSprite m_spr;
        private PhysicalRepresentation m_obj;
        private List<EnemyBase> m_lEnemiesHit;

        private List<RenderSprite> m_lTrails;
        
        private int m_iCoolTimer;
        private int m_iCoolWait;

        private int m_iFireTimer;
        private int m_iFireWait;

        private float m_fRangeAngle;

        private SoundEffect m_swipeSound;

        private int m_iLength;

        private ElementalParticleSpawner m_particleSpawner;

        public Sword(ObjectProperties properties, RenderSprite spr, int length, float range, int attackTime, int rechargeTime) : base(properties)
        {
            m_iLength = length;
            m_lTrails = new List<RenderSprite>(4);
            // Negating X mirrors the blade sprite horizontally.
            spr.SurfaceScale = new Vector2(-spr.SurfaceScale.X, spr.SurfaceScale.Y);

            Color dmgColor = Color.White;
            // The trail tint follows the strongest element, checked in order with a strict
            // greater-than, so ties keep the earlier one. propValue truncates to int, so with ICE
            // 2.5 and POISON 2.2 the threshold becomes 2 and POISON wins lime. With all elements
            // at zero the tint stays white.
            int propValue = 0;
            if (properties.GetAttackProperty(AttackProperties.ICE) > propValue)
            {
                propValue = (int)properties.GetAttackProperty(AttackProperties.ICE);
                dmgColor = Color.Cyan;
            }
            if (properties.GetAttackProperty(AttackProperties.POISON) > propValue)
            {
                propValue = (int)properties.GetAttackProperty(AttackProperties.POISON);
                dmgColor = Color.Lime;
            }
            if (properties.GetAttackProperty(AttackProperties.FIRE) > propValue)
            {
                propValue = (int)properties.GetAttackProperty(AttackProperties.FIRE);
                dmgColor = Color.Red;
            }
            if (properties.GetAttackProperty(AttackProperties.VAMPIRE) > propValue)
            {
                propValue = (int)properties.GetAttackProperty(AttackProperties.VAMPIRE);
                dmgColor = Color.Plum;
            }
            
            for (int i = 0; i < 4; i++)
            {
                // Frames come from a row of 128-pixel cells with a 1-pixel gap: x = 129*i gives 0,
                // 129, 258 and 387. The depth is 0.001 less than the blade's.
                m_lTrails.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(128 * i + i, 656, 128, 128), new Vector2(), spr.Depth-.001f));
                m_lTrails.Last().WidthScale = length * 0.97f;
                m_lTrails.Last().Origin = -m_lTrails.Last().SurfaceScale / 2.0f;
                m_lTrails.Last().Color = dmgColor;
            }
            m_swipeSound = SoundManager.GetSoundEffect("sounds/sword");

            m_fRangeAngle = range;
            m_spr = spr;
            m_spr.Origin = new Vector2(0,(-m_spr.SurfaceScale.Y/2)-16);

            List<Vector2> vert = new List<Vector2>();
            vert.Add(new Vector2());
            // The polygon is the origin plus nine arc points at radius length, at angles from
            // -range/2 to +range/2 in range/8 steps. With range 1.6 those angles are -0.8, -0.6 …
            // 0.8. Sine goes to X and cosine to Y, so angle 0 points along +Y.
            for (int i = 0; i < 9; i++)
            {
                vert.Add(m_iLength * new Vector2((float)Math.Sin((i - 4) * range / 8.0f), (float)Math.Cos((i - 4) * range / 8.0f)));
            }

            m_obj = PhysicsObjectManager.CreatePhysicalRepresentation(vert, new Vector2(), PhysicsObjectManager.WeaponCollisionGroup());
            // As a sensor the wedge only reports overlaps, and only with the enemy group; damage
            // happens in CollisionHandler.
            m_obj.Sensor = true;
            m_obj.CollidesWith = PhysicsObjectManager.EnemyCollisionGroup();
            m_obj.SetCollisionHandler(CollisionHandler);
            m_obj.ProjectileEnabled = false;
            m_spr.Position = m_obj.Position;
            m_particleSpawner = new ElementalParticleSpawner(properties, 50, m_spr, -1, Vector2.Zero);

            m_iCoolWait = rechargeTime;
            m_iFireWait = attackTime;
            Initialize();
        }

        public void Initialize()
        {
            // The constructor calls this; it resets the hit list and both timers so the weapon can
            // fire at once.
            m_lEnemiesHit = new List<EnemyBase>();
            m_iCoolTimer = 0;
            m_iFireTimer = 0;
        }

        public bool CollisionHandler(Geom g1, Geom g2, ContactList l)
        {
            // The hit list makes each enemy take damage only once per swing. Update clears it when
            // the fire timer runs out.
            if (g1.CollisionEnabled && g2.CollisionCategories == PhysicsObjectManager.EnemyCollisionGroup())
            {
                EnemyBase e = PhysicsObjectManager.GetEnemy(g2);
                if (!m_lEnemiesHit.Contains(e))
                {
                    m_lEnemiesHit.Add(PhysicsObjectManager.GetEnemy(g2));
                    PhysicsObjectManager.GetEnemy(g2).Damage(m_properties);
                    return true;
                }
            }
            return false;
        }

        public override void Draw(TimeTracker gameTime)
        {
            if (m_iFireTimer > 0)
            {
                m_spr.Draw(gameTime);
                for (int i = 3; i >=0; i--)
                {
                    // With t = 4*fireTimer/fireWait, trail i gets alpha 1 - t/(4-i), clamped to
                    // 0–1. At the start (t=4) all four trails are 0. Halfway through (t=2), trail
                    // 0 is 0.5, trail 1 is about 0.33, and trails 2 and 3 are 0. The trails appear
                    // in order as the swing finishes.
                    m_lTrails[i].Alpha = Math.Min(1.0f, Math.Max(0.0f, 1.0f - ((float)(4 * m_iFireTimer) / m_iFireWait / (4 - i))));
                    m_lTrails[i].Draw(gameTime);
                }
            }
        }

        public override void Fire()
        {
            if (m_iCoolTimer <= 0)
            {
                m_iFireTimer = m_iFireWait;
                m_iCoolTimer = m_iCoolWait;
                m_obj.CollisionsEnabled = true;
                // m_iFireTimer has just been set to m_iFireWait, so the third argument is 1 -
                // wait/200 clamped to ±0.5; a 300 ms swing gives -0.5.
                SoundManager.AddSoundToPlay(m_swipeSound, 1.0f, Math.Min(.5f, Math.Max(-.5f, 1 - m_iFireTimer/200.0f)), 0);
            }
        }

        public override void SetParameters(Vector2 playerPos, float rotation)
        {
            m_obj.Position = playerPos;
            m_obj.Rotation = rotation;
            m_spr.Position = playerPos;
            // The blade turns from rotation + range/2 when the timer is full to rotation - range/2
            // when it reaches zero, sweeping the whole wedge.
            m_spr.Rotation = rotation + m_fRangeAngle/2.0f - m_fRangeAngle * m_iFireTimer / m_iFireWait;
            foreach(RenderSprite trail in m_lTrails)
            {
                trail.Rotation = m_spr.Rotation;
                trail.Position = m_spr.Position;
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            // Timers keep falling while either is non-negative and end just below zero. After that
            // this block stops running until the next Fire.
            if (m_iFireTimer >= 0 || m_iCoolTimer >= 0)
            {
                m_iFireTimer -= gameTime.ElapsedMilli;
                m_iCoolTimer -= gameTime.ElapsedMilli;
                if (m_iFireTimer <= 0)
                {
                    m_obj.CollisionsEnabled = false;
                    m_lEnemiesHit.Clear();
                }
            }
            if (m_iFireTimer > 0)
            {
                m_particleSpawner.Update(gameTime);
            }
        }

        public override float GetRechargePercent()
        {
            // With a wait of 1000 and 250 left, this gives 0.75; negative timers clamp to 0, which
            // gives 1.0.
            return 1.0f - (float)Math.Max(0, m_iCoolTimer) / m_iCoolWait;
        }
    }
}
