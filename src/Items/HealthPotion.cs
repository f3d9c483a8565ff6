/*
 * A consumable health item: activating it runs the base item activation, bursts 20 particles
 * outward from the player, heals the player by 500 and plays a heal sound.
 */
using System;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Items
{
    class HealthPotion : ItemBase
    {
        private SpriteImage particleImg;
        private SoundEffect m_sound;

        public HealthPotion()
            : base(SpriteManager.GetSprite("images/fullspritesheet", 
                new Rectangle(996, 0, 28, 65), new Vector2(), DepthConsts.HUD_ITEM_DEPTH))
        {
            // The sheet region is drawn at half size for the HUD.
            m_spr.SurfaceScale *= 0.5f;

            particleImg = SpriteManager.GetImage("images/fullspritesheet",
                new Rectangle(788, 1, 47, 47));
            m_sound = SoundManager.GetSoundEffect("sounds/heal");
        }

        public override void Activate(PlayerData.Player p)
        {
            base.Activate(p);

            for (int i = 0; i < 20; i++)
            {
                // Each particle gets a unit vector at a random angle, scaled by a random 0 to 300,
                // and a depth a random 100 to 101 past the enemy depth.
                float angle = SceneRenderer.GetRand(0, MathHelper.TwoPi);

                AnimateParticle particle = ParticleManager.GetParticle();
                particle.Initialize(particleImg, p.Position, DepthConsts.ENEMY_DEPTH +
                    SceneRenderer.GetRand(100, 101), 700,
                    SceneRenderer.GetRand(0, 300) * new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)), 
                    true, Color.White, Color.White,30,0,false, new Vector2());

            }

            p.Heal(500);

            SoundManager.AddSoundToPlay(m_sound, 1.0f, 0, 0);
        }
    }
}
