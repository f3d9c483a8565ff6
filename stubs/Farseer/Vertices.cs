// Stand-in for Farseer Physics 2's Vertices (FarseerGames.FarseerPhysics.Collisions): the
// outline a geom is made from. Written from the game's calls, not from Farseer's source.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// A polygon outline: its points in order, the last one joining back to the first.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(IEnumerable<Vector2> points)
            : base(points)
        {
        }

        /// <summary>
        /// The centre of the polygon's area, not the mean of its points, so points added along
        /// the edges (SubDivideEdges) leave it where it was. An outline with no area gives the
        /// mean of its points.
        /// </summary>
        public Vector2 GetCentroid()
        {
            float fTwiceArea = 0;
            Vector2 vSum = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                float fCross = a.X * b.Y - b.X * a.Y;
                fTwiceArea += fCross;
                vSum += (a + b) * fCross;
            }
            if (Math.Abs(fTwiceArea) < 1e-6f)
            {
                Vector2 vMean = Vector2.Zero;
                foreach (Vector2 v in this)
                {
                    vMean += v;
                }
                return Count > 0 ? vMean / Count : vMean;
            }
            return vSum / (3 * fTwiceArea);
        }

        /// <summary>
        /// Splits every edge longer than maxEdgeLength, the closing edge included, into equal
        /// pieces no longer than it. For example, a 25-unit edge with a limit of 10 becomes three
        /// pieces of 8.33.
        /// </summary>
        public void SubDivideEdges(float maxEdgeLength)
        {
            List<Vector2> lResult = new List<Vector2>(Count * 2);
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                lResult.Add(a);
                int iPieces = (int)Math.Ceiling((b - a).Length() / maxEdgeLength);
                for (int k = 1; k < iPieces; k++)
                {
                    lResult.Add(Vector2.Lerp(a, b, k / (float)iPieces));
                }
            }
            Clear();
            AddRange(lResult);
        }

        /// <summary>
        /// A width by height rectangle centred on the origin.
        /// </summary>
        public static Vertices CreateRectangle(float width, float height)
        {
            Vertices result = new Vertices();
            result.Add(new Vector2(-width / 2, -height / 2));
            result.Add(new Vector2(width / 2, -height / 2));
            result.Add(new Vector2(width / 2, height / 2));
            result.Add(new Vector2(-width / 2, height / 2));
            return result;
        }

        /// <summary>
        /// A circle centred on the origin, as a regular polygon with its corners on the circle.
        /// </summary>
        public static Vertices CreateCircle(float radius, int numberOfEdges)
        {
            Vertices result = new Vertices();
            for (int i = 0; i < numberOfEdges; i++)
            {
                double dAngle = 2 * Math.PI * i / numberOfEdges;
                result.Add(radius * new Vector2((float)Math.Cos(dAngle), (float)Math.Sin(dAngle)));
            }
            return result;
        }
    }
}
