using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Scarab : Enemies.SteadyMover
    {
        /// <summary>
        /// Tiny round enemy (radius 8) with heavy contact damage and one rapid-fire launcher.
        /// </summary>
        public Scarab(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 50, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(296, 836, 16, 16), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            Initialize(pos,spr,8,2000,2000,BASE_ATTACK_SPEED,0,50,BASE_ATTACK_SPEED);
            SpriteImage img = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(410, 270, 35, 35));
            // A shoot time of 200 ms against the usual 500 to 2000 gives the fastest firing rate
            // of these enemies.
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this, 200, 900, 500, Vector2.Zero,0, img, Vector2.Zero));
        }
    }
}
