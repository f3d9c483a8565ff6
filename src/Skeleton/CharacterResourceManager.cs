using Microsoft.Xna.Framework.Content;

namespace Skeleton
{
    /// <summary>
    /// Game1 initializes it at load time with the content manager. Nothing in the game reads
    /// character resources from it, so it only keeps the content manager.
    /// </summary>
    public static class CharacterResourceManager
    {
        private static ContentManager m_content;

        public static void Initialize(ContentManager content)
        {
            m_content = content;
        }
    }
}
