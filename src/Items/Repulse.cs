/*
 * An inventory item that calls the player's ActivateRepulse with 3000 and plays the repulse sound,
 * drawn with the sprite region ApplyLoot uses for "Repulse Potion".
 */
using PlayerData;
using Renderer;
using Microsoft.Xna.Framework;

namespace Items
{
    class Repulse : ItemBase
    {
        Microsoft.Xna.Framework.Audio.SoundEffect m_sound;
        public Repulse() : base(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(990, 205, 34, 38), new Vector2(0f, 0f), DepthConsts.HUD_ITEM_DEPTH))
        {
            m_sound = SoundManager.GetSoundEffect("sounds/repulse");
        }
        public override void Activate(Player p)
        {
            // The base activation runs before repulse starts.
            base.Activate(p);
            p.ActivateRepulse(3000);
            SoundManager.AddSoundToPlay(m_sound, 1.0f, 0.0f, 0);
        }
    }
}
