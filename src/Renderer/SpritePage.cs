using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// One texture page under its image name: a PNG loaded once by SpriteManager, or a texture
    /// the game made itself and registered with SpriteManager.SetSpecialPage.
    /// </summary>
    public class SpritePage
    {
        private string m_strName;
        private Texture2D m_texture;

        public SpritePage(string name, Texture2D texture)
        {
            m_strName = name;
            m_texture = texture;
        }

        /// <summary>
        /// The name the page was asked for by, such as "images/fullspritesheet"; handing it to
        /// SpriteManager.GetSprite gives the same page again.
        /// </summary>
        public string Name
        {
            get { return m_strName; }
        }

        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }
    }
}
