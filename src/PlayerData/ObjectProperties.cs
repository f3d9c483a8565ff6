/*
 * Holds one attack value and one defense value for each AttackProperties entry, along with a
 * traded flag, a power level and the player or enemy that owns them. The enum is cast to int to
 * index both arrays.
 */
using Enemies;

namespace PlayerData
{
    public class ObjectProperties
    {
        private float[] m_fAttackPowers;
        private float[] m_fDefenses;
        private bool m_bWasTrade = false;
        private int m_iLevelPower = 0;

        private Player m_Player;
        private EnemyBase m_Enemy;
        public ObjectProperties(Player playerOwner, EnemyBase enemyOwner)
        {
            m_Player = playerOwner;
            m_Enemy = enemyOwner;
            // MAX_PROPERTY (5) slots, so every AttackProperties value cast to int must be 0 to 4
            // or the indexers throw.
            m_fAttackPowers = new float[(int)AttackProperties.MAX_PROPERTY];
            m_fDefenses = new float[(int)AttackProperties.MAX_PROPERTY];
            m_bWasTrade = false;
            m_iLevelPower = 0;
        }

        /// <summary>
        /// Both getters return the live arrays, not copies, so writes through them change this
        /// object and anything else holding the same array.
        /// </summary>
        public float[] GetAttackProperties() { return m_fAttackPowers; }
        public float[] GetDefenseProperties() { return m_fDefenses; }
        public bool Traded
        {
            set { m_bWasTrade = value; }
            get { return m_bWasTrade; }
        }

        public int PowerLevel
        {
             set { m_iLevelPower = value; }
            get { return m_iLevelPower; }
        }
        public void SetProperty(AttackProperties p, float attackStrength, float defenseStrength)
        {
            m_fAttackPowers[(int)p] = attackStrength;
            m_fDefenses[(int)p] = defenseStrength;
        }

        /// <summary>
        /// Accumulates instead of overwriting: calling AddProperty(FIRE, 5, 2) twice on a fresh
        /// object leaves 10 attack and 4 defense for FIRE.
        /// </summary>
        public void AddProperty(AttackProperties p, float attackStrength, float defenseStrength)
        {
            m_fAttackPowers[(int)p] += attackStrength;
            m_fDefenses[(int)p] += defenseStrength;
        }

        public float GetAttackProperty(AttackProperties p)
        {
            return m_fAttackPowers[(int)p];
        }

        public float GetDefenseProperty(AttackProperties p)
        {
            return m_fDefenses[(int)p];
        }

        public Player GetPlayerOwner() { return m_Player; }
        public void SetPlayerOwner(Player p) { m_Player = p; }
        /// <summary>
        /// The enemy owner is fixed at construction; only the player owner can be replaced.
        /// </summary>
        public EnemyBase GetEnemyOwner() { return m_Enemy; }
    }
}
