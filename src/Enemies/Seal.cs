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
    /// Adds an ICE entry with 0 damage and a defence of 10 on top of the physical hit.
    /// </summary>
    public class Seal : SteadyMover
    {
        public Seal(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 13, 0);
            m_properties.SetProperty(AttackProperties.ICE, 0, 10);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(653, 982, 48, 42), Vector2.Zero, DepthConsts.ENEMY_DEPTH);

            character.Origin = new Vector2(0, 6.5f);

            Initialize(pos, character, new Vector2(32, 25), 700f, 1200f, BASE_ATTACK_SPEED, 0f, 30, BASE_ATTACK_SPEED);

            // Lower ground drag makes it slide further after each impulse.
            m_lBlock[0].GroundDrag = 0.5f;
        }
    }
}
