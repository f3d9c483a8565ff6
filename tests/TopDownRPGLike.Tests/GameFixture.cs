using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using TopDownRPGLike;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// One Game1 for the whole run, started as Program starts it (Initialize and LoadContent run
    /// on the first frame), with saves in a fresh folder. Every test class shares it through the
    /// "Game" collection, so tests run one at a time.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Game1 Game { get; private set; }
        public string SaveRoot { get; private set; }

        /// <summary>The screen stack as the first frame left it, bottom first.</summary>
        public List<Screens.Screen> FirstScreens { get; private set; }

        private static readonly MethodInfo s_setKeys =
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);

        public GameFixture()
        {
            SaveRoot = Path.Combine(Path.GetTempPath(), "TopDownRPGLikeTests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TOPDOWNRPG_SAVE_ROOT", SaveRoot);
            Game = new Game1();
            Game.RunOneFrame();
            FirstScreens = new List<Screens.Screen>(Stack());
        }

        /// <summary>
        /// Runs frames of the real frame loop. Each returns once a level's physics step for that
        /// frame is done, so a test may change the world between frames.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
                foreach (Screens.StartScreen level in Stack().OfType<Screens.StartScreen>())
                {
                    System.Threading.AutoResetEvent stepDone = (System.Threading.AutoResetEvent)typeof(Screens.StartScreen)
                        .GetField("myLock2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
                    stepDone.WaitOne(5000);
                    stepDone.Set();
                }
            }
        }

        private static List<Screens.Screen> Stack()
        {
            return (List<Screens.Screen>)typeof(Game1)
                .GetField("m_stkScreens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Holds these keys down from the next frame on (no keys: all released).</summary>
        public void Hold(params Keys[] keys)
        {
            s_setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>Presses the keys for one frame and releases them for the next.</summary>
        public void Press(params Keys[] keys)
        {
            Hold(keys);
            Frames(1);
            Hold();
            Frames(1);
        }

        /// <summary>
        /// Empties the screen stack (stopping a level's physics thread) and builds a new join room,
        /// as StartScreen.ExitMainMenu does.
        /// </summary>
        public Screens.JoinScreen NewJoinRoom()
        {
            Hold();
            while (true)
            {
                Screens.Screen top;
                try
                {
                    top = Game1.PeekScreen();
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                if (top is Screens.StartScreen)
                {
                    ((Screens.StartScreen)top).EndPhysicsLoop();
                }
                Game1.PopScreen("");
            }
            Physics.PhysicsObjectManager.Clear();
            return new Screens.JoinScreen();
        }

        public T Top<T>() where T : Screens.Screen
        {
            return Assert.IsType<T>(Game1.PeekScreen());
        }

        public void Dispose()
        {
            NewJoinRoom();
            Game.Dispose();
            try
            {
                Directory.Delete(SaveRoot, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
