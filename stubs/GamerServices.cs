// Stands in for Microsoft.Xna.Framework.GamerServices (Xbox sign-in, the system guide and
// Marketplace), which MonoGame does not have. A local profile is signed in on each PlayerIndex
// with the gamertag "Player1" to "Player4" and is not signed in to Live; the guide is never
// visible; the storage device selector completes at once with the one StorageDevice; composing a
// message and showing Marketplace do nothing. The game is in trial mode (unpaid): only the test
// assembly can change that.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

[assembly: InternalsVisibleTo("TopDownRPGLike.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone,
        FriendsOnly
    }

    /// <summary>What a local profile may do on Live: nothing, as none is signed in to it.</summary>
    public class GamerPrivileges
    {
        public GamerPrivilegeSetting AllowCommunication
        {
            get { return GamerPrivilegeSetting.Blocked; }
        }

        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class Gamer
    {
        private static readonly List<SignedInGamer> m_lSignedInGamers = new List<SignedInGamer>
        {
            new SignedInGamer(PlayerIndex.One),
            new SignedInGamer(PlayerIndex.Two),
            new SignedInGamer(PlayerIndex.Three),
            new SignedInGamer(PlayerIndex.Four)
        };

        /// <summary>One local profile on each PlayerIndex.</summary>
        public static IEnumerable<SignedInGamer> SignedInGamers
        {
            get { return m_lSignedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        private readonly PlayerIndex m_playerIndex;
        private readonly GamerPrivileges m_privileges = new GamerPrivileges();

        internal SignedInGamer(PlayerIndex index)
        {
            m_playerIndex = index;
        }

        public PlayerIndex PlayerIndex
        {
            get { return m_playerIndex; }
        }

        /// <summary>"Player1" for PlayerIndex.One up to "Player4".</summary>
        public string Gamertag
        {
            get { return "Player" + ((int)m_playerIndex + 1); }
        }

        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return m_privileges; }
        }
    }

    public static class Guide
    {
        private static readonly StorageDevice m_device = new StorageDevice();

        /// <summary>
        /// True: the game is unpaid. The setter is internal, visible to the test assembly only, so
        /// that a test can play the paid game; nothing else can change it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>The system guide never opens here.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Completes at once: there is one device and nothing to choose.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            IAsyncResult result = Task.FromResult(m_device);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    /// <summary>The component that ran the gamer services each frame; here there is nothing to run.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
