using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Loads each named image once, from Content/&lt;name&gt;.png next to the executable, and
    /// hands out SpriteImages and RenderSprites on it. It also keeps the queue of one draw pass:
    /// RenderSprite.Draw and SceneRenderer.DrawString add to it, and Draw draws it in depth order
    /// (a larger depth in front) through the SpriteBatch given to SceneRenderer, then empties it.
    /// </summary>
    public static class SpriteManager
    {
        /// <summary>
        /// One queued sprite or string, copied when it was queued, so a sprite moved and drawn
        /// again in the same pass shows at each place.
        /// </summary>
        private struct DrawItem
        {
            public Texture2D Texture;
            public Rectangle Source;
            public SpriteFont Font;
            public string Text;
            public Vector2 Position;
            public Vector2 Origin;
            public Vector2 Scale;
            public float Rotation;
            public Color Color;
            public float Depth;
        }

        private static GraphicsDevice m_device;
        private static ContentManager m_content;
        private static Dictionary<string, SpritePage> m_dPages;
        private static List<DrawItem> m_lQueue;

        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            m_device = device;
            m_content = content;
            m_dPages = new Dictionary<string, SpritePage>();
            m_lQueue = new List<DrawItem>();
        }

        /// <summary>
        /// Registers a texture the game made (the minimap and its fog) under a name, so GetSprite
        /// and GetImage find it like a loaded image. A second call with the same name replaces it.
        /// </summary>
        public static void SetSpecialPage(Texture2D texture, string name)
        {
            m_dPages[name] = new SpritePage(name, texture);
        }

        /// <summary>
        /// The whole page as one image.
        /// </summary>
        public static SpriteImage GetImage(string name)
        {
            SpritePage page = GetPage(name);
            return new SpriteImage(page, page.Texture.Bounds);
        }

        /// <summary>
        /// One rectangle (in texels) of the page.
        /// </summary>
        public static SpriteImage GetImage(string name, Rectangle rect)
        {
            return new SpriteImage(GetPage(name), rect);
        }

        public static RenderSprite GetSprite(string name, Vector2 position)
        {
            return new RenderSprite(GetImage(name), position, 0f);
        }

        public static RenderSprite GetSprite(string name, Vector2 position, float depth)
        {
            return new RenderSprite(GetImage(name), position, depth);
        }

        public static RenderSprite GetSprite(string name, Rectangle rect, Vector2 position, float depth)
        {
            return new RenderSprite(GetImage(name, rect), position, depth);
        }

        /// <summary>
        /// Draws everything queued for this pass, smaller depths first so larger ones land in
        /// front, and empties the queue. Items of equal depth keep the order they were queued in.
        /// Runs inside the SpriteBatch.Begin/End of the pass.
        /// </summary>
        public static void Draw(GameTime gameTime)
        {
            SpriteBatch batch = SceneRenderer.GetSpriteBatch();
            foreach (DrawItem item in m_lQueue.OrderBy(i => i.Depth))
            {
                DrawItemNow(batch, item);
            }
            m_lQueue.Clear();
        }

        internal static void Queue(RenderSprite sprite)
        {
            m_lQueue.Add(MakeItem(sprite));
        }

        internal static void QueueString(SpriteFont font, string text, Vector2 position, Color color, Vector2 scale, float depth)
        {
            DrawItem item = new DrawItem();
            item.Font = font;
            item.Text = text;
            item.Position = position;
            item.Scale = scale;
            item.Color = Premultiply(color, 1f);
            item.Depth = depth;
            m_lQueue.Add(item);
        }

        /// <summary>
        /// Draws the sprite straight away, under whatever is still queued for the pass.
        /// </summary>
        internal static void DrawNow(RenderSprite sprite)
        {
            DrawItemNow(SceneRenderer.GetSpriteBatch(), MakeItem(sprite));
        }

        private static SpritePage GetPage(string name)
        {
            SpritePage page;
            if (!m_dPages.TryGetValue(name, out page))
            {
                using (Stream stream = TitleContainer.OpenStream(Path.Combine(m_content.RootDirectory, name + ".png")))
                {
                    // SpriteBatch blends premultiplied colour, as the content pipeline would
                    // have stored it.
                    page = new SpritePage(name, Texture2D.FromStream(m_device, stream, DefaultColorProcessors.PremultiplyAlpha));
                }
                m_dPages[name] = page;
            }
            return page;
        }

        /// <summary>
        /// Turns the sprite's centre-based layout into SpriteBatch terms: the pivot (Position) in
        /// texels from the rectangle's corner, and the texel-to-world scale.
        /// </summary>
        private static DrawItem MakeItem(RenderSprite sprite)
        {
            SpriteImage img = sprite.GetSpriteImage();
            Rectangle rect = img.GetPageRect();
            Vector2 vSurface = sprite.SurfaceScale;
            Vector2 vScale = new Vector2(
                rect.Width > 0 ? vSurface.X / rect.Width : 0f,
                rect.Height > 0 ? vSurface.Y / rect.Height : 0f);
            Vector2 vOrigin = new Vector2(rect.Width, rect.Height) / 2f;
            if (vScale.X != 0f)
            {
                vOrigin.X += sprite.Origin.X / vScale.X;
            }
            if (vScale.Y != 0f)
            {
                vOrigin.Y += sprite.Origin.Y / vScale.Y;
            }

            DrawItem item = new DrawItem();
            item.Texture = sprite.Texture;
            item.Source = rect;
            item.Position = sprite.Position;
            item.Origin = vOrigin;
            item.Scale = vScale;
            item.Rotation = sprite.Rotation;
            item.Color = Premultiply(sprite.Color, sprite.Alpha);
            item.Depth = sprite.Depth;
            return item;
        }

        /// <summary>
        /// The callers' colours carry a straight alpha (XNA 3.1's blending); the batch blends
        /// premultiplied colour.
        /// </summary>
        private static Color Premultiply(Color color, float alpha)
        {
            return Color.FromNonPremultiplied(color.R, color.G, color.B,
                (int)(color.A * MathHelper.Clamp(alpha, 0f, 1f)));
        }

        private static void DrawItemNow(SpriteBatch batch, DrawItem item)
        {
            if (item.Font != null)
            {
                batch.DrawString(item.Font, item.Text, item.Position, item.Color, 0f, Vector2.Zero, item.Scale, SpriteEffects.None, 0f);
            }
            else if (item.Source.Width > 0 && item.Source.Height > 0)
            {
                batch.Draw(item.Texture, item.Position, item.Source, item.Color, item.Rotation, item.Origin, item.Scale, SpriteEffects.None, 0f);
            }
        }
    }
}
