/*
 * Lists attack elements with fixed values 0–4; MAX_PROPERTY is 5.
 */
namespace PlayerData
{
    public enum AttackProperties
    {
        PHYSICAL = 0,
        FIRE = 1,
        ICE = 2,
        POISON = 3,
        VAMPIRE = 4,

        MAX_PROPERTY
    }
}
