// Stand-in for Farseer Physics 2's math helpers (FarseerGames.FarseerPhysics.Mathematics), which
// the game names in a using. Written from the game's calls, not from Farseer's source.
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Mathematics
{
    /// <summary>
    /// The plane geometry the bodies and geoms share. Angles follow SpriteBatch's rotation: with
    /// y pointing down, a positive angle turns clockwise on screen.
    /// </summary>
    public static class Calculator
    {
        public const float TwoPi = (float)(2 * Math.PI);

        /// <summary>
        /// The z part of the cross product: positive when b lies clockwise of a on screen.
        /// </summary>
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// The vector turned by the angle about the origin.
        /// </summary>
        public static Vector2 Rotate(Vector2 v, float angle)
        {
            float fCos = (float)Math.Cos(angle);
            float fSin = (float)Math.Sin(angle);
            return new Vector2(v.X * fCos - v.Y * fSin, v.X * fSin + v.Y * fCos);
        }

        /// <summary>
        /// The same angle brought into [0, 2π).
        /// </summary>
        public static float WrapAngle(float angle)
        {
            angle %= TwoPi;
            if (angle < 0)
            {
                angle += TwoPi;
            }
            // A tiny negative angle wraps to exactly 2π in float arithmetic.
            return angle >= TwoPi ? 0 : angle;
        }
    }
}
