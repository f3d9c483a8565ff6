/*
 * A four-colour table; valid indexes are 0 through 3.
 */
using Microsoft.Xna.Framework;

namespace TopDownRPGLike
{
    public static class GSymbols
    {
        public static Color[] PLAYER_COLORS = new Color[] { Color.LawnGreen, Color.Red, Color.LightBlue, Color.Gold };
    }
}
