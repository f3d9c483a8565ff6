/*
 * Builds a stacked bar that shows how an item's combined attack and defence values split across
 * five attack properties, plus optional number labels. The constructor sums attack and defence for
 * each property. It then cuts a slice of a spritesheet column for physical and for each positive
 * property, sizes the slice by that property's share of the total, and stacks the slices using
 * origins offset by the height already placed. All sprites share one position, set by SetPosition.
 * Draw renders the slices and, when asked, one label per slice in a matching colour.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Graphics;

namespace Weapons
{
    class ItemPropVisualizer
    {
        List<RenderSprite> m_sprites;
        List<string> m_text;
        List<Color> m_color;

        public ItemPropVisualizer(PlayerData.ObjectProperties p)
        {
            // Top-left of the first 60-unit-wide source column in the spritesheet; the column for
            // index k lies k*(60+4) units further right.
            int imgX = 402, imgY = 126;
            float barSize = 60;
            int spacing = 4;

            float physical = p.GetAttackProperty(PlayerData.AttackProperties.PHYSICAL) +
                p.GetDefenseProperty(PlayerData.AttackProperties.PHYSICAL);

            float fire = p.GetAttackProperty(PlayerData.AttackProperties.FIRE) +
                p.GetDefenseProperty(PlayerData.AttackProperties.FIRE);

            float ice = p.GetAttackProperty(PlayerData.AttackProperties.ICE) +
                p.GetDefenseProperty(PlayerData.AttackProperties.ICE);

            float poison = p.GetAttackProperty(PlayerData.AttackProperties.POISON) +
                p.GetDefenseProperty(PlayerData.AttackProperties.POISON);

            float vamp = p.GetAttackProperty(PlayerData.AttackProperties.VAMPIRE) +
                p.GetDefenseProperty(PlayerData.AttackProperties.VAMPIRE);

            // Each property's slice height is 60 times its value over this total, so the visible
            // slices together span about the full bar.
            float total = physical + fire + ice + poison + vamp;

            int yOffset = 0;

            m_sprites = new List<RenderSprite>();
            m_text = new List<string>();
            m_color = new List<Color>();

            // Physical is always added, even at zero, and is cut from the bottom of column 0. With
            // physical 30 of a total 40 the share is 0.75, so the rectangle starts at y
            // 126+60*0.25=141 and is (int)45+1=46 high.
            m_sprites.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(imgX, (int)(imgY + barSize * (1 - physical / total)),
                (int)barSize, (int)(barSize * (physical / total)) + 1), Vector2.Zero, 100.95f));
            // The origin offset depends on how much of the column was cut away; later slices add
            // yOffset to it so each one sits past the slices before it.
            m_sprites.Last().Origin = new Vector2(0, -barSize * (1 - physical / total) / 2);

            // yOffset tracks the height already stacked; the -1 balances the extra unit added to
            // the physical slice's height.
            yOffset += (int)m_sprites.Last().SurfaceScale.Y - 1;
            m_text.Add(((int)physical).ToString());
            m_color.Add(Color.White);

            // The other properties get a slice and a label only when positive. Fire uses column 2,
            // ice column 1, poison column 3 and vampire column 4, so list order differs from
            // column order.
            if (fire > 0)
            {
                // Subtracting yOffset from the source top moves the cut up by the height already
                // stacked, and each property gets its own depth between 100.95 and 100.99.
                m_sprites.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(imgX + 2 * ((int)barSize + spacing), (int)(imgY - yOffset + barSize * (1 - fire / total)),
                (int)barSize, (int)(barSize * (fire / total))), Vector2.Zero, 100.96f));
                m_sprites.Last().Origin = new Vector2(0, -barSize * (1 - fire / total) / 2 + yOffset);
                yOffset += (int)m_sprites.Last().SurfaceScale.Y;
                m_text.Add(((int)fire).ToString());
                m_color.Add(Color.Red);
            }

            if (ice > 0)
            {
                m_sprites.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(imgX + ((int)barSize + spacing), (int)(imgY - yOffset + barSize * (1 - ice / total)),
                (int)barSize, (int)(barSize * (ice / total))), Vector2.Zero, 100.97f));
                m_sprites.Last().Origin = new Vector2(0, -barSize * (1 - ice / total) / 2 + yOffset);
                yOffset += (int)m_sprites.Last().SurfaceScale.Y;
                m_text.Add(((int)ice).ToString());
                m_color.Add(Color.Cyan);
            }

            if (poison > 0)
            {
                m_sprites.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(imgX + 3 * ((int)barSize + spacing), (int)(imgY - yOffset + barSize * (1 - poison / total)),
                (int)barSize, (int)(barSize * (poison / total))), Vector2.Zero, 100.98f));
                m_sprites.Last().Origin = new Vector2(0, -barSize * (1 - poison / total) / 2 + yOffset);
                yOffset += (int)m_sprites.Last().SurfaceScale.Y;
                m_text.Add(((int)poison).ToString());
                m_color.Add(Color.LimeGreen);
            }

            if (vamp > 0)
            {
                m_sprites.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(imgX + 4 * ((int)barSize + spacing), (int)(imgY - yOffset + barSize * (1 - vamp / total)),
                (int)barSize, (int)(barSize * (vamp / total))), Vector2.Zero, 100.99f));
                m_sprites.Last().Origin = new Vector2(0, -barSize * (1 - vamp / total) / 2 + yOffset);
                yOffset += (int)m_sprites.Last().SurfaceScale.Y;
                m_text.Add(((int)vamp).ToString());
                m_color.Add(Color.Purple);
            }
        }

        /// <summary>
        /// Labels are laid out in a grid relative to the first sprite: i/2 picks a column, 50 units
        /// apart, and i%2 picks a row, 23 units apart. Each label uses the colour stored at the
        /// same index and the first sprite's depth.
        /// </summary>
        public void Draw(TimeTracker gameTime, bool drawText)
        {
            foreach (RenderSprite r in m_sprites)
            {
                r.Draw(gameTime);
            }

            if (drawText)
            {
                for (int i = 0; i < m_text.Count; i++)
                {
                    SceneRenderer.DrawString(fonts.OldFont, m_text[i], m_sprites[0].Position + new Vector2(30 + 50 * (i / 2), -30 + (i % 2) * 23), m_color[i], m_sprites[0].Depth);
                }
            }
        }

        /// <summary>
        /// Write-only; applies the same alpha to every slice.
        /// </summary>
        public float Alpha
        {
            set
            {
                foreach (RenderSprite r in m_sprites)
                {
                    r.Alpha = value;
                }
            }
        }

        /// <summary>
        /// Every slice gets the same position; their different origins are what separate them
        /// vertically.
        /// </summary>
        public void SetPosition(Vector2 v)
        {
            foreach (RenderSprite r in m_sprites)
            {
                r.Position = v;
            }
        }

        /// <summary>
        /// Number of slices and labels built, from 1 (physical only) up to 5.
        /// </summary>
        public int TextCount()
        {
            return m_text.Count;
        }
    }
}
