/*
 * Builds a large 64-pixel enemy whose element decides both its damage mix and its look. The
 * constructor sets the attack properties from the element and picks a matching body sprite and
 * projectile image. It then initializes SteadyMover and attaches one ProjectileLauncher that fires
 * that image.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Collisions;

using Renderer;

using PlayerData;

using Physics;

namespace Enemies
{
    public class Cyclops : SteadyMover
    {
        public Cyclops(Vector2 pos, AttackProperties element)
        {

            // A physical-only Cyclops hits for 30. An elemental one trades 5 of that physical
            // damage for 10 elemental damage with a defence of 50.
            m_properties.SetProperty(AttackProperties.PHYSICAL, 30, 0);
            if (element != AttackProperties.PHYSICAL)
            {
                m_properties.SetProperty(AttackProperties.PHYSICAL, 25, 0);
                m_properties.SetProperty(element, 10, 50);
            }

            RenderSprite character;
            SpriteImage projectileImg;
            // FIRE, ICE and POISON each have their own art. Any other element, PHYSICAL included,
            // falls to the last branch's sprite and projectile but keeps whatever damage was set
            // above.
            if (element == AttackProperties.FIRE)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(594, 585, 64, 64), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(484, 269, 24, 24));
            }
            else if (element == AttackProperties.ICE)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(593, 654, 64, 64), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(478, 232, 25, 27));
            }
            else if (element == AttackProperties.POISON)
            {

                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(593, 723, 64, 64), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(446, 231, 27, 26));
            }
            else
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(739, 960, 64, 64), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            }

            // Leap inertia is 0, so it only walks. Its 100 health is the highest among these
            // enemies.
            Initialize(pos, character, new Vector2(64, 64), 800f, 1300f, BASE_ATTACK_SPEED, 0f, 100, BASE_ATTACK_SPEED);
            // The launcher offset (0, 32) is half the 64-pixel body, and the launcher's first
            // timing argument is BASE_ATTACK_SPEED.
            AddAttachment(new Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500f, 1000f, new Vector2(0, 32), 0f, projectileImg, Vector2.Zero));
        }
    }
}
