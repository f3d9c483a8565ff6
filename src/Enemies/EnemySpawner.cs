using Microsoft.Xna.Framework.Graphics;
namespace Enemies
{
    /// <summary>
    /// Intended to map enemy IDs with their properties
    /// </summary>
    public static partial class EnemySpawner
    {
        /// <summary>
        /// Registry array of property records; no lookup or fill shown here.
        /// </summary>
        private static EnemyProperties[] m_properties;
    }
}
