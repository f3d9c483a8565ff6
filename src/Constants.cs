/*
 * Holds shared compile-time constants: a cursor speed value and three string names that other code
 * reads.
 */
using Microsoft.Xna.Framework;

static class Constants
{ 
    public const int CURSORSPEED = 1000;

    public const string CONTAINER_NAME = "MegaMonsterManiaStorage";
    public const string SAVE_DEFINE_NAME = "EquipmentDefinition";
    public const string PLAYTEST_DEFINE_NAME = "PlaytestReview";
}
