/*
 * Stores an enemy's cost and, for each level type, spawn probabilities set at chosen levels, plus
 * the lowest level given a positive probability. Add entries for each type in ascending level
 * order, because Probability scans neighbouring pairs and interpolates linearly within the first
 * pair that brackets the level.
 */
using System.Collections.Generic;

namespace Enemies
{
    public class EnemyProperties
    {
        private float m_cost;
        private int m_startLevel;
        private List<int>[] m_levels;
        private List<float>[] m_probabilities;

        public EnemyProperties(float cost)
        {
            // Starts at 100 and drops only when a lower level gets a positive probability, so an
            // enemy without such entries reports 100.
            m_startLevel = 100;
            m_cost = cost;
            m_levels = new List<int>[(int)LEVEL_TYPES.MAX_TYPE];
            m_probabilities = new List<float>[(int)LEVEL_TYPES.MAX_TYPE];
            for (int type = 0; type < (int)LEVEL_TYPES.MAX_TYPE; type++)
            {
                m_levels[type] = new List<int>();
                m_probabilities[type] = new List<float>();
            }
        }

        public void SetLevelProbabilities(int level, LEVEL_TYPES type, float probability)
        {
            if (level < m_startLevel && probability > 0)
                m_startLevel = level;
            m_levels[(int)type].Add(level);
            m_probabilities[(int)type].Add(probability);
        }

        public float Probability(int level, LEVEL_TYPES type)
        {
            int levelType = (int)type;
            for (int i = 0; i < m_levels[levelType].Count - 1; i++)
            {
                if (m_levels[levelType][i] <= level && m_levels[levelType][i + 1] >= level)
                {
                    float levelDifference = m_levels[levelType][i + 1] - m_levels[levelType][i];
                    float delta = level - m_levels[levelType][i];
                    // For points (10, 0.2) and (20, 0.6) at level 15, delta 5 of 10 gives 0.2*0.5
                    // + 0.6*0.5 = 0.4.
                    return m_probabilities[levelType][i] * (1.0f - delta / levelDifference) + m_probabilities[levelType][i + 1] * (delta / levelDifference);
                }
            }

            // Reached for levels outside the table, or when a type has fewer than two points.
            return 0;
        }

        public float Cost()
        {
            return m_cost;
        }

        public int FirstAppearanceLevel()
        {
            return m_startLevel;
        }
    }
}
