/*
 * Builds a 32-pixel walking enemy with no leap and three ProjectileLauncher attachments. All three
 * share one projectile image and the same 700, 600 and 1000 arguments.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Collisions;

using Renderer;

using PlayerData;

using Physics;

using MathTools;

namespace Enemies
{
    public class RoboShooter : SteadyMover
    {
        public RoboShooter(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 15, 0);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(704, 992, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

            Initialize(pos, character, new Vector2(32, 32), 900f, 700f, BASE_ATTACK_SPEED, 0f, 60, BASE_ATTACK_SPEED);

            SpriteImage projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            AddAttachment(new Attachabales.ProjectileLauncher(this, 700, 600f, 1000f, new Vector2(0, 16), 0, projectileImg, Vector2.Zero));
            // The side launchers sit 14 pixels left and right of the middle one. They get -π/4 and
            // π/4 in the argument where the middle launcher gets 0.
            AddAttachment(new Attachabales.ProjectileLauncher(this, 700, 600f, 1000f, new Vector2(-14, 16), (float)-Math.PI / 4, projectileImg, Vector2.Zero));
            AddAttachment(new Attachabales.ProjectileLauncher(this, 700, 600f, 1000f, new Vector2(14, 16), (float)Math.PI / 4, projectileImg, Vector2.Zero));
        }
    }
}
