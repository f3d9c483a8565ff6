/*
 * Runs the lobby where up to two of four controller slots join before a run. The constructor
 * builds the outfit images, four parked player slots, the menu buttons (which call back into the
 * Change and Depth methods) and the room's walls. A press of A in HandleInput only records a
 * pending slot in m_iActivatePlayer. Update then finishes the join once storage is ready: it reads
 * the slot's save, raises the depth cap and re-lays out the slots. Walking onto a sensor starts a
 * transition, and Update then builds the credits screen or calls StartGame, which gathers the
 * active players' choices and saves for a new StartScreen.
 */
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Renderer;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownRPGLike;

namespace Screens
{
    public class JoinScreen : Screen
    {
        /// <summary>
        /// Not read anywhere in the code shown; the transition timing lives in TransitionHelper.
        /// </summary>
        private const int TRANSITION_TIME = 300;
        private RenderSprite m_bg;
        /// <summary>
        /// The three lists below are parallel and indexed by outfit number. Index 0 is the blank
        /// placeholder used by slots that haven't joined, and indices 1 to 6 are the real outfits,
        /// so all three lists must always get the same number of entries.
        /// </summary>
        private List<SpriteImage> m_playerImages;
        private List<SpriteImage> m_playerImagesBlink;
        private List<Vector2> m_playerImgOffsets;
        private string[] playerNames;
        private string[] netWorths;
        private string[] autoAttack;
        /// <summary>
        /// The arrays below each hold one entry per controller slot, 0 to 3.
        /// </summary>
        private int[] m_iPlayerTransitionTimers;
        private PlayerData.Player[] m_players;
        private bool[] m_bPlayerActive;
        private int[] m_iOutfitIndex;
        private List<Enemies.MenuButtonEnemy> m_buttons;
        private string m_pressA;
        /// <summary>
        /// Depth moves in steps of 2 and is shown halved, so a stored 6 reads "Depth: 3"; it stays
        /// between 0 and max_depth.
        /// </summary>
        private int depth;
        /// <summary>
        /// Upper bound for depth, taken from the highest saved level of any joined player. It is
        /// capped at 99, or at 20 in trial mode, and starts at 0, so depth is stuck at 0 until a
        /// save raises it.
        /// </summary>
        private int max_depth;
        private Enemies.MenuButtonEnemy depthButton;
        private Enemies.MenuButtonEnemy autoattackButton;
        private Enemies.MenuButtonEnemy attackMeButton;
        private Enemies.MenuButtonEnemy timerbutton;
        private bool m_bPreSelect;
        private bool m_bStartGame;
        private TransitionHelper m_transition;
        private bool m_bLoadCredits;
        /// <summary>
        /// Slot whose join is waiting on storage, or -1 when none is pending; HandleInput sets it
        /// and Update clears it.
        /// </summary>
        private int m_iActivatePlayer;
        private bool m_bTimerOn;
        private RenderSprite m_pressAButton;
        public JoinScreen()
            : base(false, false, false)
        {
            this.max_depth = 0;
            this.m_iActivatePlayer = -1;
            this.m_bLoadCredits = false;
            this.m_transition = new TransitionHelper();
            // The screen starts from the transitioned-out state, which HandleInput needs before it
            // accepts any join.
            this.m_transition.TransitionOut();
            // These managers are reset here, so walls and sensors are made only after this point;
            // StartGame clears the physics again before it leaves.
            Physics.PhysicsObjectManager.Initialize();
            Weapons.PointProjectileManager.Initialize();
            Enemies.LootSpawnerManager.Initialize();
            this.depth = 0;
            this.m_bg = SpriteManager.GetSprite("images/joinScreen/joinScreen", SceneRenderer.GetScreenDim() / 2, DepthConsts.MENU_BG_DEPTH);
            this.m_playerImages = new List<SpriteImage>();
            this.m_playerImagesBlink = new List<SpriteImage>();
            this.m_playerImgOffsets = new List<Vector2>();
            this.m_playerImages.Add(SpriteManager.GetImage("images/joinScreen/blankPlayer"));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/joinScreen/blankPlayer"));
            this.m_playerImgOffsets.Add(new Vector2(0, 0));
            //original warrior
            this.m_playerImages.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(176, 371, 32, 32)));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(176, 321, 32, 32)));
            this.m_playerImgOffsets.Add(new Vector2(0, 0));
            //knight
            this.m_playerImages.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(244, 371, 32, 33)));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(244, 321, 32, 33)));
            this.m_playerImgOffsets.Add(new Vector2(0, 0));
            //mage
            this.m_playerImages.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(210, 371, 32, 32)));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(210, 321, 32, 32)));
            this.m_playerImgOffsets.Add(new Vector2(0, -0.5f));
            //ninja
            this.m_playerImages.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(278, 366, 38, 38)));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(278, 316, 38, 38)));
            this.m_playerImgOffsets.Add(new Vector2(0, 1));
            //bard
            this.m_playerImages.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(368, 363, 36, 40)));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(368, 313, 36, 40)));
            this.m_playerImgOffsets.Add(new Vector2(0, 3));
            //archer
            this.m_playerImages.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(321, 368, 36, 37)));
            this.m_playerImagesBlink.Add(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(321, 318, 36, 37)));
            this.m_playerImgOffsets.Add(new Vector2(-1, -0.5f));
            this.m_iOutfitIndex = new int[4];
            this.m_players = new PlayerData.Player[4];
            this.playerNames = new string[4];
            this.netWorths = new string[4];
            this.autoAttack = new string[4];
            this.m_iPlayerTransitionTimers = new int[4];
            this.m_bPlayerActive = new bool[4];
            // Slot positions come from -225 + min(i+1, 2) * 150. Slot 0 gets -75 and slots 1 to 3
            // all get +75, stacked on one spot, 170 above centre. Every slot starts static with
            // the blank outfit and default labels.
            for (int i = 0; i < 4; i++)
            {
                this.m_players[i] = new PlayerData.Player(i, SceneRenderer.GetScreenDim() / 2 + new Vector2(-225 + Math.Min(i + 1, 2) * 150, -170), null, false, 0, 1, 0);
                this.m_players[i].SetGraphic(this.m_playerImages[0], this.m_playerImagesBlink[0], this.m_playerImgOffsets[0]);
                this.m_players[i].Static = true;
                this.m_iPlayerTransitionTimers[i] = 0;
                this.playerNames[i] = "Player" + i;
                this.m_bPlayerActive[i] = false;
                this.netWorths[i] = "Net Worth: 0";
                this.autoAttack[i] = "Auto attack: On";
            }

            // Each button is given a callback that receives the player index, and the button list
            // is both updated and drawn each frame. The depth, auto-attack, colour and timer
            // buttons are also kept in fields so their text or colour can be changed later.
            this.m_buttons = new List<Enemies.MenuButtonEnemy>();

            int sy = 30;
            // Button offsets are subtracted from the screen centre, so a negative Y such as -50 +
            // sy = -20 puts the button below centre.
            this.m_buttons.Add(new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/genericButton", SceneRenderer.GetScreenDim() / 2 - new Vector2(230, -50 + sy), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(ChangeOutfit)));
            this.m_buttons.Last().SetText("Change Outfit");

            this.depthButton = new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/genericButton", SceneRenderer.GetScreenDim() / 2 - new Vector2(230, 20 + sy), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(DepthUp));
            this.m_buttons.Add(this.depthButton);
            this.depthButton.SetText("Depth: " + this.depth);
            // The left arrow steps depth down and the right arrow steps it up, the same as
            // pressing the depth button itself.
            this.m_buttons.Add(new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/arrowButtonLeft", SceneRenderer.GetScreenDim() / 2 - new Vector2(300, 70 + sy), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(DepthDown)));
            this.m_buttons.Add(new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/arrowButton", SceneRenderer.GetScreenDim() / 2 - new Vector2(200, 70 + sy), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(DepthUp)));

            // Never changed here; it is only passed on to StartScreen.
            this.m_bPreSelect = true;
            this.autoattackButton = new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/genericButton", SceneRenderer.GetScreenDim() / 2 - new Vector2(230, -190 + sy), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(ChangeAutoAttack));
            this.m_buttons.Add(this.autoattackButton);
            this.autoattackButton.SetText("Auto Attack");

            this.attackMeButton = new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/genericButton", SceneRenderer.GetScreenDim() / 2 + new Vector2(210, -85), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(ChangeColor));
            this.m_buttons.Add(this.attackMeButton);
            this.attackMeButton.SetText("Attack me!");
            this.attackMeButton.Color = Color.Aqua;

            this.timerbutton = new Enemies.MenuButtonEnemy(
                SpriteManager.GetSprite("images/joinScreen/genericButton", SceneRenderer.GetScreenDim() / 2 - new Vector2(230, -120 + sy), -0.1f),
                new Enemies.MenuButtonEnemy.ButtonEvent(ChangeShopTimer));
            this.m_buttons.Add(this.timerbutton);
            this.timerbutton.SetText("Shop Timer: OFF");

            // Must run after m_bg is created, because every rectangle is placed from the
            // background's top-left corner.
            this.MakeStaticGeom();

            this.m_bTimerOn = false;

            this.m_pressA = "Press A";
            this.m_bStartGame = false;
            MusicPlayer.Mp3MusicPlayer.Initialize("music/brookfield/hero", true, true);

            this.m_pressAButton = SpriteManager.GetSprite("images/joinScreen/pressA", SceneRenderer.GetScreenDim() / 2, 100);
            // The big "Press A" prompt takes the first player colour and is drawn only while no
            // slot is active.
            this.m_pressAButton.Color = GSymbols.PLAYER_COLORS[0];
        }

        /// <summary>
        /// Builds solid walls around the playable floor of the background, plus two sensor areas
        /// below it. The first sensor starts the game and the second opens the credits. All
        /// coordinates are pixel offsets from the background's top-left corner (ax, ay), found from
        /// its centre position minus half its size.
        /// </summary>
        public void MakeStaticGeom()
        {
            // Example: a 1280x720 background centred at (640, 360) gives ax = 0 and ay = 0, so the
            // right wall begins at x 1041.
            int ax = (int)(this.m_bg.Position.X - this.m_bg.SurfaceScale.X / 2);
            int ay = (int)(this.m_bg.Position.Y - this.m_bg.SurfaceScale.Y / 2);

            Physics.PhysicalRepresentation geom = null;
            //right conveyer belt
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax+618, ay + 332, 450, 175), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;

            //up
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax, ay, (int)this.m_bg.SurfaceScale.X, 154), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;
            //left
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax, ay, 241, (int)this.m_bg.SurfaceScale.Y), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;
            //right
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax + 1041, ay, 239, (int)this.m_bg.SurfaceScale.Y), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;
            //bottom
            //left
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax, ay + 654, 441, 500), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;
            //middle
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax + 641, ay + 654, 200, 500), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;
            //right
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax + 941, ay + 654, 339, 500), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Static = true;

            //special start game button
            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax+372, ay + 741, 341, 500), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Sensor = true;
            geom.SetCollisionHandler(StartGameCollide);

            geom = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle(ax + 798, ay + 741, 200, 500), Physics.PhysicsObjectManager.WallCollisionGroup());
            geom.Sensor = true;
            geom.SetCollisionHandler(CreditScreenCollide);
        }

        /// <summary>
        /// Fires when something overlaps the start sensor. Only a geometry in the player collision
        /// group counts, and only the first time, because m_bStartGame latches. It only starts the
        /// fade; Update calls StartGame once the fade is fully in.
        /// </summary>
        public bool StartGameCollide(Geom g1, Geom g2, ContactList l)
        {
            if (g2.CollisionCategories == Physics.PhysicsObjectManager.PlayerCollisionGroup() && !this.m_bStartGame)
            {
                this.m_bStartGame = true;
                this.m_transition.TransitionIn();
            }

            return true;
        }

        /// <summary>
        /// Same pattern as StartGameCollide for the credits sensor. m_bLoadCredits latches until
        /// OnRegainFocus clears it, and Update builds the CreditScreen once the fade is fully in.
        /// </summary>
        public bool CreditScreenCollide(Geom g1, Geom g2, ContactList l)
        {
            if (g2.CollisionCategories == Physics.PhysicsObjectManager.PlayerCollisionGroup() && !this.m_bLoadCredits)
            {
                this.m_transition.TransitionIn();
                this.m_bLoadCredits = true;
            }

            return true;
        }

        /// <summary>
        /// Runs when this screen is shown again after another one, for example after the credits.
        /// It moves every slot back to its default spot, fades back out, clears the credits flag
        /// and restarts the music, then applies the same layout used after a join.
        /// </summary>
        public override void OnRegainFocus(string info)
        {
            for (int i = 0; i < 4; i++)
            {
                this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(-225 + Math.Min(i + 1, 2) * 150, -170);
                this.m_transition.TransitionOut();
                this.m_bLoadCredits = false;
            }
            // The final argument differs from the constructor's call, which passes true.
            MusicPlayer.Mp3MusicPlayer.Initialize("music/brookfield/hero", true, false);

            int numActive = 0;
            for (int i = 0; i < 4; i++)
            {
                if (this.m_bPlayerActive[i])
                {
                    numActive++;
                }
            }

            int count = 0;
            for (int i = 0; i < 4; i++)
            {
                // This is the same layout as in Update, except that with two active players each
                // active one is placed explicitly: the first in slot order at -75 and the second
                // at +75. This is needed because the loop above has just reset everyone to the
                // default slots.
                if (numActive == 1)
                {
                    if (this.m_bPlayerActive[i])
                    {
                        this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(-75, -170);
                    }
                    else
                    {
                        this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(75, -170);
                    }
                }
                else if (numActive == 2)
                {
                    if (!this.m_bPlayerActive[i])
                    {
                        // Inactive slots are moved to x +2775 from centre, far to the right of the
                        // two joined players.
                        this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(2775, -170);
                    }
                    else
                    {
                        count++;
                        if (count == 1)
                        {
                            this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(-75, -170);
                        }
                        else
                        {
                            this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(75, -170);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes this screen and hands the joined players to a new StartScreen. Every list it
        /// passes is built in slot order over active slots only, so with slots 1 and 3 joined,
        /// entry 0 of each list belongs to slot 1. Update only calls it once storage isn't busy.
        /// </summary>
        public void StartGame()
        {
            Game1.PopScreen("");
            List<SpriteImage> imgs = new List<SpriteImage>();
            List<SpriteImage> imgsB = new List<SpriteImage>();
            List<Vector2> offsets = new List<Vector2>();
            List<Weapons.PlayerSaveData> data = new List<Weapons.PlayerSaveData>();

            bool isRetrieving;
            // If no storage device is connected, data is passed on as an empty list. If any load
            // throws, it is passed as null instead, so StartScreen receives both cases.
            StorageDevice storageDevice = Game1.GetStorageDevice(out isRetrieving);
            if (!isRetrieving && storageDevice != null && storageDevice.IsConnected)
            {
                try
                {
                    using (StorageContainer storageContainer = storageDevice.OpenContainer(Constants.CONTAINER_NAME))
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (this.m_bPlayerActive[i])
                            {
                                data.Add(new Weapons.PlayerSaveData());
                                data.Last().LoadData(storageDevice, storageContainer, i);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    data = null;
                }
            }

            List<bool> activeAutoAttacks = new List<bool>();
            for (int i = 0; i < 4; i++)
            {
                if (this.m_bPlayerActive[i])
                {
                    // Each active slot's outfit number picks the matching entries from the three
                    // parallel outfit lists.
                    imgs.Add(this.m_playerImages[this.m_iOutfitIndex[i]]);
                    imgsB.Add(this.m_playerImagesBlink[this.m_iOutfitIndex[i]]);
                    offsets.Add(this.m_playerImgOffsets[this.m_iOutfitIndex[i]]);

                    activeAutoAttacks.Add(m_players[i].AutoAttack);
                }
            }
            // The walls and sensors built for this screen are cleared before the next screen is
            // constructed.
            Physics.PhysicsObjectManager.Clear();
            new StartScreen(this.m_bPlayerActive, imgs, imgsB, offsets, data, this.depth, this.m_bPreSelect, this.max_depth, activeAutoAttacks, this.m_bTimerOn);
        }

        /// <summary>
        /// Steps the slot to its next outfit and wraps past the end back to 1, so the blank image
        /// at 0 is never chosen again. With 7 entries, outfit 6 becomes 7, which is out of range,
        /// so it becomes 1.
        /// </summary>
        public void ChangeOutfit(int playerIndex)
        {
            this.m_iOutfitIndex[playerIndex] = (this.m_iOutfitIndex[playerIndex] + 1);
            if (this.m_iOutfitIndex[playerIndex] >= this.m_playerImgOffsets.Count)
            {
                this.m_iOutfitIndex[playerIndex] = 1;
            }
            this.m_players[playerIndex].SetGraphic(this.m_playerImages[this.m_iOutfitIndex[playerIndex]], this.m_playerImagesBlink[this.m_iOutfitIndex[playerIndex]], this.m_playerImgOffsets[this.m_iOutfitIndex[playerIndex]]);
        }

        /// <summary>
        /// Raises depth by one displayed step and wraps to 0 past the cap. Example with max_depth
        /// 10: 8 goes to 10 (shown as 5), and 10 goes to 12, which is over the cap, so it wraps to
        /// 0. With the starting cap of 0, depth stays at 0.
        /// </summary>
        public void DepthUp(int playerIndex)
        {
            this.depth += 2;
            if (this.depth > this.max_depth)
            {
                this.depth = 0;
            }
            this.depthButton.SetText("Depth: " + (this.depth / 2));
        }

        /// <summary>
        /// Gives the "Attack me!" button a random colour, with each channel drawn from
        /// SceneRenderer.GetRand(0, 1); nothing else reads that colour.
        /// </summary>
        public void ChangeColor(int playerIndex)
        {
            this.attackMeButton.Color = new Color(SceneRenderer.GetRand(0,1), SceneRenderer.GetRand(0, 1), SceneRenderer.GetRand(0, 1));
        }

        /// <summary>
        /// A single timer setting shared by all players; it is passed to StartScreen as m_bTimerOn.
        /// </summary>
        public void ChangeShopTimer(int playerIndex)
        {
            this.m_bTimerOn = !this.m_bTimerOn;
            if (this.m_bTimerOn)
            {
                this.timerbutton.SetText("Shop Timer: ON");
            }
            else
            {
                this.timerbutton.SetText("Shop Timer: OFF");
            }
        }

        /// <summary>
        /// Flips the pressing player's own auto-attack flag, which StartGame passes on per player.
        /// The matching label is changed to match, and Draw colours it lime when on and red when
        /// off.
        /// </summary>
        public void ChangeAutoAttack(int playerIndex)
        {
            this.m_players[playerIndex].AutoAttack = !this.m_players[playerIndex].AutoAttack;
            if (m_players[playerIndex].AutoAttack)
            {
                autoAttack[playerIndex] = "Auto attack: On";
            }
            else
            {
                autoAttack[playerIndex] = "Auto attack: Off";
            }
        }

        public void ChangePreSet(int playerIndex)
        {
        }

        /// <summary>
        /// Lowers depth by one step and wraps below 0 to max_depth itself. An odd cap is not
        /// rounded: with max_depth 7, the sequence 0 goes to 7 (shown 3), then 5, 3, 1, and then -1
        /// wraps back to 7.
        /// </summary>
        public void DepthDown(int playerIndex)
        {
            this.depth -= 2;
            if (this.depth < 0)
            {
                this.depth = this.max_depth;
            }
            this.depthButton.SetText("Depth: " + (this.depth / 2));
        }

        /// <summary>
        /// The menu uses the whole screen as one viewport, with the camera centred, so
        /// screen-centre offsets elsewhere line up with world positions.
        /// </summary>
        public override void SetViewport(int pass)
        {
            SceneRenderer.SetViewport(new Vector2(0, 0), SceneRenderer.GetScreenDim(), true);
            SceneRenderer.MoveCamera(SceneRenderer.GetScreenDim() / 2, 0, 1);
        }

        /// <summary>
        /// Draws back to front in call order. The render depths also add i / 10, so slot 0 gets +0
        /// and slot 3 gets +0.3, keeping each slot's text on its own layer.
        /// </summary>
        public override void Draw(TimeTracker gameTime, int pass)
        {
            this.m_transition.Draw(gameTime);

            this.m_bg.Draw(gameTime);
            bool didActivate = false;
            for (int i = 0; i < 4; i++)
            {
                this.m_players[i].Draw(gameTime, false, this.m_bPlayerActive[i]);
                if (this.m_bPlayerActive[i])
                {
                    didActivate = true;
                    // Joined slots show net worth 50 above the sprite and auto-attack 80 above it,
                    // both at 0.8 scale. The width is scaled by 0.8 too, so each text stays
                    // centred on the player.
                    SceneRenderer.DrawString(fonts.debugFont, this.netWorths[i], this.m_players[i].Position + new Vector2(-0.8f * SceneRenderer.GetStringWidth(fonts.debugFont, this.netWorths[i]) / 2, -50), Color.White, new Vector2(0.8f, 0.8f), DepthConsts.MENU_PLAYER_DEPTH + i / 10f);

                    Color c = Color.Red;
                    if (m_players[i].AutoAttack)
                    {
                        c = Color.Lime;
                    }
                    SceneRenderer.DrawString(fonts.debugFont, this.autoAttack[i], this.m_players[i].Position + new Vector2(-0.8f * SceneRenderer.GetStringWidth(fonts.debugFont, this.autoAttack[i]) / 2, -80), c, new Vector2(0.8f, 0.8f), DepthConsts.MENU_PLAYER_DEPTH + i / 10f);
                }
                else
                {
                    // A slot that hasn't joined shows "Press A" 10 below its spot at full scale.
                    SceneRenderer.DrawString(fonts.debugFont, this.m_pressA, this.m_players[i].Position + new Vector2(-SceneRenderer.GetStringWidth(fonts.debugFont, this.m_pressA) / 2, 10), Color.White, new Vector2(1, 1), DepthConsts.MENU_PLAYER_DEPTH + i / 10f);
                }
            }

            if (!didActivate)
            {
                this.m_pressAButton.Draw(gameTime);
            }

            foreach (Enemies.MenuButtonEnemy b in this.m_buttons)
            {
                b.Draw(gameTime);
            }


        }

        /// <summary>
        /// Joins happen only while the screen is fully transitioned out, so no one can join during
        /// a fade to the game or the credits. A new join needs fewer than two active slots, no join
        /// already pending and an inactive slot. Once one slot is recorded, the rest of the loop in
        /// that frame can't queue a second one.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            int activeCount = 0;
            for (int i = 0; i < 4; i++)
            {
                if (this.m_bPlayerActive[i])
                {
                    activeCount++;
                }
            }

            if (this.m_transition.IsTransitionedOut)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (activeCount < 2 && ControlManager.PressedActivate(i) && this.m_iActivatePlayer == -1 && !this.m_bPlayerActive[i])
                    {
                        this.m_iActivatePlayer = i;

                        SoundEffect s = SoundManager.GetSoundEffect("sounds/menus/joinGame");
                        SoundManager.AddSoundToPlay(s, 1, 0, 0);

                        // Marks the joining slot as the menu owner before the global options are
                        // loaded.
                        ControlManager.ActiveMenuIndex = i;
                        Game1.LoadGlobalOptions();
                    }
                    // Only joined slots move; the others stay static and ignore input.
                    if (this.m_bPlayerActive[i])
                    {
                        this.m_players[i].HandleInput(gameTime); 
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_transition.Update(gameTime);
            // After the credits sensor's fade is fully in, a CreditScreen is constructed.
            if (this.m_bLoadCredits && this.m_transition.IsTransitionedIn)
            {
                new CreditScreen();
            }

            for (int i = 0; i < 4; i++)
            {
                this.m_players[i].Update(gameTime, null);
            }

            foreach (Enemies.MenuButtonEnemy b in this.m_buttons)
            {
                b.Update(gameTime);
            }


            // Physics steps after players and buttons update, and this is when the sensor handlers
            // fire.
            Physics.PhysicsObjectManager.Update(gameTime);

            // With no join pending, the start sensor's request runs once the fade is fully in and
            // storage isn't busy. Otherwise the pending join is processed below.
            if (this.m_iActivatePlayer == -1)
            {
                if (this.m_bStartGame && this.m_transition.IsTransitionedIn)
                {
                    bool isRetrieving;
                    Game1.GetStorageDevice(out isRetrieving);
                    if (!isRetrieving)
                    {
                        this.StartGame();
                    }
                }
            }
            else
            {
                bool isRetrieving;
                StorageDevice storageDevice = Game1.GetStorageDevice(out isRetrieving);

                int netWorth = 0;
                //try to load in the saved data
                if (!isRetrieving)
                {
                    if (storageDevice != null && storageDevice.IsConnected)
                    {

                        // A failed load is ignored and the join still goes ahead. If it fails
                        // before the coins are read, net worth stays 0 and the label keeps its
                        // default.
                        try
                        {
                            Weapons.PlayerSaveData sData = new Weapons.PlayerSaveData();
                            using (StorageContainer storageContainer = storageDevice.OpenContainer(Constants.CONTAINER_NAME))
                            {
                                sData.LoadData(storageDevice, storageContainer, this.m_iActivatePlayer);
                            }
                            netWorth = sData.GetCoins();
                            this.netWorths[this.m_iActivatePlayer] = "Net Worth: " + netWorth;
                            int oldMax = this.max_depth;
                            // The cap only grows, clamped to 99. Example: a saved level of 150
                            // with a cap of 10 gives min(99, 150) = 99, and trial mode then cuts
                            // that to 20.
                            this.max_depth = Math.Min(99, Math.Max(this.max_depth, sData.GetLevel()));
                            if (Game1.IsTrial())
                            {
                                this.max_depth = Math.Min(this.max_depth, 20);
                            }

                            // When the cap changes, depth is set to 0 and DepthDown is called.
                            // That wraps it to the new max_depth and updates the button text, so
                            // the newest depth is selected.
                            if (this.max_depth != oldMax)
                            {
                                this.depth = 0;
                                DepthDown(this.m_iActivatePlayer);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    this.m_bPlayerActive[this.m_iActivatePlayer] = true;
                    // The join outfit is the player index plus one, so players 0 to 3 start in
                    // outfits 1 to 4 and never in the blank image at index 0. The m_iOutfitIndex
                    // assignment below must store the same index, or the next ChangeOutfit steps
                    // from the wrong outfit.
                    this.m_players[this.m_iActivatePlayer].SetGraphic(this.m_playerImages[this.m_iActivatePlayer + 1], this.m_playerImagesBlink[this.m_iActivatePlayer + 1], this.m_playerImgOffsets[this.m_iActivatePlayer + 1]);
                    // Only joined slots become non-static and can be moved by physics.
                    this.m_players[this.m_iActivatePlayer].Static = false;
                    this.m_players[this.m_iActivatePlayer].GlobalCoins = netWorth;
                    this.m_iOutfitIndex[this.m_iActivatePlayer] = this.m_iActivatePlayer + 1;
                    this.playerNames[this.m_iActivatePlayer] = Game1.GetPlayerName(this.m_iActivatePlayer);
                    this.m_players[this.m_iActivatePlayer].Name = this.playerNames[this.m_iActivatePlayer];
                    // Clearing the pending slot here lets HandleInput accept the next join.
                    this.m_iActivatePlayer = -1;
                    int numActive = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (this.m_bPlayerActive[i])
                        {
                            numActive++;
                        }
                    }

                    // With one player, that player takes -75 and every other slot stacks at +75
                    // for the next join. With two players, the joined ones keep their spots and
                    // the rest are moved to x +2775.
                    for (int i = 0; i < 4; i++)
                    {
                        if (numActive == 1)
                        {
                            if (this.m_bPlayerActive[i])
                            {
                                this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(-75, -170);
                            }
                            else
                            {
                                this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(75, -170);
                            }
                        }
                        else if (numActive == 2 && !this.m_bPlayerActive[i])
                        {
                            this.m_players[i].Position = SceneRenderer.GetScreenDim() / 2 + new Vector2(2775, -170);
                        }
                    }
                }
            }
        }
    }
}
