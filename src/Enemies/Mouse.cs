/*
 * Builds the smallest and weakest enemy here: a 10 by 20 body with 20 health and 10 physical
 * damage. It walks fast at speed 2000 and has no leap inertia.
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
    public class Mouse : SteadyMover
    {
        public Mouse(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 10, 0);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(625, 972, 22, 24), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

            character.Origin = new Vector2(0, 2.5f);

            Initialize(pos, character, new Vector2(10, 20), 2000f, 1000f, 2000, 0f, 20, BASE_ATTACK_SPEED);
        }
    }
}
