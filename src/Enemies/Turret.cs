/*
 * Builds a 32-pixel enemy that barely moves, with a move speed of 100. It fires from a single
 * ProjectileLauncher at zero offset, using the same projectile image as RoboShooter and the
 * default Cyclops.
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
    public class Turret : SteadyMover
    {
        public Turret(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 10, 0);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(152, 828, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

            Initialize(pos, character, new Vector2(32, 32), 100f, 600f, BASE_ATTACK_SPEED, 0f, 50, BASE_ATTACK_SPEED);
            AddAttachment(new Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 700f, 1000f, Vector2.Zero, 0, SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35)), Vector2.Zero));
        }
    }
}
