/*
 * Enemy ringed by eight ProjectileLaunchers that share every argument except the angle. The angles
 * step by PI/4 from -3PI/4 to PI, so each multiple of 45 degrees in a full turn is used once:
 * -135, -90, -45, 0, 45, 90, 135 and 180. None of them has Timer set after construction, unlike
 * the staggered launchers in Eyeball.
 */
using System;
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class EightShot : Enemies.SteadyMover
    {
        public EightShot(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(91, 813, 56, 56), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            // The 56 by 56 sprite region is larger than the 40 by 40 vector given to Initialize.
            Initialize(pos,spr,new Vector2(40,40),400,400,2000,0,80,BASE_ATTACK_SPEED);
            SpriteImage img = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, 0, img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, -(float)(Math.PI/4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, (float)(Math.PI / 4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, (float)(Math.PI / 2), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, -(float)(Math.PI / 2), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, -3 * (float)(Math.PI / 4), img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, (float)Math.PI, img, Vector2.Zero));
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 500, 500, 800, Vector2.Zero, 3 * (float)(Math.PI / 4), img, Vector2.Zero));
        }
    }
}
