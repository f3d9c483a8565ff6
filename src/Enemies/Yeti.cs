/*
 * Yeti enemy: PHYSICAL set to 10 and 0 plus ICE set to 50 and 50, an 87 by 77 sprite region with
 * origin (-0.5, 0), and a smaller 70 by 67 vector given to Initialize.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Yeti : Enemies.SteadyMover
    {
        public Yeti(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL,10,0);
            m_properties.SetProperty(PlayerData.AttackProperties.ICE,50,50);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet",new Rectangle(394,946,87,77),Vector2.Zero,DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(-0.5f,0);
            Initialize(pos,spr,new Vector2(70,67),1300,1000,BASE_ATTACK_SPEED,0,150,BASE_ATTACK_SPEED);
        }
    }
}
