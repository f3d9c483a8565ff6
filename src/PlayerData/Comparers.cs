using System;
using System.Collections.Generic;
using Weapons;

namespace PlayerData
{
    /// <summary>
    /// Order: starter weapon, then dearer coin value, higher Type, higher SubType, then physical
    /// attack ascending.
    /// </summary>
    public class WeaponComparer : IComparer<PlayerWeapon>
    {
        // These are the comparers used to determine which should be put first when sorting our
        // lists of weapon and armor
        public int Compare(PlayerWeapon x, PlayerWeapon y)
        {
            // Put the starter weapon first
            if (x.StarterWeapon &&
                y.StarterWeapon)
                return 0;
            else if (x.StarterWeapon)
                return -1;
            else if (y.StarterWeapon)
                return 1;
                
            // put expensive first
            if (x.CoinValue() < y.CoinValue())
                return 1;
            // jsut in case the coin values are the same put the first with higher type
            else if (x.CoinValue() == y.CoinValue())
            {
                if ((int)x.Type < (int)y.Type)
                    return 1;
                else if ((int)x.Type > (int)y.Type)
                    return -1;
                else
                {
                    if (x.SubType < y.SubType)
                        return 1;
                    else if (x.SubType > y.SubType)
                        return -1;

                    // The difference is cast to int, so values less than 1 apart count as equal.
                    return (int)(x.Properties.GetAttackProperty(AttackProperties.PHYSICAL) - y.Properties.GetAttackProperty(AttackProperties.PHYSICAL));
                }
            }
            else
                return -1;
        }
    }

    /// <summary>
    /// Ascending by Type only.
    /// </summary>
    public class ArmorTypeComparer : IComparer<PlayerArmor>
    {
        public int Compare(PlayerArmor x, PlayerArmor y)
        {
            return (int)x.Type - (int)y.Type;
        }
    }

    /// <summary>
    /// Order: dearer coin value first, then higher Type, higher SubType, then stronger physical
    /// defence.
    /// </summary>
    public class ArmorComparer : IComparer<PlayerArmor>
    {
        public int Compare(PlayerArmor x, PlayerArmor y)
        {
            // put expensive first
            if (x.CoinValue() < y.CoinValue())
                return 1;
            // jsut in case the coin values are the same put the first with higher type
            else if (x.CoinValue() == y.CoinValue())
            {
                if ((int)x.Type < (int)y.Type)
                    return 1;
                else if ((int)x.Type > (int)y.Type)
                    return -1;
                else
                {
                    if (x.SubType < y.SubType)
                        return 1;
                    else if (x.SubType > y.SubType)
                        return -1;

                    // Operands are reversed compared to the weapon comparer, so the higher defence
                    // sorts first here.
                    return (int)(y.Properties.GetDefenseProperty(AttackProperties.PHYSICAL) - x.Properties.GetDefenseProperty(AttackProperties.PHYSICAL));
                }
            }
            else
                return -1;
        }
    }
}
