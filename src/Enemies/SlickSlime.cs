/*
 * Builds a slime whose 45 by 52 sprite sits on a 32-pixel box. Its element picks its damage mix
 * and sprite, and its body gets a GroundDrag of 0.5.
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
    public class SlickSlime : SteadyMover
    {
        public SlickSlime(Vector2 pos, AttackProperties element)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 10, 0);
            // An elemental slime keeps only 5 physical damage and adds 13 of its element with
            // defence 10. FIRE therefore deals 5 + 13 = 18, against 10 for the plain slime.
            if (element != AttackProperties.PHYSICAL)
            {
                m_properties.SetProperty(AttackProperties.PHYSICAL, 5, 0);
                m_properties.SetProperty(element, 13, 10);
            }

            RenderSprite character;
            // This chain tests ICE before FIRE, which is harmless because the cases exclude each
            // other. Any other element uses the last branch's sprite.
            if (element == AttackProperties.ICE)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(561, 811, 45, 52), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }
            else if (element == AttackProperties.FIRE)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(615, 811, 45, 52), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }
            else if (element == AttackProperties.POISON)
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(842, 972, 45, 52), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }
            else
            {
                character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(616, 874, 45, 52), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            }

            character.Origin = new Vector2(0, 5);

            Initialize(pos, character, new Vector2(32, 32), 2000f, 1000f, BASE_ATTACK_SPEED, 0f, 30, BASE_ATTACK_SPEED);

            // Set after Initialize because m_lBlock[0] only exists once Initialize has added the
            // body.
            m_lBlock[0].GroundDrag = 0.5f;
        }
    }
}
