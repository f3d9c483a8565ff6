/*
 * Defines HUD inventory items that draw a sprite with a count label, and one potion built on them.
 * ItemBase rebuilds the label whenever Count is set. Activate decrements Count unless it equals
 * 999, and a count of 999 also hides the label in Draw. ElementalPotion consumes one potion
 * through the base Activate, gives the player elemental immunity for 5 * 1000, and queues its
 * sound.
 */
namespace Items
{
    public abstract class ItemBase
    {
        protected Renderer.RenderSprite m_spr;
        string countText;

        public ItemBase(Renderer.RenderSprite spr)
        {
            m_spr = spr;

            // Matches the label that the setter would build for the initial count of zero.
            countText = "x0";
        }

        private int m_iCount;
        public int Count
        {
            get { return m_iCount; }
            set
            {
                // Rebuilding the text here keeps Draw from formatting strings each frame. The
                // label only goes stale if m_iCount changes without going through this setter.
                m_iCount = value;
                countText = "x" + m_iCount;
            }
        }

        public virtual void Activate(PlayerData.Player p)
        {
            if (Count != 999)
                Count--;
        }

        public Microsoft.Xna.Framework.Vector2 Position
        {
            get { return m_spr.Position; }
            set { m_spr.Position = value; }
        }

        public void Draw(TimeTracker gameTime, bool outlined)
        {
            m_spr.Draw(gameTime);
            if (Count != 999)
            {
                // The two label styles differ in font, colour and vertical offset (-17 versus
                // -25). Both shift the label 18 pixels right and use the sprite's depth.
                if (outlined)
                {
                    //Draw the Text
                    Renderer.SceneRenderer.DrawString(Renderer.fonts.eightBitWarzOutline, countText, m_spr.Position + new Microsoft.Xna.Framework.Vector2(18, -17), Microsoft.Xna.Framework.Color.White, m_spr.Depth);

                }
                else
                {
                    //Draw the Text
                    Renderer.SceneRenderer.DrawString(Renderer.fonts.eightBitWarz, countText, m_spr.Position + new Microsoft.Xna.Framework.Vector2(18, -25), Microsoft.Xna.Framework.Color.Black, m_spr.Depth);
                }
            }
        }
    }

    class ElementalPotion : ItemBase
    {
        private Microsoft.Xna.Framework.Audio.SoundEffect m_sound;

        public ElementalPotion()
            : base(Renderer.SpriteManager.GetSprite("images/fullspritesheet", new Microsoft.Xna.Framework.Rectangle(994, 141, 30, 30), new Microsoft.Xna.Framework.Vector2(0, 0), DepthConsts.HUD_ITEM_DEPTH))
        {
            m_sound = SoundManager.GetSoundEffect("sounds/potion");
        }

        public override void Activate(PlayerData.Player p)
        {
            // The base call consumes one potion before the immunity is applied.
            base.Activate(p);
            p.CreateElementalImmunity(5 * 1000);

            SoundManager.AddSoundToPlay(m_sound, 1, 0, 0);
        }
    }
}
