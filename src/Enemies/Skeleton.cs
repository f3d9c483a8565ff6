/*
 * Builds a 32-pixel melee enemy whose element sets its damage mix and sprite. Movement, contact
 * damage and death are left to SteadyMover.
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
    public class Skeleton : SteadyMover
    {
        public Skeleton(Vector2 pos, AttackProperties element)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 15, 0);
            // An elemental skeleton swaps 5 of its 15 physical damage for an element entry with
            // damage 10 and defence 10. For example, FIRE gives 10 physical plus 10 fire.
            if (element != AttackProperties.PHYSICAL)
            {
                m_properties.SetProperty(AttackProperties.PHYSICAL, 10, 0);
                m_properties.SetProperty(element, 10, 10);
            }

            RenderSprite character;
            // Only FIRE, ICE and POISON have their own sprite; every other element uses the last
            // branch's sprite.
            if (element == AttackProperties.FIRE)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(631, 541, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }
            else if (element == AttackProperties.ICE)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(548, 541, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }
            else if (element == AttackProperties.POISON)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(587, 541, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }
            else
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(806, 992, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }

            // Its walk speed of 2500 is second only to Bull's, and it has no leap.
            Initialize(pos, character, new Vector2(32, 32), 2500f, 2000f, BASE_ATTACK_SPEED, 0f, 30, BASE_ATTACK_SPEED);
        }
    }
}
