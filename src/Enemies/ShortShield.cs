/*
 * Enemy carrying four SpinShield attachments, two with a first argument of -10 and two with 10.
 * Each shield gets its own sprite drawn at PROJECTILE_DEPTH rather than ENEMY_DEPTH. Within each
 * sign group, one shield takes 0 and 30 and the other takes 15 degrees, converted to radians with
 * PI/180, and 60. The 15-degree value always has the opposite sign to the first argument: -10
 * pairs with +15 and 10 with -15.
 */
using System;
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class ShortShield : Enemies.SteadyMover
    {
        /// <summary>
        /// Body ringed by four spinning shields that share the same damage wait of 400.
        /// </summary>
        public ShortShield(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 15, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(29, 992, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            Initialize(pos, spr, new Vector2(32, 32), 2200, 600, 2000, 0, 80, BASE_ATTACK_SPEED);
            RenderSprite sprShield = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(633, 223, 40, 40), Vector2.Zero, DepthConsts.PROJECTILE_DEPTH);
            AddAttachment(new Enemies.Attachabales.SpinShield(this, sprShield, -10, 0, 30, 400));
            // A new sprite is fetched for each shield rather than passing the same sprShield
            // object again.
            sprShield = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(633, 223, 40, 40), Vector2.Zero, DepthConsts.PROJECTILE_DEPTH);
            AddAttachment(new Enemies.Attachabales.SpinShield(this, sprShield, -10, 15*(float)(Math.PI/180), 60, 400));
            sprShield = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(633, 223, 40, 40), Vector2.Zero, DepthConsts.PROJECTILE_DEPTH);
            AddAttachment(new Enemies.Attachabales.SpinShield(this, sprShield, 10, 0, 30, 400));
            sprShield = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(633, 223, 40, 40), Vector2.Zero, DepthConsts.PROJECTILE_DEPTH);
            AddAttachment(new Enemies.Attachabales.SpinShield(this, sprShield, 10, -15*(float)(Math.PI/180), 60, 400));
        }
    }
}
