/*
 * Runs the game loop around a stack of screens kept in a static list. Update sends input to the
 * top screen and updates it, then walks down the list while each screen's HandleInputParent or
 * UpdateParent flag is set. Draw first draws the DrawParent chain below the top screen and then
 * the top screen, once per draw pass. Saving and loading of playtest options are requested through
 * static calls and completed on later frames by HandleSaveLoadOptions, once the asynchronous
 * storage-device selector has returned. Static counters hold play time, trial time and statistics,
 * and the gamer helpers find the signed-in gamer for a controller before messaging, purchasing or
 * reading a gamertag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TopDownRPGLike
{
    /// <summary>
    /// Most state is static, so other classes use the public static members without a game
    /// instance. m_stkScreens is only created in Initialize, so screen-stack calls need Initialize
    /// to have run first.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Advanced from each Update's GameTime and passed to sound, music and screen updates in
        /// place of the raw GameTime.
        /// </summary>
        TimeTracker m_tUpdateTracker;
        /// <summary>
        /// Advanced once per Draw and passed to screen and particle drawing.
        /// </summary>
        TimeTracker m_tDrawTracker;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Screen stack whose last element is the top. Update and Draw read from the end without
        /// checking the count, so the list must hold at least one screen whenever they run.
        /// </summary>
        private static List<Screens.Screen> m_stkScreens;

        private static BasicEffect basicEffect;
        private VertexDeclaration positionColorVertexDeclaration;
        private Matrix worldMatrix;
        private Matrix viewMatrix;
        /// <summary>
        /// Set in Initialize to a 1280-unit-wide area scaled to the viewport's aspect ratio, and
        /// handed to SceneRenderer.
        /// </summary>
        private static Rectangle projectionRect;
        private static Matrix projectionMatrix;
        private Vector2 cameraOffset;

        private Renderer.RenderSprite m_fps;
        /// <summary>
        /// Holds the texts "0" to "60", built once in LoadContent.
        /// </summary>
        private string[] m_fpsStrings;
        /// <summary>
        /// Holds at most the last 20 frame times in milliseconds; Draw averages them into
        /// avgDrawTime.
        /// </summary>
        private List<int> recentDrawTimes;
        private double avgDrawTime;

        /// <summary>
        /// Pending result of the storage-device selector. It stays set after completion, so the
        /// selector is not shown again until ResetSaveState clears it.
        /// </summary>
        static IAsyncResult getDeviceResult = null;
        static StorageDevice m_StorageDevice = null;
        static bool m_bSaveOptionsRequested = false;
        static bool m_bLoadOptionsRequested = false;
        static bool m_bAdvancedOptions = false;
        /// <summary>
        /// True between starting the selector and reading its result, so
        /// EndShowStorageDeviceSelector is called only once per selector.
        /// </summary>
        static bool m_bIsShowingDeviceSelector = false;
        /// <summary>
        /// Set by ExitGame and acted on at the start of the next Update.
        /// </summary>
        static bool m_bExit = false;

        Renderer.RenderSprite screenSprite;

        /// <summary>
        /// Whether the playtest questionnaire has opened. Saved and loaded with the options.
        /// </summary>
        static bool m_bMessageDisplayed;
        /// <summary>
        /// Minutes of play after which the questionnaire opens. GetPlayPercent multiplies it by
        /// 60000 to compare against play time.
        /// </summary>
        static int m_iMessageDisplayMinute;
        /// <summary>
        /// Total play time in milliseconds across saves. RecordPlayTime adds to it and
        /// GetTimePlayed turns it into whole minutes.
        /// </summary>
        static int m_iTimePlayed;
        /// <summary>
        /// Milliseconds played in trial mode. It only grows while IsTrial is true and is never
        /// saved.
        /// </summary>
        static int m_iTrialTimePlayed = 0;

        /**
         * Tracks whether progress is being saved or not.
         *  can't save: 
         *      Storage is unavailable
         *      User is using a guest profile
         *  can save:
         *      User is using a "not a guest" profile to play game
         */
        static bool m_bCanSave = false;

        /**
        * If we can't save, then display an error message once saying can't save.
        */
        static bool m_bDisplayedFailure = false;
        public static Profilehelper Profiler;

        /// <summary>
        /// Set once in the constructor from the default adapter and read back by IsWideScreen.
        /// </summary>
        static bool m_bIsWidescreen;

        /// <summary>
        /// Picks a 1280x720 back buffer on a widescreen adapter and 1024x768 otherwise. Option
        /// defaults are set here so the message fields hold values before any load finishes.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Components.Add(new GamerServicesComponent(this));

            if (GraphicsAdapter.DefaultAdapter.IsWideScreen)
            {
                m_bIsWidescreen = true;
                graphics.PreferredBackBufferHeight = 720;
                graphics.PreferredBackBufferWidth = 1280;
            }
            else
            {
                m_bIsWidescreen = false;
                graphics.PreferredBackBufferHeight = 768;
                graphics.PreferredBackBufferWidth = 1024;
            }

            Content.RootDirectory = "Content";
            SetOptionsDefault();
        }
        
        /// <summary>
        /// Builds the camera. The view looks from z=1 toward the origin, and the world shift to
        /// z=-1 keeps drawn geometry inside the near 1 to far 1000 range.
        /// </summary>
        protected override void Initialize()
        {
            Profiler = new Profilehelper();
            m_tUpdateTracker = new TimeTracker();
            m_tDrawTracker = new TimeTracker();
            ControlManager.Initialize();
            MathTools.VectorTools.Initialize();
            
            m_stkScreens = new List<Screens.Screen>();
            
            positionColorVertexDeclaration = VertexPositionColor.VertexDeclaration;
            basicEffect = new BasicEffect(this.GraphicsDevice);
            basicEffect.VertexColorEnabled = true;
            
            viewMatrix = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 1f), Vector3.Zero, Vector3.Up);

            // Scales the viewport so it is 1280 units wide. For 1024x768 the factor is
            // 1280/1024=1.25, so the height is 960, and the rectangle starts at (768-960)/2=-96,
            // centring the extra height. For 1280x720 the factor is 1, and the rectangle is
            // 0,0,1280,720.
            float fScreenHeight = (1280f / this.GraphicsDevice.Viewport.Width) *
                this.GraphicsDevice.Viewport.Height;
            projectionRect = new Rectangle(
                0,
                (int)((this.GraphicsDevice.Viewport.Height - fScreenHeight) / 2f), 
                1280,
                (int)fScreenHeight);
            // Passes Bottom as bottom and Top as top. Bottom is the larger number, so y grows
            // downward on screen, as in sprite coordinates.
            projectionMatrix = Matrix.CreateOrthographicOffCenter(projectionRect.Left, projectionRect.Right,
                projectionRect.Bottom, projectionRect.Top, 1f, 1000f);

            Renderer.SceneRenderer.SetProjectionRectSpace(projectionRect);

            cameraOffset = new Vector2(0f, 0f);

            worldMatrix = Matrix.CreateTranslation(0, 0, -1f);

            basicEffect.World = worldMatrix;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;

            m_stkScreens = new List<Screens.Screen>();

            recentDrawTimes = new List<int>();
            avgDrawTime = 0f;
            SoundEffect.MasterVolume = 0.7f;

            base.Initialize();
        }
        
        /// <summary>
        /// The renderer, sprite, sound and character managers are set up before any screen is
        /// built, and the screens below are built with them in place.
        /// </summary>
        protected override void LoadContent()
        {
            MediaPlayer.IsRepeating = false;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            Renderer.SceneRenderer.SetGraphicsDevice(GraphicsDevice, graphics, basicEffect, spriteBatch, this.Content);
            Renderer.SpriteManager.Initialize(GraphicsDevice, this.Content);
            SoundManager.Initialize(Content);
            Skeleton.CharacterResourceManager.Initialize(Content);

            // Each screen pushes itself onto the stack as it is built, so the splash lies over the
            // join room when the first frame runs.
            new Screens.JoinScreen();
            new Screens.SplashScreen(5000);

            // The fps sprite. Draw only changes its colour, which shows the average frame rate.
            m_fps = Renderer.SpriteManager.GetSprite("images/menus/circleinner", new Vector2(100f, 100f), 1f);
            m_fpsStrings = new string[61];
            for (int i = 0; i < 61; i++)
            {
                m_fpsStrings[i] = i.ToString();
            }

            // A 2x2 half-transparent sprite taken from the same image as the fps sprite.
            screenSprite = Renderer.SpriteManager.GetSprite("images/menus/circleinner", 
                new Rectangle(50, 50, 2, 2), new Vector2(0, 0), 0.9f);
            screenSprite.Alpha = 0.5f;

            Renderer.ParticleManager.Initialize();
            PlayerData.CharacterParticleSpawner.GlobalInitialize();
            Enemies.EnemySpawner.Initialize();
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Only sets a flag, so it can be called from anywhere during a frame. Exit is called at
        /// the start of the next Update.
        /// </summary>
        public static void ExitGame()
        {
            m_bExit = true;
        }

        /// <summary>
        /// Compares milliseconds, so the limit is 420 seconds of trial play, counted only while the
        /// game is in trial mode.
        /// </summary>
        public static bool TrialTimeUp()
        {
            return m_iTrialTimePlayed > 420 * 1000;
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // Every StartScreen on the stack is ended, since an error or upsell screen can be
            // above it when the window is closed; its physics thread would keep the process alive.
            foreach (Screens.StartScreen s in m_stkScreens.OfType<Screens.StartScreen>())
            {
                s.EndPhysicsLoop();
            }
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Trial time, the questionnaire check, exit, and pending save or load all run every frame,
        /// even while the Guide is showing. Input, sound, screens and particles pause while the
        /// Guide is visible. Music is updated either way and is told whether the Guide is visible.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            Profiler.StartTimer(ProfileTypes.PROF_UPDATE);
            if (IsTrial())
            {
                m_iTrialTimePlayed += gameTime.ElapsedGameTime.Milliseconds;
            }
            // The playtest questionnaire opens once, when play time reaches the message minute.
            if (!m_bMessageDisplayed && GetPlayPercent() >= 100)
            {
                m_bMessageDisplayed = true;
                new Screens.TestDataPrompt();
            }

            //If requesting in-game exit
            if (m_bExit)
            {
                this.Exit();
            }

            // Finishes any pending save or load once the storage selector has returned. Until then
            // this returns without doing anything.
            HandleSaveLoadOptions();

            
            m_tUpdateTracker.Update(gameTime);
           
            ControlManager.UpdateInput(gameTime);
            MusicPlayer.Mp3MusicPlayer.Update(m_tUpdateTracker, Guide.IsVisible);

            if (!Guide.IsVisible)
            {
                SoundManager.Update(m_tUpdateTracker);
                m_stkScreens.Last().HandleInput(m_tUpdateTracker);
                //Handle input for parent screens
                int iIndex = m_stkScreens.Count - 1;
                // Walks down from the top while the screen just handled asks for its parent to
                // handle input too. For example, with three screens where only the top sets
                // HandleInputParent, the top and middle screens handle input. The bottom screen
                // must not set the flag, or the index goes below zero.
                while (m_stkScreens[iIndex].HandleInputParent)
                {
                    iIndex--;
                    m_stkScreens[iIndex].HandleInput(m_tUpdateTracker);
                }

                m_stkScreens.Last().Update(m_tUpdateTracker);
                //Update parent screens
                iIndex = m_stkScreens.Count - 1;
                // Same walk as for input, but uses UpdateParent, so a screen can let its parent
                // update without passing input to it.
                while (m_stkScreens[iIndex].UpdateParent)
                {
                    iIndex--;
                    m_stkScreens[iIndex].Update(m_tUpdateTracker);
                }

                Renderer.ParticleManager.Update(m_tUpdateTracker);
            }
            
            base.Update(gameTime);

            Profiler.EndTimer(ProfileTypes.PROF_UPDATE);
        }

        /// <summary>
        /// Every batch is begun in Immediate mode with SceneRenderer's batch matrix. Each draw pass
        /// ends the open batch and begins a new one, so a screen can set a different viewport for
        /// each pass.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            Profiler.StartTimer(ProfileTypes.PROF_DRAW);
            // Keeps only the last 20 frame times. For example, twenty frames of 16 ms give an
            // average of 16 and 62.5 fps.
            while (recentDrawTimes.Count >= 20)
            {
                recentDrawTimes.RemoveAt(0);
            }
            recentDrawTimes.Add(gameTime.ElapsedGameTime.Milliseconds);

            avgDrawTime = 0f;
            foreach (int iTime in recentDrawTimes)
            {
                avgDrawTime += iTime;
            }
            // If every stored time is 0, the double division below gives infinity, and the fps
            // sprite turns lime.
            avgDrawTime /= recentDrawTimes.Count();
            

            m_tDrawTracker.Update(gameTime);
            GraphicsDevice.Clear(new Color(33, 28, 43));

            this.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;


            GameBeginDraw();
            Renderer.SceneRenderer.SetActiveTexture(null);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Renderer.SceneRenderer.GetBatchMatrix());
            Renderer.SceneRenderer.IniFrame();
            Renderer.SceneRenderer.GetEffect();

            int iPassIndex;
            int iIndex = m_stkScreens.Count - 1;
            // While a screen has DrawParent set, the screen below it draws all its passes. Parents
            // draw nearest-first: with two parents, the middle screen draws before the bottom one,
            // and the top screen draws after both.
            while (iIndex >= 0 && m_stkScreens[iIndex].DrawParent)
            {

                iIndex--;
                if (iIndex >= 0)
                {
                    // Before each pass, SpriteManager.Draw runs while the previous batch is still
                    // open and that batch is ended. The screen's SetViewport for the pass runs
                    // before the new batch begins, so GetBatchMatrix is read after the viewport
                    // change.
                    for (iPassIndex = 0; iPassIndex < m_stkScreens[iIndex].NumDrawPasses(); iPassIndex++)
                    {
                        Renderer.SpriteManager.Draw(gameTime);
                        spriteBatch.End();
                        GameEndDraw();
                        GameBeginDraw();
                        Renderer.SceneRenderer.SetActiveTexture(null);
                        m_stkScreens[iIndex].SetViewport(iPassIndex);
                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Renderer.SceneRenderer.GetBatchMatrix());
                        Renderer.SceneRenderer.IniFrame();
                        m_stkScreens[iIndex].Draw(m_tDrawTracker, iPassIndex);
                    }
                }
            }
            // The top screen draws every one of its passes. Particles are drawn only here, once
            // per top-screen pass, with that pass index.
            for (iPassIndex = 0; iPassIndex < m_stkScreens.Last().NumDrawPasses(); iPassIndex++)
            {
                Renderer.SpriteManager.Draw(gameTime);
                spriteBatch.End();
                GameEndDraw();
                GameBeginDraw();
                Renderer.SceneRenderer.SetActiveTexture(null);
                m_stkScreens.Last().SetViewport(iPassIndex);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Renderer.SceneRenderer.GetBatchMatrix());
                Renderer.SceneRenderer.IniFrame();
                m_stkScreens.Last().Draw(m_tDrawTracker, iPassIndex);
                Renderer.ParticleManager.Draw(m_tDrawTracker, iPassIndex);
            }

            // While the Guide shows, the batch is restarted with a viewport covering GetScreenDim.
            // The final SpriteManager.Draw is then drawn full-screen and not in the last pass's
            // viewport.
            if (Guide.IsVisible)
            {
                Renderer.SpriteManager.Draw(gameTime);
                spriteBatch.End();
                GameEndDraw();
                GameBeginDraw();
                Renderer.SceneRenderer.SetActiveTexture(null);
                Renderer.SceneRenderer.SetViewport(new Vector2(0, 0), 
                    new Vector2(Renderer.SceneRenderer.GetScreenDim().X, Renderer.SceneRenderer.GetScreenDim().Y), false);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, 
                    null, null, null, null, Renderer.SceneRenderer.GetBatchMatrix());
                Renderer.SceneRenderer.IniFrame();
            }
            

            // Thresholds are 59 fps for lime, 50 for yellow and 40 for red, with purple below 40.
            // For example, an average of 22 ms gives about 45.5 fps, which fails the 59 and 50
            // checks and passes the 40 check, so the sprite is red.
            if (1000.0 / avgDrawTime >= 59.0)
            {
                m_fps.Color = Color.Lime;
            }
            else if (1000.0 / avgDrawTime >= (1000.0 / 20.0))
            {
                m_fps.Color = Color.Yellow;
            }
            else if (1000.0 / avgDrawTime >= (1000.0 / 25.0))
            {
                m_fps.Color = Color.Red;
            }
            else
            {
                m_fps.Color = Color.Purple;
            }
            Renderer.SpriteManager.Draw(gameTime); 
            spriteBatch.End();
            GameEndDraw();
            base.Draw(gameTime);

            Profiler.EndTimer(ProfileTypes.PROF_DRAW);
        }
        private void GameBeginDraw()
        {
        }

        private void GameEndDraw()
        {
        }

        /// <summary>
        /// Appends the screen, which then becomes the top that receives input first and draws last.
        /// </summary>
        public static void PushScreen(Screens.Screen s)
        {
            m_stkScreens.Add(s);
        }

        /// <summary>
        /// Removes the top screen whatever s holds, then passes s to the new top's OnRegainFocus.
        /// List.Remove takes the first equal element, so the top screen must not also appear lower
        /// in the stack. On an empty stack, Last throws.
        /// </summary>
        public static void PopScreen(string s)
        {
            m_stkScreens.Remove(m_stkScreens.Last());
            if (m_stkScreens.Count > 0)
            {
                m_stkScreens.Last().OnRegainFocus(s);
            }

        }

        /// <summary>
        /// Throws InvalidOperationException when the stack is empty.
        /// </summary>
        public static Screens.Screen PeekScreen()
        {
            return m_stkScreens.Last();
        }

        public static float DepthDivisor
        {
            get
            {
                return 667f;
            }
        }
        #region saveOptions

        public static void ResetLevelsWon()
        {
        }

        public static void ResetProgress()
        {
            ResetLevelsWon();
        }

        /// <summary>
        /// Integer division drops partial minutes. For example, 125000 ms gives 125 s and then 2
        /// minutes.
        /// </summary>
        public static int GetTimePlayed()
        {
            return (m_iTimePlayed / 1000) / 60;
        }

        /// <summary>
        /// Clears pending requests and the cached device, so the next save or load shows the
        /// selector again. m_bCanSave and m_bDisplayedFailure are left unchanged.
        /// </summary>
        public static void ResetSaveState()
        {
            getDeviceResult = null;
            m_StorageDevice = null;
            m_bSaveOptionsRequested = false;
            m_bLoadOptionsRequested = false;
            m_bAdvancedOptions = false;
            m_bIsShowingDeviceSelector = false;
        }

        /**
        * Grabs the StorageDevice for the machine
        */
        public static StorageDevice GetStorageDevice(out bool isRetrieving)
        {
            bool bDisconnected = false;
            if (m_StorageDevice != null && !bDisconnected)
            {
                isRetrieving = false;
                return m_StorageDevice;
            }
            else
            {
                if (m_StorageDevice != null)
                {
                    isRetrieving = false;
                    return m_StorageDevice;
                }
                else
                {
                    if (getDeviceResult == null && !Guide.IsVisible)
                    {
                        getDeviceResult = Guide.BeginShowStorageDeviceSelector(null, null);
                        m_bIsShowingDeviceSelector = true;
                    }
                    if (getDeviceResult.IsCompleted)
                    {
                        if (m_bIsShowingDeviceSelector)
                        {
                            m_StorageDevice = Guide.EndShowStorageDeviceSelector(getDeviceResult);
                            m_bIsShowingDeviceSelector = false;
                        }
                        isRetrieving = false;
                        return m_StorageDevice;
                    }
                    else
                    {
                        isRetrieving = true;
                        return null;
                    }
                }
            }
        }



        public static bool IsTrial()
        {
            return Guide.IsTrialMode;
        }
        
        /// <summary>
        /// Written and read with XmlSerializer, which uses these public fields. Loading only
        /// accepts SaveVersion 1 and falls back to defaults for any other value.
        /// </summary>
        public struct optionSet
        {
            public int SaveVersion;
            public int MusicVol;
            public int SFXVol;
            public bool MessageDisplayed;
            public int MessageDisplayMinute;
            public int TimePlayed;
        }

        /// <summary>
        /// The damage flag starts false, as a static bool does. It turns true on RegisterDamage and
        /// false again here, so NoDamageRegistered reports whether any damage came since the last
        /// reset.
        /// </summary>
        public static void ResetDamageRegistry()
        {
            sm_bIsDamaged = false;
        }

        public static void RegisterDamage()
        {
            sm_bIsDamaged = true;
        }

        public static bool NoDamageRegistered()
        {
            return !sm_bIsDamaged;
        }

        /// <summary>
        /// Only records the request and starts the selector if needed. The file is written by
        /// HandleSaveLoadOptions on a later Update. Calls made while a save is pending, or while
        /// the Guide is visible, are ignored.
        /// </summary>
        public static void SaveGlobalOptions()
        {
            if (!Guide.IsVisible && !m_bSaveOptionsRequested)
            {
                m_bSaveOptionsRequested = true;
                bool isRetrieving;
                GetStorageDevice(out isRetrieving);
            }

        }

        /// <summary>
        /// Works like SaveGlobalOptions. A pending save is handled first, so a load waits until the
        /// save request has cleared.
        /// </summary>
        public static void LoadGlobalOptions()
        {
            if (!Guide.IsVisible && !m_bLoadOptionsRequested)
            {
                m_bLoadOptionsRequested = true;
                bool isRetrieving;
                GetStorageDevice(out isRetrieving);
            }
        }

        /// <summary>
        /// Handles at most one of save or load per call, and save comes first. Each request stays
        /// set until the selector has returned, so the method can run every frame until the work is
        /// done.
        /// </summary>
        public void HandleSaveLoadOptions()
        {
            if (m_bSaveOptionsRequested)
            {
                try
                {
                    bool isRetrieving;
                    StorageDevice storageDevice = GetStorageDevice(out isRetrieving);
                    if (!isRetrieving)
                    {
                        if (storageDevice != null && storageDevice.IsConnected)
                        {
                            // Both volumes are always written as 10. Only the message and
                            // play-time fields carry game state.
                            optionSet saveData = new optionSet();
                            saveData.SaveVersion = 1;
                            saveData.MusicVol = 10;
                            saveData.SFXVol = 10;
                            saveData.MessageDisplayed = m_bMessageDisplayed;
                            saveData.MessageDisplayMinute = m_iMessageDisplayMinute;
                            saveData.TimePlayed = m_iTimePlayed;
                            using (StorageContainer container = storageDevice.OpenContainer(Constants.CONTAINER_NAME))
                            {
                                string file = System.IO.Path.Combine(container.Path, Constants.PLAYTEST_DEFINE_NAME + ".sav");
                                // FileMode.Create replaces any earlier save file with the same
                                // name.
                                using (FileStream stream = System.IO.File.Open(file, FileMode.Create))
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(optionSet));
                                    serializer.Serialize(stream, saveData);
                                }
                            }
                        }
                        if (!isRetrieving)
                        {
                            // The request clears even when no device was available. If saving had
                            // been allowed but the device is now gone, UpdateCanSave turns saving
                            // off and the one-time failure message appears.
                            m_bSaveOptionsRequested = false;
                            UpdateCanSave();
                            if (!CanSave())
                            {
                                DisplaySaveFailure();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //whatever, we'll save next timearound
                }
            }
            else if (m_bLoadOptionsRequested)
            {
                bool isRetrieving;
                StorageDevice storageDevice = GetStorageDevice(out isRetrieving);
                if (!isRetrieving && storageDevice != null && storageDevice.IsConnected)
                {
                    try
                    {
                        using (StorageContainer container = storageDevice.OpenContainer(Constants.CONTAINER_NAME))
                        {
                            string file = System.IO.Path.Combine(container.Path, Constants.PLAYTEST_DEFINE_NAME + ".sav");
                            // Saving is enabled as soon as the container opens, before the file is
                            // read. A file that fails to load resets the options but leaves saving
                            // on.
                            m_bCanSave = true;
                            if (System.IO.File.Exists(file))
                            {
                                using (FileStream stream = System.IO.File.Open(file, FileMode.Open))
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(optionSet));
                                    optionSet saveData = (optionSet)serializer.Deserialize(stream);
                                    if (saveData.SaveVersion == 1)
                                    {
                                        m_bMessageDisplayed = saveData.MessageDisplayed;
                                        m_iMessageDisplayMinute = saveData.MessageDisplayMinute;
                                        m_iTimePlayed = saveData.TimePlayed;
                                    }
                                    else
                                    {
                                        SetOptionsDefault();
                                    }
                                }
                            }
                            else
                            {
                                SetOptionsDefault();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        SetOptionsDefault();
                    }
                }
                else if (!isRetrieving)
                {
                    SetOptionsDefault();
                    m_bCanSave = false;
                }

                // Clearing m_bDisplayedFailure lets a later failed save show its message again
                // after this load.
                if (!isRetrieving)
                {
                    m_bLoadOptionsRequested = false;
                    m_bDisplayedFailure = false;
                }

            }
        }

        public static bool CanSave()
        {
            return m_bCanSave;
        }

        /// <summary>
        /// Can only turn saving off, never on. It does so when the device is missing or
        /// disconnected once the selector has returned.
        /// </summary>
        public static void UpdateCanSave()
        {
            if (m_bCanSave)
            {
                bool isRetrieving;
                StorageDevice storageDevice = GetStorageDevice(out isRetrieving);
                if (!isRetrieving)
                {
                    if (storageDevice == null || !storageDevice.IsConnected)
                    {
                        m_bCanSave = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the error screen at most once until a finished load clears m_bDisplayedFailure.
        /// The -1 is passed as the error screen's controller index.
        /// </summary>
        public static void DisplaySaveFailure()
        {
            if (!m_bDisplayedFailure)
            {
                m_bDisplayedFailure = true;
                new Screens.GenericErrScreen(-1, "         Either your memory device got disconnected\n"
                    + "          at some point or you are not using a profile\n"
                    + "                                      that can save.\n"
                    + "             Saving of progress has been disabled.");
            }
        }

        /// <summary>
        /// The defaults are questionnaire not shown, the questionnaire after 8 minutes, and no
        /// saved play time.
        /// </summary>
        public static void SetOptionsDefault()
        {
            m_bMessageDisplayed = false;
            m_iMessageDisplayMinute = 8;
            m_iTimePlayed = 0;
        }

        /**
        * Use for sessions to determine if the message dialogue works for 
        * that particular current machine.
        */
        public static bool CanSendMessageToFriend()
        {
            // Looks up the gamer on the active menu controller's player index. If several match,
            // the last one wins. Communication set to anything other than Blocked is accepted.
            PlayerIndex playerIndexActive = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer g = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndexActive)
                {
                    g = gamer;
                }
            }

            if (g == null || !g.IsSignedInToLive || g.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
            {
                return false;
            }

            return true;
        }

        /**
         * Allows the user to send a message to their friends about the state
         *  of a given menu.
         */
        public static void SendMessageToFriend(string text)
        {
            // Runs the same checks as CanSendMessageToFriend. On failure it shows an error screen
            // for the active menu controller and returns. Otherwise it opens the compose dialog
            // with text and no recipients.
            PlayerIndex playerIndexActive = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer g = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndexActive)
                {
                    g = gamer;
                }
            }

            if (g == null || !g.IsSignedInToLive || g.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
            {
                new Screens.GenericErrScreen(ControlManager.ActiveMenuIndex, "        The controller you are trying to use is not using\n"
                + "     an account that can  message other users.\n"
                + "             Please use an XBox Live account\n"
                + "              capable of messaging."); 
                return;
            }

            Guide.ShowComposeMessage(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex), text, null);
        }

        public static void ShowPurchaseScreen(int controlIndex)
        {
            // Looks up the gamer by the given controller, not the active menu controller, and also
            // requires purchase rights before opening the marketplace.
            PlayerIndex playerIndexActive = ControlManager.GetPlayerIndex(controlIndex);
            SignedInGamer g = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndexActive)
                {
                    g = gamer;
                }
            }

            if (g == null || !g.IsSignedInToLive || !g.Privileges.AllowPurchaseContent)
            {
                new Screens.GenericErrScreen(controlIndex, "        The controller you are trying to use is not using\n"
                    + "     an account that can purchase XBox Indie Games.\n"
                    + "             Please use an XBox Live account\n"
                    + "              capable of purchasing content.");
                return;
            }

            Guide.ShowMarketplace(playerIndexActive);

        }

        public static Color GetPurchaseColor()
        {
            return new Color(0x72, 0xFF, (int)0x25);
        }
        #endregion

        #region Achievement Statistics

        /// <summary>
        /// Session statistics. None of them are part of optionSet, so they are not saved or loaded.
        /// </summary>
        static int m_iLevelReached;
        static int m_iPlayTime;
        static int m_iCoinsCollected;
        static int m_iEnemiesKilled;
        static int m_iPlayerDeaths;
        static bool sm_bIsDamaged;

        public static int GetCurrentLevel()
        {
            return m_iLevelReached;
        }

        public static void SetLevel(int i)
        {
            m_iLevelReached = i;
        }

        /// <summary>
        /// Uses the session counter m_iPlayTime, not the saved total. With the default 8 minutes
        /// the divisor is 480000, so 240000 of play time gives 50. Update opens the questionnaire
        /// once this reaches 100.
        /// </summary>
        public static int GetPlayPercent()
        {
            return (int)(100f * m_iPlayTime / (m_iMessageDisplayMinute * 1000 * 60));
        }

        /// <summary>
        /// Adds the same amount to the session counter and the saved total. GetTimePlayed and
        /// GetPlayPercent treat both as milliseconds.
        /// </summary>
        public static void RecordPlayTime(int i)
        {
            m_iPlayTime += i;
            m_iTimePlayed += i;
        }

        public static int GetCoinsCollected()
        {
            return m_iCoinsCollected;
        }

        /// <summary>
        /// Replaces the coin count instead of adding to it.
        /// </summary>
        public static void SetCoin(int i)
        {
            m_iCoinsCollected = i;
        }

        public static int GetEnemiesDestroyed()
        {
            return m_iEnemiesKilled;
        }
        public static void RegisterEnemyDeath()
        {
            m_iEnemiesKilled++;
        }
        public static int GetPlayerDeaths()
        {
            return m_iPlayerDeaths;
        }

        public static void PlayerDeath()
        {
            m_iPlayerDeaths++;
        }

        /**
        * Gets the Gamertag of a player.
        */
        public static string GetPlayerName(int playerId)
        {
            PlayerIndex playerIndexActive = ControlManager.GetPlayerIndex(playerId);
            SignedInGamer g = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndexActive)
                {
                    g = gamer;
                }
            }

            if (g != null)
            {
                return g.Gamertag;
            }

            return "";
        }

        #endregion

        public static bool IsWideScreen()
        {
            return m_bIsWidescreen;
        }

    }

}
