/*
 * Builds an enemy that moves steadily and deals physical damage. It carries a ring of projectile
 * launchers, each fixed at its own angle around the body. Their timers are staggered by angle, so
 * the shots sweep around the enemy instead of all firing at once.
 */
using Microsoft.Xna.Framework;
using Renderer;
using Enemies.Attachabales;

namespace Enemies
{
    public class Goddess : SteadyMover
    {
        public Goddess(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 10, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet",
                new Rectangle(436, 818, 37, 35), new Vector2(), DepthConsts.ENEMY_DEPTH);

            spr.Origin = new Vector2(0, 1);

            Initialize(pos, spr, new Vector2(33, 33), 1000f, 500f,
                BASE_ATTACK_SPEED, 0f, 120, 1);
            
            for (float angle = 0; angle < 2 * System.Math.PI; angle += (float)System.Math.PI * .1f)
            {
                FixedAngleProjectileLauncher launcher = new FixedAngleProjectileLauncher(this, 1, 300, 800, new Vector2(), angle,
                    SpriteManager.GetImage("images/fullspritesheet",
                    new Rectangle(410, 270, 35, 35)), new Vector2());
                // The start delay rises with the angle across 0 to 1000. An angle of π gives 0.5 ×
                // 1000 = 500, and a zero angle starts at 0.
                launcher.Timer = (int)((angle / (2 * System.Math.PI)) * 1000);
                AddAttachment(launcher);
            }
        }
    }
}
