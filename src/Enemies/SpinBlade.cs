/*
 * SpinBlade enemy: a 32 by 32 sprite initialized with the number 15 instead of a size vector,
 * after which the first physical block's BounceFriction and GroundDrag are both set to 0.01.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class SpinBlade : Enemies.SteadyMover
    {
        public SpinBlade(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 15, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(591, 992, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            Initialize(pos, spr, 15, 1500, 1000, 2000, 0, 30, BASE_ATTACK_SPEED);
            m_lBlock[0].BounceFriction = 0.01f;
            m_lBlock[0].GroundDrag = 0.01f;
        }
    }
}
