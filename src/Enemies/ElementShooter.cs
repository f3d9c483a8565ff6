/*
 * Elemental shooter whose element argument picks both the element property and one of three sprite
 * and projectile image pairs. ICE and FIRE each get their own pair, and any other element, POISON
 * included, shares the third. It then initializes a 34 by 49 body to match the sprite region and
 * attaches twenty launchers with randomized arguments.
 */
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;
using Physics;
using PlayerData;

namespace Enemies
{
    public class ElementShooter : Enemies.SteadyMover
    {
        /// <summary>
        /// The element picks both the damage and the sprite; poison hits for 30 and other elements
        /// for 8, with the same defence of 15.
        /// </summary>
        public ElementShooter(Vector2 pos, AttackProperties element)
        {
            // PHYSICAL is set to 3 on every variant alongside the chosen element.
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 3, 0);
            if (element == AttackProperties.POISON)
            {
                m_properties.SetProperty(element, 30, 15);
            }
            else
            {
                m_properties.SetProperty(element, 8, 15);
            }
            RenderSprite spr;
            SpriteImage projectileImg;
            // This branch is separate from the one above, so POISON takes the 30 value there but
            // the fallback sprites here.
            if (element == AttackProperties.ICE)
            {
                spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(252, 975, 34, 49), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(553, 228, 34, 34));
            }
            else if (element == AttackProperties.FIRE)
            {
                spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(520, 815, 34, 49), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(520, 229, 31, 31));
            }
            else
            {
                spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(480, 815, 34, 49), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
                projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(589, 225, 34, 34));
            }
            spr.Origin = new Vector2(0, 0);
            Initialize(pos, spr, new Vector2(34,49), 1350, 1000, BASE_ATTACK_SPEED, 0, 80, BASE_ATTACK_SPEED);
            // Ten passes add two launchers each, twenty in all. Each launcher draws its own values
            // from SceneRenderer.GetRand for its second and third arguments and for the sixth,
            // taken from -0.4 to 0.4, so no two are likely to match.
            for (int i = 0; i < 10; ++i)
            {
                Enemies.Attachabales.ProjectileLauncher launcher
                = new Enemies.Attachabales.ProjectileLauncher(this, 2000, SceneRenderer.GetRand(200,500), SceneRenderer.GetRand(50,300), new Vector2(0, 25), SceneRenderer.GetRand(-0.4f,0.4f), projectileImg, Vector2.Zero);
                // Only the first launcher of each pair has Timer set to BASE_ATTACK_SPEED, so ten
                // start with that Timer and ten with whatever their constructor leaves.
                launcher.Timer = BASE_ATTACK_SPEED;
                AddAttachment(launcher);
                launcher = new Enemies.Attachabales.ProjectileLauncher(this, 2000, SceneRenderer.GetRand(200, 500), SceneRenderer.GetRand(50, 300), new Vector2(0, 25), SceneRenderer.GetRand(-0.4f, 0.4f), projectileImg, Vector2.Zero);
                AddAttachment(launcher);
            }
        }
    }
}
