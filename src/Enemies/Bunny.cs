using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Collisions;

using Renderer;

using PlayerData;

using Physics;

namespace Enemies
{
    /// <summary>
    /// Leaps like Boar, Bull and Frog. Its leap inertia of 60000 is applied once every
    /// BASE_ATTACK_SPEED ms.
    /// </summary>
    public class Bunny : SteadyMover
    {
        public Bunny(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 13, 0);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(972, 985, 49, 36), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            // The origin shifts the sprite half a unit down to center it on the 29x29 box.
            character.Origin = new Vector2(0, 0.5f);

            Initialize(pos, character, new Vector2(29, 29), 500f, 300f, BASE_ATTACK_SPEED, 60000f, 50, BASE_ATTACK_SPEED);
        }
    }
}
