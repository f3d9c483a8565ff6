using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Dollface : Enemies.SteadyMover
    {
        /// <summary>
        /// Small enemy with one launcher; the extra Vector2.Zero and true arguments select the
        /// launcher's longer constructor.
        /// </summary>
        public Dollface(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(109, 989, 32, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            Initialize(pos,spr,new Vector2(32,32),500,1000,2000,0,70,BASE_ATTACK_SPEED);
            SpriteImage img = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            // Fires straight at a speed of 900 and a range of 1000, from a 16-unit offset, half the
            // 32-unit body height.
            AddAttachment(new Enemies.Attachabales.ProjectileLauncher(this,BASE_ATTACK_SPEED,900,1000,new Vector2(0,16),0,img,Vector2.Zero,true));
        }
    }
}
