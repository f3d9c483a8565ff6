/*
 * Enemy with ten ProjectileLaunchers in two fans of five that all share 750, 500 and 1000 and
 * differ only in their sixth argument, the angle. One fan takes negative angles and the other the
 * same values made positive: PI/4, 3PI/8, PI/2, 5PI/8 and 3PI/4, which is 45 to 135 degrees in
 * 22.5-degree steps. No launcher gets 0 or PI, which sets it apart from EightShot's full ring.
 */
using System;
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class SideShooter : Enemies.SteadyMover
    {
        public SideShooter(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 30, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(327, 825, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            Initialize(pos, spr, new Vector2(32,32), 900, 1000, BASE_ATTACK_SPEED, 0, 90,BASE_ATTACK_SPEED);
            SpriteImage img = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, -(float)(Math.PI / 4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, -(float)(Math.PI / 2), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, -3*(float)(Math.PI / 4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, -5*(float)(Math.PI/8), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, -3*(float)(Math.PI/8), img, Vector2.Zero));
            // Each positive angle mirrors one negative angle above, so changing one side means
            // changing its twin.
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, (float)(Math.PI / 4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, (float)(Math.PI / 2), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, 3 * (float)(Math.PI / 4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, 5 * (float)(Math.PI / 8), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 750, 500, 1000, Vector2.Zero, 3 * (float)(Math.PI / 8), img, Vector2.Zero));
        }
    }
}
