/*
 * Builds a 32-pixel box enemy with 15 physical damage and 60 health. SteadyMover makes it walk and
 * turn. Its leap inertia is 0, so it never leaps. It also carries two SpinShield attachments.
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
    public class BlockSwing : SteadyMover
    {
        public BlockSwing(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 15, 0);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(938, 992, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

            Initialize(pos, character, new Vector2(32, 32), 500f, 1000f, BASE_ATTACK_SPEED, 0f, 60, BASE_ATTACK_SPEED);

            RenderSprite image = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(675, 223, 40, 40), Vector2.Zero, DepthConsts.PROJECTILE_DEPTH);
            // The two shields get the same arguments except the fourth, which is 0 here and π
            // below. The last argument is 1000 * 2 / 5 = 400 in integer arithmetic.
            AddAttachment(new Attachabales.SpinShield(this, image, 4, 0, 200, BASE_ATTACK_SPEED * 2 / 5));

            image = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(675, 223, 40, 40), Vector2.Zero, DepthConsts.PROJECTILE_DEPTH);
            AddAttachment(new Attachabales.SpinShield(this, image, 4, (float)Math.PI, 200, BASE_ATTACK_SPEED * 2 / 5));
        }
    }
}
