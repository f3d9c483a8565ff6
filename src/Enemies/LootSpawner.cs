/*
 * Shows a loot drop as a coin icon with its count and a column of item names above it, with all of
 * them fading out together. A caller reuses instances: a spawner is free while InUse is false,
 * Initialize claims it, AddItem appends rows, and Update advances the fade until it marks itself
 * complete. Item icons are separate particles with the same lifetime, so they fade on their own.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Graphics;
using Weapons;

namespace Enemies
{
    /// <summary>
    /// Pooled drop display: one coin icon with the coin count, plus any number of item labels
    /// stacked above it, all fading together over LIVE_TIME.
    /// </summary>
    public class LootSpawner
    {
        const string COIN_IMG = "images/fullspritesheet";
        const int LIVE_TIME = 1500;
        const float TEXT_SPACE = 40f;

        int m_iCoinsToGive;
        RenderSprite m_coinSprite;

        PlayerData.Player m_target;
        bool m_bComplete;
        string m_coinText;
        int m_iTimer;
        List<string> m_itemText;
        List<Color> m_textColor;


        public LootSpawner()
        {
            // Starts complete so a freshly built spawner counts as free.
            m_bComplete = true;
            m_coinSprite = SpriteManager.GetSprite(COIN_IMG, new Rectangle(965, 68, 16, 16), Vector2.Zero, DepthConsts.LOOT_DEPTH);
            m_coinText = "";
            m_itemText = new List<string>(5);
            m_textColor = new List<Color>(5);
        }

        public void Initialize(int numCoins, PlayerData.Player target, Vector2 source)
        {
            m_iTimer = 0;
            m_itemText.Clear();
            m_textColor.Clear();
            m_target = target;
            m_bComplete = false;
            // The coin is placed 50 units above the drop source; all rows are positioned relative
            // to it.
            m_coinSprite.Position = source - new Vector2(0, 50);
            m_coinSprite.Alpha = 1.0f;
            m_coinText = numCoins.ToString();
            m_iCoinsToGive = numCoins;
        }

        public void AddItem( SpriteImage img, string itemText, bool isMagic )
        {
            AnimateParticle a = ParticleManager.GetParticle();
            // Scales the larger side of the image to 30. For example, a 60×40 image gives a scale
            // of 0.5.
            float scale = 30.0f / img.Width;
            if( img.Height > img.Width )
                scale = 30.0f / img.Height;
            
            // Uses the item count before the add, so the first icon sits 40 above the coin and the
            // second 80 above, which matches the text rows in Draw at index i + 1.
            a.Initialize(img,
                         m_coinSprite.Position - new Vector2(0, TEXT_SPACE * (1 + m_itemText.Count)),
                         m_coinSprite.Depth,
                         LIVE_TIME,
                         Vector2.Zero,
                         true,
                         Color.White,
                         Color.White,
                         img.Width * scale,
                         img.Width * scale,
                         false,
                         Vector2.Zero
                        );

            m_itemText.Add(itemText);
            if (isMagic)
                m_textColor.Add(Color.Lime);
            else
                m_textColor.Add(Color.White);
        }

        public void AddItem(Weapons.PlayerWeapon w, bool isMagic)
        {
            AddItem(w.GetSprite().GetSpriteImage(), w.GetName(), isMagic);
        }

        public void AddItem(Weapons.PlayerArmor a, bool isMagic)
        {
            AddItem(a.GetSprite().GetSpriteImage(), a.GetName(), isMagic);
        }

        public void Update(TimeTracker gameTime)
        {

            m_iTimer += gameTime.ElapsedMilli;
            float perCentDone = Math.Min(1.0f, m_iTimer / (float)LIVE_TIME);
            // Quadratic ease that fades slowly at first. At 750 ms p is 0.5 and alpha is 0.75; at
            // 1500 ms alpha reaches 0 and the spawner completes.
            m_coinSprite.Alpha = 1.0f - perCentDone * perCentDone;

            if (m_coinSprite.Alpha <= 0)
            {
                m_coinSprite.Alpha = 0;
                m_bComplete = true;
            }
        }

        public void Draw(TimeTracker gameTime, int spawnID)
        {
            m_coinSprite.Draw(gameTime);
            Color c = Color.White;
            c.A = (byte)(m_coinSprite.Alpha * 255);
            // spawnID / 100 is integer division, so IDs from 0 to 99 add nothing and 250 adds 2 to
            // the text depth.
            SceneRenderer.DrawString(fonts.Calibri12, m_coinText, m_coinSprite.Position + new Vector2(10, -10), c, DepthConsts.LOOT_DEPTH_TEXT + spawnID / 100);
            for (int i = 0; i < m_itemText.Count; i++)
            {
                c = m_textColor[i];
                c.A = (byte)(m_coinSprite.Alpha * 255);
                SceneRenderer.DrawString(fonts.Calibri12, m_itemText[i], m_coinSprite.Position + new Vector2(10, -10 - TEXT_SPACE * (i + 1)), c, DepthConsts.LOOT_DEPTH_TEXT + spawnID / 100);
            }
        }

        /// <summary>
        /// True from Initialize until the fade reaches zero.
        /// </summary>
        public bool InUse()
        {
            return !m_bComplete;
        }
    }
}
