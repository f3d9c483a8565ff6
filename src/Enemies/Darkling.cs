/*
 * Darkling enemy: PHYSICAL 20 and VAMPIRE 10, both with a second value of 0, and a 42 by 42 sprite
 * region matched by the 42 by 42 vector passed to Initialize.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Darkling : Enemies.SteadyMover
    {
        public Darkling(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);
            m_properties.SetProperty(PlayerData.AttackProperties.VAMPIRE, 10, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(64,982,42,42), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            Initialize(pos,spr,new Vector2(42,42),2400,1500,2000,0,65,BASE_ATTACK_SPEED);
        }
    }
}
