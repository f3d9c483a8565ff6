/*
 * Central table of draw depths. The const members are fixed values. Each get of a property built
 * on SceneRenderer.GetRand returns a new value inside its range, so sprites of one kind get
 * differing depths.
 */
using Renderer;
namespace TopDownRPGLike
{
    public static class DepthConsts
    {
        public const float FADE_DEPTH = 10000;
        public const float MENU_BG_DEPTH = -200;
        public const float MENU_PLAYER_DEPTH = 0;
        public const float REDOVERLAY_DEPTH = 1900;
        public const float WHITEOVERLAY_DEPTH = 2001;
        public const float HUDHEALTH_DEPTH = 1000;
        public const float HUD_MAP = 1000;
        /// <summary>
        /// 1010 plus a random 0 to 4, which keeps it higher than HUD_MAP at 1000.
        /// </summary>
        public static float HUD_MAP_PLAYER
        {
            get { return 1010 + SceneRenderer.GetRand(0, 4); }
        }
        public const float FLOOR_DEPTH = -100;
        public const float WALL_DEPTH = -90;
        public const float LOOT_DEPTH = 200;
        public const float LOOT_DEPTH_TEXT = 1600;
        public const float BLOOD_DEPTH = 101;
        public const float DEATH_TEXT_DEPTH = 2000;
        public const float HUD_ITEM_DEPTH = 1001;
        public const float HUD_ITEM_TEXT_DEPTH = 1500;

        /// <summary>
        /// Range 0 to 4, lower than the 10 to 100 range of ENEMY_DEPTH.
        /// </summary>
        public static float PROJECTILE_DEPTH { get { return SceneRenderer.GetRand(0, 4); } }
        public static float ENEMY_DEPTH { get { return SceneRenderer.GetRand(10, 100); } }

        public static float CHEST_COIN_DEPTH { get { return SceneRenderer.GetRand(105, 110); } }
        public static float PLAYER_DEPTH { get { return SceneRenderer.GetRand(105, 108); } }
        /// <summary>
        /// Fixed at 108, the top of the 105 to 108 range of PLAYER_DEPTH.
        /// </summary>
        public static float PLAYER_DEPTH_TEXT { get { return 108; } }
        public const float WEAPON_PARTICLE_DEPTH = -11;

        /// <summary>
        /// The sword range of 102 to 105 sits higher than the slash range of 101 to 102.
        /// </summary>
        public static float SWORD_DEPTH { get { return SceneRenderer.GetRand(102, 105); } }
        public static float SLASH_DEPTH { get { return SceneRenderer.GetRand(101, 102); } }
        public const float WEAPON_DEPTH = 101;
        public const float REPULSE_DEPTH = 1.9f;
        public const float TEXT_DEPTH = 222f;
        public const float STANDOUT_TEMP_TALL = 2000f;
    }
}
