/*
 * Keeps a fixed pool of 40 reusable loot spawners, which Initialize must create before Update,
 * Draw or CreateManager is called. Each frame, only spawners that report InUse are updated and
 * drawn, and CreateManager hands out the first free one.
 */
using Renderer;


namespace Enemies
{
    public static class LootSpawnerManager
    {
        const int NUM_SPAWNERS = 40;
        static LootSpawner[] m_spawners;

        public static void Initialize()
        {
            m_spawners = new LootSpawner[NUM_SPAWNERS];
            for (int i = 0; i < NUM_SPAWNERS; i++)
                m_spawners[i] = new LootSpawner();
        }

        public static void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < NUM_SPAWNERS; i++)
                if (m_spawners[i].InUse())
                    m_spawners[i].Update(gameTime);
        }

        public static void Draw(TimeTracker gameTime)
        {
            for (int i = 0; i < NUM_SPAWNERS; i++)
                if (m_spawners[i].InUse())
                    m_spawners[i].Draw(gameTime, i);
        }

        public static LootSpawner CreateManager(int numCoins, PlayerData.Player target, Microsoft.Xna.Framework.Vector2 source)
        {
            for (int i = 0; i < NUM_SPAWNERS; i++)
                if (!m_spawners[i].InUse())
                {
                    m_spawners[i].Initialize(numCoins, target, source);
                    return m_spawners[i];
                }
            // When all 40 spawners are busy, slot 0 is reinitialized and returned, replacing
            // whatever it was doing.
            m_spawners[0].Initialize(numCoins, target, source);
            return m_spawners[0];
        }
    }
}
