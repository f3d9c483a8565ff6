using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    /// <summary>
    /// Stationary shooter whose five launchers share one timing but start offset.
    /// </summary>
    public class Eyeball : Enemies.SteadyMover
    {
        public Eyeball(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 10, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(338, 970, 54, 54), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = new Vector2(0, 0);
            Initialize(pos, spr, new Vector2(54, 54), 700, 1000, BASE_ATTACK_SPEED, 0, 100,BASE_ATTACK_SPEED);
            SpriteImage img1 = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            // Every launcher has the same settings and aim; only the starting Timer differs.
            Enemies.Attachabales.ProjectileLauncher temp = new Enemies.Attachabales.ProjectileLauncher(this,BASE_ATTACK_SPEED,500,700, new Vector2(0,27),0,img1, Vector2.Zero);
            AddAttachment(temp);
            temp = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, img1, Vector2.Zero);
            // Offsets of 0, 100, 200, 300 and 400 make the launchers fire one after another as a
            // burst of five rather than all at once.
            temp.Timer = 100;
            AddAttachment(temp);
            temp = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, img1, Vector2.Zero);
            temp.Timer = 200;
            AddAttachment(temp);
            temp = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, img1, Vector2.Zero);
            temp.Timer = 300;
            AddAttachment(temp);
            temp = new Enemies.Attachabales.ProjectileLauncher(this, BASE_ATTACK_SPEED, 500, 700, new Vector2(0, 27), 0, img1, Vector2.Zero);
            temp.Timer = 400;
            AddAttachment(temp);
        }
    }
}
