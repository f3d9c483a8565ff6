using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Frog : Enemies.SteadyMover
    {
        /// <summary>
        /// Poison melee enemy with a walk speed of 0, where others pass 100 to 8000, so it moves
        /// only by its leaps.
        /// </summary>
        public Frog(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 10, 0);
            m_properties.SetProperty(PlayerData.AttackProperties.POISON, 20, 30);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(200, 831, 22, 21), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0, -0.5f);
            // The 60000 leap inertia is zero for most enemies; Boar and Bull use larger values.
            Initialize(pos, spr,new Vector2(20,20),0,1500,400,60000,50,BASE_ATTACK_SPEED);
        }
    }
}
