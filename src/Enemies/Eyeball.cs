/*
 * Eyeball enemy with five ProjectileLaunchers built with identical arguments: BASE_ATTACK_SPEED
 * first, 500 and 700 next, offset vector (0, 27) and a sixth argument of 0. The only thing that
 * differs between them is the Timer set after each one is built.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    /// <summary>
    /// Walking shooter whose five launchers share one timing but start offset.
    /// </summary>
    public class Eyeball : Enemies.SteadyMover
    {
        public Eyeball(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 10, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(338, 970, 54, 54), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0, 0);
            Initialize(pos, spr, new Vector2(54, 54), 700, 1000, BASE_ATTACK_SPEED, 0, 100,BASE_ATTACK_SPEED);
            SpriteImage projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            Enemies.Attachabales.ProjectileLauncher launcher = new Enemies.Attachabales.ProjectileLauncher(this,BASE_ATTACK_SPEED,500,700, new Vector2(0,27),0,projectileImg, Vector2.Zero);
            AddAttachment(launcher);
            launcher = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, projectileImg, Vector2.Zero);
            // The first launcher keeps its constructor Timer, and the others get 100, 200, 300 and
            // 400, a step of 100 each; adding a launcher means carrying the step on.
            launcher.Timer = 100;
            AddAttachment(launcher);
            launcher = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, projectileImg, Vector2.Zero);
            launcher.Timer = 200;
            AddAttachment(launcher);
            launcher = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, projectileImg, Vector2.Zero);
            launcher.Timer = 300;
            AddAttachment(launcher);
            launcher = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, projectileImg, Vector2.Zero);
            launcher.Timer = 400;
            AddAttachment(launcher);
        }
    }
}
