/*
 * Holds a player's saved items, coins and level as parallel lists that XmlSerializer writes and
 * reads. Entry i of a type list, its subtype list and its property list together describe one
 * item. AddWeapon and AddArmor fill the lists, and SaveData writes them to the player's file.
 * LoadData copies the fields of a read-back instance into this one, and GetWeapons and GetArmors
 * rebuild game objects from the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using PlayerData;

namespace Weapons
{
    public class PlayerSaveData
    {
        /// <summary>
        /// These are public fields because XmlSerializer writes only public members. The three
        /// weapon lists must stay the same length, and so must the three armor lists.
        /// </summary>
        public List<int> m_lWeaponTypes;
        public List<int> m_lWeaponSubTypes;
        public List<float[]> m_lWeaponProperties;
        public List<int> m_lArmorTypes;
        public List<int> m_lArmorSubTypes;
        public List<float[]> m_lArmorProperties;
        public int m_iCoins;
        public int m_iLevelReached;
        public PlayerSaveData()
        {
            m_lWeaponProperties = new List<float[]>();
            m_lWeaponSubTypes = new List<int>();
            m_lWeaponTypes = new List<int>();
            m_lArmorProperties = new List<float[]>();
            m_lArmorSubTypes = new List<int>();
            m_lArmorTypes = new List<int>();
            // The value -2 stays in place if no save is loaded.
            m_iLevelReached = -2;
        }

        public void SetLevel(int i)
        {
            m_iLevelReached = i;
        }
        public int GetLevel()
        {
            return m_iLevelReached;
        }

        public void SetCoins(int i)
        {
            m_iCoins = i;
        }
        public int GetCoins()
        {
            return m_iCoins;
        }
        public void AddArmor(PlayerArmor a)
        {
            // Stores the armor's live defense array, not a copy, so later changes to it appear in
            // the next save. Attack values are not kept for armor.
            m_lArmorProperties.Add(a.Properties.GetDefenseProperties());
            m_lArmorSubTypes.Add(a.SubType);
            m_lArmorTypes.Add((int)a.Type);
        }

        public void AddWeapon(PlayerWeapon w)
        {
            // Only attack values are kept for weapons; GetWeapons rebuilds defense as 0.
            m_lWeaponProperties.Add(w.Properties.GetAttackProperties());
            m_lWeaponSubTypes.Add(w.SubType);
            m_lWeaponTypes.Add((int)w.Type);
        }

        public void SaveData(StorageDevice device, int index)
        {
            string playerName = Game1.GetPlayerName(index);
            // A blank player name skips saving.
            if (!playerName.Equals(""))
            {
                using (StorageContainer container = device.OpenContainer(Constants.CONTAINER_NAME))
                {
                    // The file path is the container folder plus SAVE_DEFINE_NAME, the player name
                    // and .sav. LoadData builds the same name, so both must change together.
                    string filename = Path.Combine(container.Path, Constants.SAVE_DEFINE_NAME + playerName + ".sav");

                    // Open the file, creating it if necessary; it is closed when the block ends

                    using (FileStream stream = File.Open(filename, FileMode.Create))
                    {
                        // Convert the object to XML data and put it in the stream

                        XmlSerializer serializer = new XmlSerializer(typeof(PlayerSaveData));

                        serializer.Serialize(stream, this);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike SaveData, this takes a container the caller has already opened and still owns.
        /// With a blank name or no file, all fields stay as they were.
        /// </summary>
        public void LoadData(StorageDevice device, StorageContainer container, int index)
        {
            string playerName = Game1.GetPlayerName(index);
            if (!playerName.Equals(""))
            {
                string filename = Path.Combine(container.Path, Constants.SAVE_DEFINE_NAME + playerName + ".sav");

                // Check to see whether the save exists

                if (File.Exists(filename))
                {
                    // Open the file; it is closed when the block ends, also when reading fails
                    using (FileStream stream = File.Open(filename, FileMode.Open))
                    {
                        // Read the data from the file
                        XmlSerializer serializer = new XmlSerializer(typeof(PlayerSaveData));

                        PlayerSaveData plySaveData =
                            (PlayerSaveData)serializer.Deserialize(stream);

                        // Replaces each list outright, discarding anything added to this instance
                        // before loading.
                        m_lWeaponTypes = plySaveData.m_lWeaponTypes;
                        m_lWeaponSubTypes = plySaveData.m_lWeaponSubTypes;
                        m_lWeaponProperties = plySaveData.m_lWeaponProperties;
                        m_lArmorTypes = plySaveData.m_lArmorTypes;
                        m_lArmorSubTypes = plySaveData.m_lArmorSubTypes;
                        m_lArmorProperties = plySaveData.m_lArmorProperties;
                        m_iCoins = plySaveData.m_iCoins;
                        m_iLevelReached = plySaveData.m_iLevelReached;
                    }
                }
            }
        }

        public List<PlayerWeapon> GetWeapons(PlayerData.Player owner)
        {
            List<PlayerWeapon> ret = new List<PlayerWeapon>();
            for (int i = 0; i < m_lWeaponTypes.Count; i++)
            {
                // Each weapon gets a new ObjectProperties with no enemy owner and zero defense.
                ObjectProperties prop = new ObjectProperties(owner, null);
                // Reads one value per attack property, so each saved array needs at least five entries.
                for (int j = 0; j < (int)AttackProperties.MAX_PROPERTY; j++)
                {
                    prop.SetProperty((AttackProperties)j, m_lWeaponProperties[i][j], 0);
                }

                ret.Add(new PlayerWeapon((WeaponTypes)m_lWeaponTypes[i],
                                        m_lWeaponSubTypes[i], prop, true,false));
            }

            return ret;
        }
        public List<PlayerArmor> GetArmors(PlayerData.Player owner)
        {
            List<PlayerArmor> ret = new List<PlayerArmor>();
            for (int i = 0; i < m_lArmorTypes.Count; i++)
            {
                ObjectProperties prop = new ObjectProperties(owner, null);
                for (int j = 0; j < (int)AttackProperties.MAX_PROPERTY; j++)
                {
                    prop.SetProperty((AttackProperties)j, 0, m_lArmorProperties[i][j]);
                }
                // Mirrors GetWeapons, with attack set to zero and the saved defenses restored.
                ret.Add(new PlayerArmor((ArmorTypes)m_lArmorTypes[i],
                    m_lArmorSubTypes[i], prop, true));
            }

            return ret;
        }
    }
}
