/*
 * Goblin enemy: PHYSICAL 20 with a second value of 0, a 48 by 43 sprite region with origin (0,
 * 1.5), and a smaller 34 by 32 vector passed to Initialize.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Goblin : Enemies.SteadyMover
    {
        public Goblin(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(288, 980, 48, 43), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0,1.5f);
            Initialize(pos, spr,new Vector2(34,32), 1400, 1000, BASE_ATTACK_SPEED, 0, 50, BASE_ATTACK_SPEED);
        }
    }
}
