using Microsoft.Xna.Framework;

namespace Renderer
{
    /// <summary>
    /// One rectangle of a texture page. SpriteManager hands out a new one for every request, so a
    /// caller may change its Width or Height (the health bar crops its image that way) without
    /// touching any other sprite.
    /// </summary>
    public class SpriteImage
    {
        private SpritePage m_page;
        private int m_iX;
        private int m_iY;
        private float m_fWidth;
        private float m_fHeight;

        public SpriteImage(SpritePage page, Rectangle rect)
        {
            m_page = page;
            m_iX = rect.X;
            m_iY = rect.Y;
            m_fWidth = rect.Width;
            m_fHeight = rect.Height;
        }

        /// <summary>
        /// Width of the rectangle in texels. Setting it crops the image from the right; the
        /// drawn size (RenderSprite.SurfaceScale) is not changed by it.
        /// </summary>
        public float Width
        {
            get { return m_fWidth; }
            set { m_fWidth = value; }
        }

        /// <summary>
        /// Height of the rectangle in texels; setting it crops the image from the bottom.
        /// </summary>
        public float Height
        {
            get { return m_fHeight; }
            set { m_fHeight = value; }
        }

        /// <summary>
        /// The rectangle on the page, in texels, with Width and Height cut to whole texels.
        /// </summary>
        public Rectangle GetPageRect()
        {
            return new Rectangle(m_iX, m_iY, (int)m_fWidth, (int)m_fHeight);
        }

        public SpritePage GetSpritePage()
        {
            return m_page;
        }
    }
}
