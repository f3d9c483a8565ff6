using System;
using Microsoft.Xna.Framework;

namespace MathTools
{
    /// <summary>
    /// Angles in the game's convention, which is SpriteBatch's: with y pointing down, a positive
    /// angle turns clockwise on screen, and angle a points along (cos a, sin a).
    /// </summary>
    public static class VectorTools
    {
        /// <summary>
        /// Called once by Game1 at start; the helpers below need nothing prepared.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Sets result to vector turned by angle, as a sprite with that Rotation turns its
        /// points. result may be vector itself.
        /// </summary>
        public static void Rotate(ref Vector2 vector, float angle, ref Vector2 result)
        {
            float fCos = (float)Math.Cos(angle);
            float fSin = (float)Math.Sin(angle);
            float fX = vector.X * fCos - vector.Y * fSin;
            float fY = vector.X * fSin + vector.Y * fCos;
            result.X = fX;
            result.Y = fY;
        }

        /// <summary>
        /// The angle the vector points at: 0 along +x, π/2 along +y (down on screen). A sprite
        /// drawn facing +y points along the vector with Rotation = angle - π/2 (PointProjectile).
        /// </summary>
        public static float GetAngleFromVector(this Vector2 vector)
        {
            return (float)Math.Atan2(vector.Y, vector.X);
        }
    }
}
