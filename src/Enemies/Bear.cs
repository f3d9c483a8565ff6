/*
 * Bear enemy: sets the PHYSICAL property to 50 with a second value of 0, takes a 54 by 62 sprite
 * region with origin (0, 3), and passes a smaller 44 by 56 vector to Initialize.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Bear : Enemies.SteadyMover
    {
        public Bear(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 50, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(377,807,54,62), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0,3);
            Initialize(pos,spr,new Vector2(44,56),1400,1000,2000,0,120,BASE_ATTACK_SPEED);
        }
    }
}
