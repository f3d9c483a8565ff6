/*
 * Defines a consumable whose activation runs the base item activation, turns on the player's haste
 * with an argument of 10000 and queues a sound that is loaded once at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Renderer;
using PlayerData;

namespace Items
{
    class HastePotion : ItemBase
    {
        SoundEffect m_sound;
        public HastePotion()
            : base(SpriteManager.GetSprite("images/fullspritesheet",
            new Rectangle(990,176,34,21),new Vector2(),DepthConsts.HUD_ITEM_DEPTH))
        {
            m_sound = SoundManager.GetSoundEffect("sounds/haste");
        }

        public override void Activate(Player p)
        {
            base.Activate(p);
            p.ActivateHaste(10000);
            SoundManager.AddSoundToPlay(m_sound, 1, 0, 0);
        }
    }
}
