/*
 * Keeps every SpriteFont the renderer draws with in a static field of its own, so any code can
 * read a font without holding a ContentManager. All eighteen fields stay null until Load runs.
 * Load then fills every field from an asset under the "fonts/" folder whose name matches the
 * field.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// The game's fonts, read by name as Renderer.fonts.X. Each is built from
    /// Content/fonts/X.spritefont (DejaVu Sans, printable ASCII) by the content builder and
    /// loaded by SceneRenderer.SetGraphicsDevice.
    /// </summary>
    public static class fonts
    {
        /// <summary>
        /// These fields are public and writable. Code that draws text before Load has run finds
        /// null here, and any later assignment replaces the font for every reader.
        /// </summary>
        public static SpriteFont Arial;
        public static SpriteFont BigFont;
        public static SpriteFont Calibri12;
        public static SpriteFont FONT_KEY;
        public static SpriteFont Font1;
        public static SpriteFont Font2;
        public static SpriteFont InfoFont;
        public static SpriteFont MainFont;
        public static SpriteFont MenuFont;
        public static SpriteFont MenuText;
        public static SpriteFont NormalFont;
        public static SpriteFont OldFont;
        public static SpriteFont PlayerNameFont;
        public static SpriteFont PlayerTextFont;
        public static SpriteFont Times;
        public static SpriteFont debugFont;
        public static SpriteFont eightBitWarz;
        public static SpriteFont eightBitWarzOutline;

        /// <summary>
        /// ContentManager.Load throws ContentLoadException for a missing or unbuilt asset, so a
        /// failure stops partway: the fonts above the failing line are set and the rest stay null.
        /// Calling Load again on the same manager returns the assets it has already cached.
        /// </summary>
        internal static void Load(ContentManager content)
        {
            Arial = content.Load<SpriteFont>("fonts/Arial");
            BigFont = content.Load<SpriteFont>("fonts/BigFont");
            Calibri12 = content.Load<SpriteFont>("fonts/Calibri12");
            FONT_KEY = content.Load<SpriteFont>("fonts/FONT_KEY");
            Font1 = content.Load<SpriteFont>("fonts/Font1");
            Font2 = content.Load<SpriteFont>("fonts/Font2");
            InfoFont = content.Load<SpriteFont>("fonts/InfoFont");
            MainFont = content.Load<SpriteFont>("fonts/MainFont");
            MenuFont = content.Load<SpriteFont>("fonts/MenuFont");
            MenuText = content.Load<SpriteFont>("fonts/MenuText");
            NormalFont = content.Load<SpriteFont>("fonts/NormalFont");
            OldFont = content.Load<SpriteFont>("fonts/OldFont");
            PlayerNameFont = content.Load<SpriteFont>("fonts/PlayerNameFont");
            PlayerTextFont = content.Load<SpriteFont>("fonts/PlayerTextFont");
            Times = content.Load<SpriteFont>("fonts/Times");
            debugFont = content.Load<SpriteFont>("fonts/debugFont");
            eightBitWarz = content.Load<SpriteFont>("fonts/eightBitWarz");
            eightBitWarzOutline = content.Load<SpriteFont>("fonts/eightBitWarzOutline");
        }
    }
}
