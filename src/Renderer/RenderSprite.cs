using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// A drawable instance of a SpriteImage. Position is the point the sprite turns about; the
    /// image's centre sits at Position - Origin (turned by Rotation), so a zero Origin centres the
    /// image on Position. SurfaceScale is the drawn size in world units and starts as the image's
    /// size in texels. Draw only queues the sprite; SpriteManager.Draw draws the queue.
    /// </summary>
    public class RenderSprite
    {
        private SpriteImage m_img;
        private Vector2 m_vPosition;
        private float m_fRotation;
        private Vector2 m_vOrigin;
        private Vector2 m_vSurfaceScale;
        private Color m_color;
        private float m_fAlpha;
        private float m_fDepth;

        public RenderSprite(SpriteImage img, Vector2 position, float depth)
        {
            Initialize(img, position, depth);
        }

        /// <summary>
        /// Sets the sprite up as if new: the image, position and depth given, no rotation, no
        /// origin offset, the image's own size, white and opaque.
        /// </summary>
        public void Initialize(SpriteImage img, Vector2 position, float depth)
        {
            m_img = img;
            m_vPosition = position;
            m_fDepth = depth;
            m_fRotation = 0f;
            m_vOrigin = Vector2.Zero;
            m_vSurfaceScale = new Vector2(img.Width, img.Height);
            m_color = Color.White;
            m_fAlpha = 1f;
        }

        public Vector2 Position
        {
            get { return m_vPosition; }
            set { m_vPosition = value; }
        }

        /// <summary>
        /// Clockwise turn in radians about Position.
        /// </summary>
        public float Rotation
        {
            get { return m_fRotation; }
            set { m_fRotation = value; }
        }

        /// <summary>
        /// The pivot's offset from the image's centre, in drawn (world) units.
        /// </summary>
        public Vector2 Origin
        {
            get { return m_vOrigin; }
            set { m_vOrigin = value; }
        }

        /// <summary>
        /// Drawn width and height in world units.
        /// </summary>
        public Vector2 SurfaceScale
        {
            get { return m_vSurfaceScale; }
            set { m_vSurfaceScale = value; }
        }

        /// <summary>
        /// The drawn width. Setting it sizes the sprite to that width with the image's own height
        /// to width ratio, so a sprite grown or shrunk this way keeps its shape.
        /// </summary>
        public float WidthScale
        {
            get { return m_vSurfaceScale.X; }
            set { m_vSurfaceScale = new Vector2(value, value * m_img.Height / m_img.Width); }
        }

        /// <summary>
        /// Tint; its own alpha is multiplied with Alpha.
        /// </summary>
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        /// Opacity from 0 (invisible) to 1.
        /// </summary>
        public float Alpha
        {
            get { return m_fAlpha; }
            set { m_fAlpha = value; }
        }

        /// <summary>
        /// Draw order: a larger depth is drawn in front (see DepthConsts).
        /// </summary>
        public float Depth
        {
            get { return m_fDepth; }
            set { m_fDepth = value; }
        }

        /// <summary>
        /// The whole texture page the image lies on.
        /// </summary>
        public Texture2D Texture
        {
            get { return m_img.GetSpritePage().Texture; }
        }

        public SpriteImage GetSpriteImage()
        {
            return m_img;
        }

        /// <summary>
        /// Queues the sprite, as it is now, for the current draw pass.
        /// </summary>
        public void Draw(TimeTracker gameTime)
        {
            SpriteManager.Queue(this);
        }
    }
}
