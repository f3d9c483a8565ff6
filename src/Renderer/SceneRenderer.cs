using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// The virtual screen, the viewport and camera of the current draw pass, text, and the random
    /// rolls. The virtual screen is Game1's projection rectangle: always 1280 units wide, as high
    /// as the back buffer's aspect gives (720 at 1280x720). Viewports are given in virtual units
    /// from the screen's top-left corner and scaled to back-buffer pixels. The camera shows the
    /// world point MoveCamera was given at the centre of the viewport, zoom world units to one
    /// virtual unit, so a viewport shows GetViewportDim() / GetCameraZoom() world units.
    /// </summary>
    public static class SceneRenderer
    {
        private static GraphicsDevice m_device;
        private static GraphicsDeviceManager m_graphics;
        private static BasicEffect m_effect;
        private static SpriteBatch m_spriteBatch;
        private static Texture2D m_activeTexture;

        private static Rectangle m_projectionRect;
        private static Vector2 m_vViewportPos;
        private static Vector2 m_vViewportDim;
        private static bool m_bClip;

        private static Vector2 m_vCameraPos;
        private static float m_fCameraRotation;
        private static float m_fCameraZoom = 1f;

        private static Random m_random = new Random();

        /// <summary>
        /// Takes Game1's virtual screen. Until a screen sets its own, the viewport is the whole
        /// screen and the camera looks at its centre.
        /// </summary>
        public static void SetProjectionRectSpace(Rectangle projectionRect)
        {
            m_projectionRect = projectionRect;
            m_vViewportPos = Vector2.Zero;
            m_vViewportDim = GetScreenDim();
            m_bClip = false;
            m_vCameraPos = GetScreenDim() / 2;
            m_fCameraRotation = 0f;
            m_fCameraZoom = 1f;
        }

        public static Rectangle GetProjectionRect()
        {
            return m_projectionRect;
        }

        /// <summary>
        /// Size of the virtual screen: 1280 by its height.
        /// </summary>
        public static Vector2 GetScreenDim()
        {
            return new Vector2(m_projectionRect.Width, m_projectionRect.Height);
        }

        /// <summary>
        /// Keeps what the renderer draws with, and loads the Renderer.fonts.
        /// </summary>
        public static void SetGraphicsDevice(GraphicsDevice device, GraphicsDeviceManager graphics, BasicEffect effect, SpriteBatch spriteBatch, ContentManager content)
        {
            m_device = device;
            m_graphics = graphics;
            m_effect = effect;
            m_spriteBatch = spriteBatch;
            fonts.Load(content);
        }

        public static GraphicsDevice GetGraphicsDevice()
        {
            return m_device;
        }

        /// <summary>
        /// Game1's BasicEffect; IniFrame sets it to the pass's camera.
        /// </summary>
        public static BasicEffect GetEffect()
        {
            return m_effect;
        }

        internal static SpriteBatch GetSpriteBatch()
        {
            return m_spriteBatch;
        }

        /// <summary>
        /// Binds a texture (or none) to the first sampler for drawing with the effect.
        /// </summary>
        public static void SetActiveTexture(Texture2D texture)
        {
            m_activeTexture = texture;
            m_device.Textures[0] = texture;
        }

        /// <summary>
        /// Sets the viewport of the next pass, in virtual units from the screen's top-left. With
        /// bClip the device viewport is that rectangle and nothing drawn leaves it: the split-screen
        /// views and the join room, whose world and full-size backdrops reach past their edges.
        /// Without it only the camera is placed there and drawing is not cut at its edges: the
        /// minimap and HUD boxes and the full-screen overlays, which fit inside on their own.
        /// </summary>
        public static void SetViewport(Vector2 position, Vector2 dimension, bool bClip)
        {
            m_vViewportPos = position;
            m_vViewportDim = dimension;
            m_bClip = bClip;
            float fScale = GetPixelScale();
            if (bClip)
            {
                m_device.Viewport = new Viewport((int)(position.X * fScale), (int)(position.Y * fScale),
                    (int)(dimension.X * fScale), (int)(dimension.Y * fScale));
            }
            else
            {
                m_device.Viewport = new Viewport(0, 0, m_device.PresentationParameters.BackBufferWidth,
                    m_device.PresentationParameters.BackBufferHeight);
            }
        }

        /// <summary>
        /// Size of the current viewport in virtual units.
        /// </summary>
        public static Vector2 GetViewportDim()
        {
            return m_vViewportDim;
        }

        /// <summary>
        /// Points the camera: the world point position shows at the viewport's centre, turned by
        /// rotation (radians) and scaled by zoom (2 shows everything twice as large).
        /// </summary>
        public static void MoveCamera(Vector2 position, float rotation, float zoom)
        {
            m_vCameraPos = position;
            m_fCameraRotation = rotation;
            m_fCameraZoom = zoom;
        }

        public static Vector2 GetCameraPosition()
        {
            return m_vCameraPos;
        }

        public static float GetCameraZoom()
        {
            return m_fCameraZoom;
        }

        /// <summary>
        /// The SpriteBatch transform from world units to pixels of the current device viewport
        /// for the current camera. Call it after SetViewport and MoveCamera.
        /// </summary>
        public static Matrix GetBatchMatrix()
        {
            float fScale = GetPixelScale();
            Vector2 vCentre = m_vViewportDim / 2;
            if (!m_bClip)
            {
                vCentre += m_vViewportPos;
            }
            vCentre *= fScale;
            return Matrix.CreateTranslation(-m_vCameraPos.X, -m_vCameraPos.Y, 0f) *
                Matrix.CreateRotationZ(-m_fCameraRotation) *
                Matrix.CreateScale(m_fCameraZoom * fScale, m_fCameraZoom * fScale, 1f) *
                Matrix.CreateTranslation(vCentre.X, vCentre.Y, 0f);
        }

        /// <summary>
        /// Starts a draw pass, after SpriteBatch.Begin: sets the effect to the same camera as the
        /// batch, so anything drawn with GetEffect lines up with the sprites.
        /// </summary>
        public static void IniFrame()
        {
            Viewport viewport = m_device.Viewport;
            m_effect.World = Matrix.Identity;
            m_effect.View = GetBatchMatrix();
            m_effect.Projection = Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f);
        }

        /// <summary>
        /// Queues text with its top-left corner at position (world units), in depth order with
        /// the sprites.
        /// </summary>
        public static void DrawString(SpriteFont font, string text, Vector2 position, Color color, float depth)
        {
            SpriteManager.QueueString(font, text, position, color, Vector2.One, depth);
        }

        /// <summary>
        /// Queues text drawn at scale times the font's size.
        /// </summary>
        public static void DrawString(SpriteFont font, string text, Vector2 position, Color color, Vector2 scale, float depth)
        {
            SpriteManager.QueueString(font, text, position, color, scale, depth);
        }

        /// <summary>
        /// Width of the text at scale 1, in world units; the widest line for text with newlines.
        /// </summary>
        public static float GetStringWidth(SpriteFont font, string text)
        {
            return font.MeasureString(text).X;
        }

        /// <summary>
        /// Draws the sprite at once rather than queueing it, so it lies under everything queued
        /// for the pass.
        /// </summary>
        public static void DrawRenderSprite(RenderSprite sprite)
        {
            SpriteManager.DrawNow(sprite);
        }

        /// <summary>
        /// A uniform roll from min up to but not including max; (int)GetRand(0, n) is a valid
        /// index into n items.
        /// </summary>
        public static float GetRand(float min, float max)
        {
            float fRoll = (float)(min + (max - min) * m_random.NextDouble());
            // Rounding to float can land on max itself.
            return fRoll < max ? fRoll : min;
        }

        /// <summary>
        /// A roll from min up to max that favours low values: a uniform 0 to 1 roll squared, then
        /// stretched over the range, so half the rolls land in the lowest quarter of it.
        /// </summary>
        public static float GetRandSqr(float min, float max)
        {
            float fRoll = GetRand(0f, 1f);
            return min + (max - min) * fRoll * fRoll;
        }

        /// <summary>
        /// Back-buffer pixels per virtual unit.
        /// </summary>
        private static float GetPixelScale()
        {
            return m_device.PresentationParameters.BackBufferWidth / (float)m_projectionRect.Width;
        }
    }
}
