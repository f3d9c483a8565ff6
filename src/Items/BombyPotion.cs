/*
 * An inventory item that triggers the player's bomb and plays an explosion sound, drawn with the
 * sprite region ApplyLoot uses for "Shrapnel Bomb".
 */
using PlayerData;
using Renderer;
using Microsoft.Xna.Framework;

namespace Items
{
    class BombyPotion : ItemBase
    {
        Microsoft.Xna.Framework.Audio.SoundEffect m_sound;
        public BombyPotion() : 
            base(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(994, 253, 30, 32), new Vector2(0f, 0f), DepthConsts.HUD_ITEM_DEPTH))
        {
            m_sound = SoundManager.GetSoundEffect("sounds/explode");
        }
        public override void Activate(Player p)
        {
            // The base activation runs before the bomb starts.
            base.Activate(p);
            p.ActivateBomb();
            SoundManager.AddSoundToPlay(m_sound, 1.0f, 0.0f, 0);
        }
    }
}
