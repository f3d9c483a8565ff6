/*
 * Blob enemy: sets PHYSICAL to 20 with a second value of 0, takes a 55 by 36 sprite region with a
 * zero origin, and passes Initialize the same 55 by 36 vector.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Blob : Enemies.SteadyMover
    {
        public Blob(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(195, 988, 55, 36), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0, 0);
            Initialize(pos, spr, new Vector2(55,36), 1000, 1000, BASE_ATTACK_SPEED, 0, 65, BASE_ATTACK_SPEED);
        }
    }
}
