/*
 * Runs one dungeon level per round for up to four local players, then carries their gear and coins
 * into the next, deeper level. A worker thread runs the physics step in lockstep with Update
 * through two auto-reset events, so the game logic and the physics never run at the same time.
 * Each frame is drawn in several passes: one viewport per player, then a minimap pass, then a
 * full-screen pass for the HUD, pause, options or death menus. A level ends when every player has
 * reached the exit or the end timer has run out and each has finished and saved the shop; then
 * InitNextRound builds the next map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayerData;
using Enemies;
using Items;
using TopDownRPGLike;
using Map;
using Renderer;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Weapons;

namespace Screens
{
    class StartScreen : Screen
    {
        /// <summary>
        /// Countdown length in milliseconds, since ElapsedMilli is subtracted from it each frame;
        /// 60000 ms is the 60 seconds shown in the starting timer text.
        /// </summary>
        private const int END_TIMER = 60000;
        /// <summary>
        /// Compact array with one entry per active player; index i is the player's screen slot, and
        /// the controller slot is passed separately into Player.
        /// </summary>
        private Player[] p;//player
        private List<EnemyBase> enemies;
        /// <summary>
        /// Collects enemies found dead during the enemy loop so they can be removed after it ends,
        /// because removing from a List inside its own foreach throws an exception.
        /// </summary>
        private List<EnemyBase> enemiesClearer;
        private MapBuilder mapBuilder;

        private int m_iNumPlayers;
        /// <summary>
        /// Indexed by controller slot; Initialize reads exactly four entries, so the array must
        /// hold at least four.
        /// </summary>
        private bool[] m_bActivePlayers;
        /// <summary>
        /// This list and the three image and offset lists below are indexed by compact player
        /// index, not by controller slot.
        /// </summary>
        private List<bool> m_bAutoAttacks;
        private List<SpriteImage> m_playerImages;
        private List<SpriteImage> m_playerImagesBlink;
        private List<Vector2> m_playerGfxOffsets;

        /// <summary>
        /// Frame time handed from Update to the physics thread; it is null until the first unpaused
        /// Update, and the physics thread uses that to delay its first step.
        /// </summary>
        private TimeTracker updateGameTime;

        /// <summary>
        /// Signalled by Update when a frame's logic is done, which releases the physics thread for
        /// one step.
        /// </summary>
        private AutoResetEvent myLock1;
        /// <summary>
        /// Starts signalled, so the first Update does not wait; the physics thread sets it after
        /// each step so the next Update can go on.
        /// </summary>
        private AutoResetEvent myLock2;

        /// <summary>
        /// Stays false for the first released physics step of a level, so physics starts one frame
        /// after the game logic.
        /// </summary>
        private bool startSim;
        private Thread physicsThread;
        private bool m_bExit;

        /// <summary>
        /// Advances by two per round; the displayed depth is half this value, so 6 shows as "Depth:
        /// 3".
        /// </summary>
        private int m_iLevelDepth;
        private int m_iSavedLevelDepth;

        private bool m_bUseFromStash;

        /// <summary>
        /// Milliseconds left once the first player has exited; it only counts down when the timer
        /// is enabled.
        /// </summary>
        private int m_iEndTimer;
        private string m_LevelNumText;
        private string m_EndTimerText;

        /// <summary>
        /// Set once any player passes the exit or the timer forces an end; from then on players out
        /// of lives are also marked as passed.
        /// </summary>
        private bool m_bPlayerExited;

        private TransitionHelper m_transition;

        /// <summary>
        /// Counts the first frames of a level; the transition is only updated once this exceeds 30.
        /// </summary>
        private int m_updatedCount;

        /// <summary>
        /// Set when all shops are done; it blocks player input and drives the transition into the
        /// next level.
        /// </summary>
        private bool m_bStartNextLevel;

        private bool m_bIsPaused;
        private bool m_bIsOpt;
        private RenderSprite m_pauseOverlay;
        /// <summary>
        /// Controller that opened the pause menu, and the only one that drives the pause and
        /// options menus.
        /// </summary>
        private int m_iPausedController;
        private PauseMenu m_pauseMenu;
        private OptMenu m_optMenu;

        private DeathScreen m_deathMenu;

        private RenderSprite m_blankOverlay;

        /// <summary>
        /// Enables the end-of-level countdown after the first player exits; when it is false, only
        /// reaching the exit ends the level.
        /// </summary>
        private bool m_bTimerEnabled;

        /// <summary>
        /// Uses items from the stash only if preSelect is set and, when save data is given, at
        /// least one save holds armor or weapon types. An empty save list also turns it off,
        /// because the loop finds no armed save.
        /// </summary>
        public StartScreen(bool[] playersActive, List<SpriteImage> playerImage, List<SpriteImage> playerImageBlink, List<Vector2> playerGfxOffsets, List<PlayerSaveData> saveData, int levelDepth, 
            bool preSelect, int savedLevelDepth, List<bool> autoAttacks, bool menuTimer):base(false, false, false)
        {
            List<String> files = new List<string>();
            files.Add("music/fenrovo/burning");
            files.Add("music/fenrovo/timefliesby");
            files.Add("music/fenrovo/cyber");
            files.Add("music/fenrovo/descent");
            // Starts four music tracks and fades them in before the level is built.
            MusicPlayer.Mp3MusicPlayer.Initialize(files, true, true);
            MusicPlayer.Mp3MusicPlayer.FadeIn();

            m_bTimerEnabled = menuTimer;

            m_iSavedLevelDepth = savedLevelDepth;
            m_iPausedController = 0;

            m_bUseFromStash = preSelect;

            if (saveData != null)
            {
                bool armedSave = false;
                for (int i = 0; i < saveData.Count; i++)
                {
                    if (saveData[i].m_lArmorTypes.Count > 0 || saveData[i].m_lWeaponTypes.Count > 0)
                    {
                        armedSave = true;
                        break;
                    }
                }
                if (!armedSave)
                {
                    m_bUseFromStash = false;
                }
            }

            m_bActivePlayers = playersActive;

            m_bAutoAttacks = autoAttacks;

            m_playerImages = playerImage;
            m_playerImagesBlink = playerImageBlink;
            m_playerGfxOffsets = playerGfxOffsets;

            m_iLevelDepth = levelDepth;
            // Stash mode first builds a level two depth steps lower, one displayed depth level
            // shallower, for the equip screens that Initialize opens.
            if (m_bUseFromStash)
            {
                m_iLevelDepth = m_iLevelDepth - 2;
            }
            m_transition = new TransitionHelper();

            Initialize(m_bUseFromStash, saveData);

            // Starter weapons use the levelDepth parameter, not the stash-adjusted field, so in
            // stash mode they match the depth passed in.
            for (int i = 0; i < m_iNumPlayers; i++)
            {
                p[i].SetStarterWeapon(levelDepth);
            }

            // The events must exist before the physics thread starts, because its loop waits on
            // myLock1 right away.
            myLock1 = new AutoResetEvent(false);
            myLock2 = new AutoResetEvent(true);

            physicsThread = new Thread(this.PhysicsThreadProc);
            physicsThread.Start();

            m_bExit = false;

            // Both overlays are 1280 by 1280 white squares, tinted and scaled to cover the
            // viewport; the pause overlay is black at half alpha.
            m_pauseOverlay = SpriteManager.GetSprite("images/whitesquare", new Vector2(), 4000);
            m_pauseOverlay.Color = Color.Black;
            m_pauseOverlay.Alpha = 0.5f;
            m_pauseOverlay.SurfaceScale = new Vector2(1280, 1280);

            m_blankOverlay = SpriteManager.GetSprite("images/whitesquare", new Vector2(), -100);
            m_blankOverlay.Color = Color.Gray;
            m_blankOverlay.SurfaceScale = new Vector2(1280, 1280);

            m_pauseMenu = new PauseMenu();
            m_optMenu = new OptMenu();

            // The death screen is told whether this is a single-player game.
            m_deathMenu = new DeathScreen(m_iNumPlayers == 1);
        }

        /// <summary>
        /// Worker loop: it waits for Update to release it, runs one physics step, then releases
        /// Update. Because each event wakes one waiter and resets, game logic and physics alternate
        /// strictly, one step each.
        /// </summary>
        public void PhysicsThreadProc()
        {
            // Pins this thread to hardware thread 3.
            physicsThread.SetProcessorAffinity(new int[] { 3 });
            while(!m_bExit)
            {
                myLock1.WaitOne();
                Game1.Profiler.StartTimer(ProfileTypes.PROF_PHYSICS);
                // EndPhysicsLoop also wakes this thread, so m_bExit is checked again after the
                // wait; a physics step is skipped when the wake-up came from shutdown and not from
                // a finished frame.
                if (!m_bExit)//prevents dumping the wrong frame
                {
                    if (startSim)
                    {
                        Physics.PhysicsObjectManager.Update(updateGameTime);
                    }
                    else if (updateGameTime != null)
                    {
                        startSim = true;
                    }
                }
                Game1.Profiler.EndTimer(ProfileTypes.PROF_PHYSICS);
                // Signalled even on the shutdown pass, so an Update waiting on myLock2 is not left
                // blocked.
                myLock2.Set();
            }
        }

        /// <summary>
        /// Sets the exit flag before signalling, so the woken thread sees it, skips physics and
        /// leaves its loop.
        /// </summary>
        public void EndPhysicsLoop()
        {
            m_bExit = true;
            myLock1.Set();
        }

        /// <summary>
        /// Keeps held and old weapons, old and held armor, items, coins and global coins across the
        /// rebuild. Found weapons and armor that did not come from storage are turned into coins
        /// first, so their value is included in the saved coin count; the found lists themselves
        /// are not carried over.
        /// </summary>
        public void InitNextRound()
        {
            ClearLevel();
            List<PlayerWeapon>[] lHeldWeapons = new List<PlayerWeapon>[m_iNumPlayers];
            List<PlayerArmor>[] lHeldArmor = new List<PlayerArmor>[m_iNumPlayers];
            List<PlayerWeapon>[] lOldWeapons = new List<PlayerWeapon>[m_iNumPlayers];
            List<PlayerArmor>[] lOldArmor = new List<PlayerArmor>[m_iNumPlayers];
            List<ItemBase>[] lHeldItems = new List<ItemBase>[m_iNumPlayers];
            int[] lCoins = new int[m_iNumPlayers];
            int[] lGlobalCoins = new int[m_iNumPlayers];
            for (int i = 0; i < m_iNumPlayers; i++)
            {
                lHeldWeapons[i] = p[i].HeldWeapons;
                lOldWeapons[i] = p[i].OldWeapons;
                lHeldItems[i] = p[i].HeldItems;
                foreach (PlayerWeapon w in p[i].FoundWeapons)
                {
                    if (!w.FromStorage)
                    {
                        p[i].Coins += w.CoinValue();
                    }
                }
                foreach (PlayerArmor a in p[i].FoundArmor)
                {
                    if (!a.FromStorage)
                    {
                        p[i].Coins += a.CoinValue();
                    }
                }
                lOldArmor[i] = p[i].OldArmor;
                lHeldArmor[i] = p[i].HeldArmor;
                lCoins[i] = p[i].Coins;
                lGlobalCoins[i] = p[i].GlobalCoins;
            }
            // Two steps per round keeps the depth even, so the displayed depth goes up by one.
            m_iLevelDepth++;
            m_iLevelDepth++;
            // Initialize creates new Player objects, so the saved lists and coins are written back
            // into them afterwards.
            Initialize(false, null);
            for (int i = 0; i < m_iNumPlayers; i++)
            {
                p[i].HeldWeapons = lHeldWeapons[i];
                p[i].OldWeapons = lOldWeapons[i];
                p[i].OldArmor = lOldArmor[i];
                p[i].HeldArmor = lHeldArmor[i];
                p[i].HeldItems = lHeldItems[i];
                p[i].Coins = lCoins[i];
                p[i].GlobalCoins = lGlobalCoins[i];
            }
            // Depth 100 is displayed depth 50; reaching it ends the run on the win screen, after
            // the new level has already been built.
            if (m_iLevelDepth >= 100)
            {
                ExitWinMenu();
                return;
            }
            // In the trial, displayed depth 2 or more, which is m_iLevelDepth 4 or more, opens the
            // upsell screen.
            if (m_iLevelDepth / 2 > 1 && Game1.IsTrial())
            {
                new UpsellScreen();
            }
        }

        /// <summary>
        /// Resets all per-level state, reinitializes the physics, projectile and loot managers,
        /// builds a new map and creates the players and enemies. When preSelect is set, each player
        /// gets an equip screen and no enemies or chests are spawned.
        /// </summary>
        public void Initialize(bool preSelect, List<PlayerSaveData> saveData)
        {
            m_bIsPaused = false;
            m_bIsOpt = false;
            m_bStartNextLevel = false;
            m_updatedCount = 0;
            m_transition.TransitionOut();
            m_bPlayerExited = false;
            m_iEndTimer = END_TIMER;
            m_EndTimerText = "Time left: " + "60";
            m_LevelNumText = "Depth: " + ((m_iLevelDepth / 2).ToString());
            startSim = false;
            enemiesClearer = new List<EnemyBase>(10);
            Physics.PhysicsObjectManager.Initialize();

            PointProjectileManager.Initialize();
            LootSpawnerManager.Initialize();

            // A random level type is picked first, then fixed depths override it: dungeon below
            // depth 1, forest at 2, ice at 4, and pyramid at 6 only in the trial.
            LEVEL_TYPES eLevelType = (LEVEL_TYPES)(int)Math.Floor(SceneRenderer.GetRand(0, 5));
            if (m_iLevelDepth < 1)
            {
                eLevelType = LEVEL_TYPES.DUNGEON;
            }
            else if (m_iLevelDepth == 2)
            {
                eLevelType = LEVEL_TYPES.FOREST;
            }
            else if (m_iLevelDepth == 4)
            {
                eLevelType = LEVEL_TYPES.ICE;
            }
            else if (m_iLevelDepth == 6 && Game1.IsTrial())
            {
                eLevelType = LEVEL_TYPES.PYRAMID;
            }
            mapBuilder = new MapBuilder(preSelect, eLevelType, m_iLevelDepth);

            // Counts the active flags among the first four controller slots; for example {false,
            // true, false, true} gives two players.
            m_iNumPlayers = 0;
            for (int i = 0; i < 4; i++)
            {
                if (m_bActivePlayers[i])
                {
                    m_iNumPlayers++;
                }
            }
            p = new Player[m_iNumPlayers];
            int realI = -1;
            for (int i = 0; i < m_iNumPlayers; i++)
            {
                // Players are placed 32 units off a start position in a two-by-two square: slot 0
                // up-left, 1 up-right, 2 down-left, 3 down-right.
                Vector2 pos = mapBuilder.PullStartPos() - new Vector2(32, 32);
                if (i == 1)
                {
                    pos = mapBuilder.PullStartPos() + new Vector2(32, -32);
                }
                else if (i == 2)
                {
                    pos = mapBuilder.PullStartPos() + new Vector2(-32, 32);
                }
                else if (i == 3)
                {
                    pos = mapBuilder.PullStartPos() + new Vector2(32, 32);
                }
                // Maps the compact index to the controller slot by skipping inactive flags; with
                // {false, true, false, true}, player 0 gets slot 1 and player 1 gets slot 3.
                realI++;
                while (!m_bActivePlayers[realI])
                {
                    realI++;
                }
                // Save data is matched by compact index; a missing or null entry gives a fresh
                // player.
                PlayerSaveData save = null;
                if (saveData != null)
                {
                    if (saveData.Count > i)
                    {
                        if (saveData[i] != null)
                        {
                            save = saveData[i];
                        }
                    }
                }
                p[i] = new Player(realI, pos, save, m_bUseFromStash, m_iSavedLevelDepth, m_iNumPlayers, i);
                p[i].SetArmorProperties(new ObjectProperties(p[i], null));
                p[i].SetGraphic(m_playerImages[i], m_playerImagesBlink[i], m_playerGfxOffsets[i]);
                p[i].AutoAttack = m_bAutoAttacks[i];
                if (preSelect)
                {
                    p[i].SpawnEquipScreen(m_bUseFromStash, m_iNumPlayers, i);
                }
            }

            enemies = new List<EnemyBase>();

            if (!preSelect)
            {
                // Budget by depth: below 10 it is 400 plus 30 per depth step (depth 4 gives 520),
                // then 700, 900, 1000 and 1100 in steps; at 100 or more it stays 400.
                float enemyBudget = 400;
                if (m_iLevelDepth < 10)
                {
                    enemyBudget = 300 + (m_iLevelDepth * 30) + 100;
                }
                else if (m_iLevelDepth < 30)
                {
                    enemyBudget = 700;
                }
                else if (m_iLevelDepth < 60)
                {
                    enemyBudget = 900;
                }
                else if (m_iLevelDepth < 90)
                {
                    enemyBudget = 1000;
                }
                else if (m_iLevelDepth < 100)
                {
                    enemyBudget = 1100;
                }
                // Chests are added to the enemy list, so they are updated, drawn and removed like
                // enemies; depth 0 or below gets 3 chests, deeper levels get 10.
                int chestCount = 3;
                if (m_iLevelDepth > 0)
                {
                    chestCount = 10;
                }
                for (int i = 0; i < chestCount; i++)
                {
                    enemies.Add(new Chest(mapBuilder.PullEmpty(), 0, m_iLevelDepth));
                    enemies.Last().SetLevelNum(m_iLevelDepth);
                }
                // Shallow levels get a smaller budget: depth 0 keeps 3/16 of it (400 becomes 75).
                // Below 30 the factor is the floored value of depth/30 times 11 plus 5, over 16;
                // depth 4 gives 6/16, so 520 becomes 195.
                if (m_iLevelDepth == 0)
                {
                    enemyBudget *= 0.1875f;
                }
                else if (m_iLevelDepth < 30)
                {
                    enemyBudget *= ((int)((m_iLevelDepth / 30.0) * 11 + 5)) / 16.0f;
                }
                EnemySpawner.GenerateEnemies(m_iLevelDepth, eLevelType, enemyBudget, mapBuilder, enemies);
            }
            Game1.SetLevel(m_iLevelDepth);
        }

        /// <summary>
        /// Passes 0 to n-1 set up each player's view, pass n the minimap and pass n+1 the
        /// full-screen HUD, which matches the n+2 passes returned by NumDrawPasses.
        /// </summary>
        public override void SetViewport(int pass)
        {
            if (pass < m_iNumPlayers)
            {
                // Three or four players get half-size quadrants. Two players get side-by-side
                // halves, zoomed by screen height over 1024, so a 720-pixel-high screen gives
                // about 0.70; a player who has passed uses 1 for the loot screen.
                float scale = 1;
                if (m_iNumPlayers == 4 || m_iNumPlayers == 3)
                {
                    scale = 0.5f;
                }
                if (m_iNumPlayers == 2)
                {
                    scale = SceneRenderer.GetScreenDim().Y / 1024.0f;
                    if (p[pass].HasPassed)
                    {
                        scale = 1f;
                    }
                }
                // Quadrant order is top-left, top-right, bottom-left, bottom-right; in two-player
                // mode only the first two passes are used, as left and right halves.
                if (pass == 0)
                {
                    if (m_iNumPlayers != 2)
                    {
                        SceneRenderer.SetViewport(new Vector2(), new Vector2(SceneRenderer.GetScreenDim().X, SceneRenderer.GetScreenDim().Y) * scale, true);
                    }
                    else
                    {
                        SceneRenderer.SetViewport(new Vector2(), new Vector2(SceneRenderer.GetScreenDim().X * 0.5f, SceneRenderer.GetScreenDim().Y), true);
                    }
                }
                else if (pass == 1)
				{
                    if (m_iNumPlayers != 2)
                    {
                        SceneRenderer.SetViewport(new Vector2(SceneRenderer.GetScreenDim().X * scale, 0), new Vector2(SceneRenderer.GetScreenDim().X, SceneRenderer.GetScreenDim().Y) * scale, true);
                    }
                    else
                    {
                        SceneRenderer.SetViewport(new Vector2(SceneRenderer.GetScreenDim().X * 0.5f, 0), new Vector2(SceneRenderer.GetScreenDim().X * 0.5f, SceneRenderer.GetScreenDim().Y), true);
                    }
                }
                else if (pass == 2)
                {
                    SceneRenderer.SetViewport(new Vector2(0, SceneRenderer.GetScreenDim().Y * scale), new Vector2(SceneRenderer.GetScreenDim().X, SceneRenderer.GetScreenDim().Y) * scale, true);
                }
                else if (pass == 3)
                {
                    SceneRenderer.SetViewport(new Vector2(SceneRenderer.GetScreenDim().X * scale, SceneRenderer.GetScreenDim().Y * scale), new Vector2(SceneRenderer.GetScreenDim().X, SceneRenderer.GetScreenDim().Y) * scale, true);
                }
                // A player who has passed views a far-off point, so the loot screen is drawn
                // without the level showing behind it.
                if (p[pass].HasPassed)
                {
                    SceneRenderer.MoveCamera(new Vector2(-1000, -1000), 0f, scale);
                }
                else
                {
                    SceneRenderer.MoveCamera(p[pass].Position, 0f, scale);
                }
            }
            else if (pass == m_iNumPlayers)
            {
                if (m_iNumPlayers > 1)
                {
                    // With three players this pass fills the unused bottom-right quadrant, where
                    // Draw puts the blank overlay and the minimap.
                    if (pass == 3)
                    {
                        SceneRenderer.MoveCamera(new Vector2(), 0f, 1f);
                        SceneRenderer.SetViewport(new Vector2(SceneRenderer.GetScreenDim().X * 0.5f, SceneRenderer.GetScreenDim().Y * 0.5f), new Vector2(SceneRenderer.GetScreenDim().X, SceneRenderer.GetScreenDim().Y) * 0.5f, true);
                    }
                    else
                    {
                        SceneRenderer.MoveCamera(new Vector2(), 0f, 1f);
                        Vector2 mapDim = new Vector2(300, 300);
                        SceneRenderer.SetViewport(SceneRenderer.GetScreenDim() / 2 - mapDim / 2, mapDim, false);
                    }
                }
                else
                {
                    // One player: a 300 by 300 minimap centred on the quarter-screen point; at
                    // 1280 by 720 its corner is at (170, 30).
                    SceneRenderer.MoveCamera(new Vector2(), 0f, 1f);
                    Vector2 mapDim = new Vector2(300, 300);
                    SceneRenderer.SetViewport(SceneRenderer.GetScreenDim() / 4 - mapDim / 2, mapDim, false);
                }
            }
            else if (m_bIsPaused || m_bIsOpt)
            {
                SceneRenderer.MoveCamera(new Vector2(), 0f, 1f);
                Vector2 mapDim = SceneRenderer.GetScreenDim();
                SceneRenderer.SetViewport(new Vector2(), mapDim, false);
            }
            else
            {
                // When no player has lives left, the HUD pass covers the whole screen for the
                // death menu.
                bool bDead = true;
                for (int i = 0; i < m_iNumPlayers; i++)
                {
                    if (p[i].Lives() > 0)
                    {
                        bDead = false;
                    }
                }
                if (bDead)
                {
                    SceneRenderer.MoveCamera(new Vector2(), 0f, 1f);
                    Vector2 mapDim = SceneRenderer.GetScreenDim();
                    SceneRenderer.SetViewport(new Vector2(), mapDim, false);
                }
                else
                {
                    SceneRenderer.MoveCamera(new Vector2(), 0f, 1f);
                    Vector2 mapDim = new Vector2(300, 140);
                    // The HUD box is 300 by 140, placed 250 pixels below the centre, and 30 pixels
                    // lower still on non-widescreen displays.
                    float widescreenOffset = 0;
                    if (!Game1.IsWideScreen())
                    {
                        widescreenOffset = 30f;
                    }
                    if (m_iNumPlayers > 1)
                    {
                        SceneRenderer.SetViewport(SceneRenderer.GetScreenDim() / 2 - mapDim / 2 + new Vector2(0, 250 + widescreenOffset), mapDim, false);
                    }
                    else
                    {
                        // One player: the box is moved right by 40% of the screen width minus half
                        // its own width, 362 pixels on a 1280-wide screen.
                        float xoffset = SceneRenderer.GetScreenDim().X * 0.4f - mapDim.X / 2;
                        SceneRenderer.SetViewport(SceneRenderer.GetScreenDim() / 2 - mapDim / 2 + new Vector2(xoffset, 250 + widescreenOffset), mapDim, false);
                    }
                }
            }
        }

        public override void Draw(TimeTracker gameTime, int pass)
        {
            Game1.Profiler.StartTimer(ProfileTypes.PROF_STARTDRAW);
            // The transition is drawn on every pass, so each viewport fades together.
            m_transition.Draw(gameTime);
            if (pass < m_iNumPlayers)
            {
                if (p[pass].HasPassed)
                {
                    // A player who has passed sees only the loot screen, while the others still
                    // play.
                    p[pass].DrawLootScreen(gameTime, m_iNumPlayers);
                }
                else
                {
                    for (int i = 0; i < m_iNumPlayers; i++)
                    {
                        if (!p[i].HasPassed)
                        {
                            p[i].Draw(gameTime, pass == i, true);
                        }
                    }
                    mapBuilder.Draw(gameTime);
                    LootSpawnerManager.Draw(gameTime);
                    foreach (EnemyBase e in enemies)
                    {
                        e.Draw(gameTime);
                    }
                    PointProjectileManager.Draw(gameTime);
                }
            }
            else if (pass == m_iNumPlayers)
            {
                // The minimap is hidden once every player has passed.
                bool allPassed = true;
                for (int i = 0; i < m_iNumPlayers; i++)
                {
                    if (!p[i].HasPassed)
                    {
                        allPassed = false;
                    }
                }
                if (!allPassed)
                {
                    mapBuilder.DrawMinimap(gameTime, p);
                }
                if (pass == 3)
                {
                    m_blankOverlay.Position = SceneRenderer.GetCameraPosition();
                    m_blankOverlay.Draw(gameTime);
                }
            }
            else if (m_bIsPaused || m_bIsOpt)
            {
                m_pauseOverlay.Position = SceneRenderer.GetCameraPosition();
                m_pauseMenu.Pass = pass;
                m_pauseOverlay.Draw(gameTime);
                if (m_bIsPaused)
                {
                    m_pauseMenu.Draw(gameTime);
                }
                else
                {
                    m_optMenu.Draw(gameTime);
                }
            }
            else
            {
                bool bDead = true;
                for (int i = 0; i < m_iNumPlayers; i++)
                {
                    if (p[i].Lives() > 0)
                    {
                        bDead = false;
                    }
                }
                if (bDead)
                {
                    m_pauseOverlay.Position = SceneRenderer.GetCameraPosition();
                    m_deathMenu.Pass = pass;
                    m_pauseOverlay.Draw(gameTime);
                    m_deathMenu.Draw(gameTime);
                }
                else
                {
                    // The countdown is shown only after someone has exited, while the timer is
                    // enabled and above zero. With more than one player it sits 30 units above the
                    // depth text, and with one player it takes that text's place.
                    if (m_bPlayerExited)
                    {
                        if (m_bTimerEnabled)
                        {
                            if (m_iEndTimer > 0)
                            {
                                float yoffset = -30;
                                if (m_iNumPlayers == 1)
                                {
                                    yoffset = 0;
                                }
                                SceneRenderer.DrawString(fonts.FONT_KEY, m_EndTimerText, new Vector2(-100, yoffset), Color.White, 2000);
                            }
                        }
                    }
                    if (m_iLevelDepth >= 0)
                    {
                        if (m_iNumPlayers > 1 || !m_bPlayerExited)
                        {
                            SceneRenderer.DrawString(fonts.FONT_KEY, m_LevelNumText, new Vector2(-100, 0), Color.White, 2000);
                        }
                    }
                }
            }
            Game1.Profiler.EndTimer(ProfileTypes.PROF_STARTDRAW);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_bIsPaused)
            {
                // Only the controller that paused can work the pause and options menus.
                m_pauseMenu.HandleInput(gameTime, m_iPausedController);
                if (m_pauseMenu.Unpaused())
                {
                    m_bIsPaused = false;
                }
                else if (m_pauseMenu.ExitMainMenu())
                {
                    ExitMainMenu();
                }
            }
            else if (m_bIsOpt)
            {
                m_optMenu.HandleInput(gameTime, m_iPausedController);
                if (m_optMenu.Unpaused())
                {
                    m_bIsOpt = false;
                }
            }
            else
            {
                bool bDead = true;
                for (int i = 0; i < m_iNumPlayers; i++)
                {
                    if (p[i].Lives() > 0)
                    {
                        bDead = false;
                    }
                }
                if (bDead)
                {
                    // Every player's controller is passed to the death menu, so any of them can
                    // choose an option.
                    for (int i = 0; i < m_iNumPlayers; i++)
                    {
                        m_deathMenu.HandleInput(gameTime, p[i].GetControllerId());
                    }
                    if (m_deathMenu.ExitMainMenu())
                    {
                        ExitMainMenu();
                    }
                }
                else
                {
                    // Player input stops once the move to the next level has started, but the
                    // pause checks below still run.
                    if (!m_bStartNextLevel)
                    {
                        // H restores 2000 health to each player.
                        if (ControlManager.KeyPressed(Keys.H))
                        {
                            for (int i = 0; i < m_iNumPlayers; i++)
                            {
                                p[i].Heal(2000);
                            }
                        }
                        // O opens the physics settings menu, driven by the last controller to pause.
                        if (ControlManager.KeyPressed(Keys.O))
                        {
                            m_optMenu.Pause();
                            m_bIsOpt = true;
                        }
                        for (int i = 0; i < m_iNumPlayers; i++)
                        {
                            p[i].HandleInput(gameTime);
                        }
                    }
                    // A Start press or a disconnected controller pauses the game, but only for a
                    // player still in the level and after the opening transition has finished. If
                    // several players trigger it in one frame, the last one becomes the
                    // controlling player.
                    for (int i = 0; i < m_iNumPlayers; i++)
                    {
                        if (ControlManager.PressedStart(p[i].GetControllerId()) || !ControlManager.ControlConn(p[i].GetControllerId()))
                        {
                            if (!p[i].HasPassed && m_transition.IsTransitionedOut)
                            {
                                m_pauseMenu.Pause();
                                m_bIsPaused = true;
                                m_iPausedController = p[i].GetControllerId();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one frame of logic, then lets the physics thread take one step. While paused, in
        /// options or with everyone dead, only the active menu updates and no handshake happens, so
        /// the physics thread stays blocked.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            bool bDead = true;
            for (int i = 0; i < m_iNumPlayers; i++)
            {
                if (p[i].Lives() > 0)
                {
                    bDead = false;
                }
            }
            if (m_bIsPaused)
            {
                m_pauseMenu.Update(gameTime);
            }
            else if (m_bIsOpt)
            {
                m_optMenu.Update(gameTime);
            }
            else if (bDead)
            {
                m_deathMenu.Update(gameTime);
            }
            else
            {
                // Waits for the previous physics step to finish before touching shared game state.
                myLock2.WaitOne();

                Game1.Profiler.StartTimer(ProfileTypes.PROF_STARTUPDATE);

                updateGameTime = gameTime;
                // The first 31 updates of a level skip the transition, so it starts only after a
                // short delay.
                if (m_updatedCount > 30)
                {
                    m_transition.Update(gameTime);
                }
                else
                {
                    m_updatedCount++;
                }

                mapBuilder.Update(gameTime, p);
                PointProjectileManager.Update(gameTime);
                for (int i = 0; i < m_iNumPlayers; i++)
                {
                    p[i].Update(gameTime, mapBuilder);
                    // Positions are registered with the map only when physics is not in
                    // player-driven update mode; disabled enemies are never registered.
                    if (!Physics.PhysicsObjectManager.UpdateByPlayerMode)
                    {
                        mapBuilder.RegisterPosition(p[i].Position);
                    }
                }
                LootSpawnerManager.Update(gameTime);
                Enemies.Attachabales.ProjectileLauncher.UpdateDoll(gameTime);
                foreach (EnemyBase e in enemies)
                {
                    e.Update(gameTime);
                    if (!e.IsAlive())
                    {
                        enemiesClearer.Add(e);
                    }
                    if (!Physics.PhysicsObjectManager.UpdateByPlayerMode && e.Enabled)
                    {
                        mapBuilder.RegisterPosition(e.Position);
                    }
                }
                // Dead enemies are removed only after the enemy loop ends, because removing them
                // inside it would change the list while it is being enumerated.
                foreach (EnemyBase e in enemiesClearer)
                {
                    RemoveEnemy(e);
                }
                enemiesClearer.Clear();

                int initialTimerPos;
                // The text is rebuilt only when the whole-second value changes: 60000 minus 16 ms
                // gives 59984, so 60 becomes 59 and it shows "Time left: 59". Play time is
                // recorded only while no countdown is running.
                if (m_bPlayerExited && m_bTimerEnabled)
                {
                    initialTimerPos = m_iEndTimer;
                    m_iEndTimer -= gameTime.ElapsedMilli;
                    if (initialTimerPos / 1000 != m_iEndTimer / 1000)
                    {
                        m_EndTimerText = "Time left: " + (m_iEndTimer / 1000).ToString();
                    }
                }
                else
                {
                    Game1.RecordPlayTime(gameTime.ElapsedMilli);
                }

                bool allShopsCompleted = true;
                bool allShopsSaved = true;
                for (int i = 0; i < m_iNumPlayers; i++)
                {
                    // A player passes by standing on the exit with lives left, when the enabled
                    // timer runs out, or by being out of lives after someone else has exited; a
                    // timer expiry also forces each player's end.
                    if ((mapBuilder.IsOnExit(p[i].Position) && p[i].Lives() > 0) || 
                        ((m_iEndTimer < 0 && m_bTimerEnabled) || (m_bPlayerExited && p[i].Lives() == 0)))
                    {
                        p[i].HasPassed = true;
                        m_bPlayerExited = true;
                        if (m_iEndTimer < 0 && m_bTimerEnabled)
                        {
                            p[i].ForceEnd();
                        }
                    }
                    // A player who has not completed the shop also counts as not saved, so
                    // allShopsSaved implies allShopsCompleted.
                    if (!p[i].HasCompletedShop)
                    {
                        allShopsCompleted = false;
                        allShopsSaved = false;
                    }
                    else if (!p[i].HasSavedShop)
                    {
                        allShopsSaved = false;
                    }
                }

                // When all shops are done but some are unsaved, the first frame starts the
                // transition in. Once it has fully faded in, each unsaved player is saved with the
                // next level's depth, two steps deeper.
                if (allShopsCompleted && !allShopsSaved)
                {
                    if (m_transition.IsTransitionedIn && m_bStartNextLevel)
                    {
                        for (int i = 0; i < m_iNumPlayers; i++)
                        {
                            if (!p[i].HasSavedShop)
                            {
                                p[i].SaveData(m_iLevelDepth + 2);
                            }
                        }
                    }
                    if (!m_bStartNextLevel)
                    {
                        m_bStartNextLevel = true;
                        m_transition.TransitionIn();
                    }
                }
                else if (allShopsCompleted)
                {
                    // When all are saved, the flag is set if it is not already. Then, once the
                    // transition has finished fading in, the next round is built; until then the
                    // transition keeps advancing.
                    if (allShopsSaved)
                    {
                        if (!m_bStartNextLevel)
                        {
                            m_bStartNextLevel = true;
                        }
                        else if (m_transition.IsTransitionedIn)
                        {
                            InitNextRound();
                        }
                        else
                        {
                            m_transition.Update(gameTime);
                        }
                    }
                }

                Game1.Profiler.EndTimer(ProfileTypes.PROF_STARTUPDATE);
                // Releases the physics thread for one step on this frame's time.
                myLock1.Set();
            }
        }

        public void ClearLevel()
        {
            Physics.PhysicsObjectManager.Clear();
        }

        /// <summary>
        /// Clears physics before ending the loop, then creates the join screen; the win path below
        /// follows the same order.
        /// </summary>
        public void ExitMainMenu()
        {
            ClearLevel();
            Game1.PopScreen("");
            EndPhysicsLoop();
            new JoinScreen();
        }

        public void ExitWinMenu()
        {
            ClearLevel();
            Game1.PopScreen("");
            EndPhysicsLoop();
            new WinScreen();
        }

        /// <summary>
        /// Clears the enemy before dropping it from the list.
        /// </summary>
        public void RemoveEnemy(EnemyBase e)
        {
            e.Clear();
            enemies.Remove(e);
        }

        public override int NumDrawPasses()
        {
            // One pass per player, plus the minimap pass and the HUD pass.
            return m_iNumPlayers + 2;
        }
    }
}
