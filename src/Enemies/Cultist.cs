/*
 * Cultist enemy: sets PHYSICAL and VAMPIRE each to 20 with a second value of 0, uses a 60 by 63
 * sprite region with origin (0, -1.5), and passes a 60 by 60 vector to Initialize.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Cultist : Enemies.SteadyMover
    {
        public Cultist(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);
            m_properties.SetProperty(PlayerData.AttackProperties.VAMPIRE, 20, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0,811,60,63), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0,-1.5f);
            Initialize(pos, spr, new Vector2(60,60), 1600, 1000, 2000, 0, 100, BASE_ATTACK_SPEED);
        }
    }
}
