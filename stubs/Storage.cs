// Stands in for Microsoft.Xna.Framework.Storage (the Xbox 360 storage device and its
// containers), which MonoGame does not have. A container is a real folder under a save root:
// the folder named by the environment variable TOPDOWNRPG_SAVE_ROOT, or by default
// TopDownRPGLike under the user's local application data folder, so saves persist between runs.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The one storage device: the file system under the save root. It is always connected.
    /// </summary>
    public class StorageDevice
    {
        /// <summary>The environment variable that names the save root.</summary>
        public const string SAVE_ROOT_VARIABLE = "TOPDOWNRPG_SAVE_ROOT";

        private readonly string m_sRoot;

        internal StorageDevice()
        {
            m_sRoot = Environment.GetEnvironmentVariable(SAVE_ROOT_VARIABLE);
            if (string.IsNullOrEmpty(m_sRoot))
            {
                m_sRoot = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TopDownRPGLike");
            }
        }

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>Bytes free on the drive that holds the save root.</summary>
        public long FreeSpace
        {
            get
            {
                Directory.CreateDirectory(m_sRoot);
                return new DriveInfo(m_sRoot).AvailableFreeSpace;
            }
        }

        /// <summary>Opens the container's folder under the save root, making it if it is new.</summary>
        public StorageContainer OpenContainer(string name)
        {
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(m_sRoot, name)).FullName);
        }
    }

    /// <summary>
    /// A folder that the game reads and writes its save files in. Disposing it leaves the files
    /// where they are.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        private readonly string m_sPath;

        internal StorageContainer(string path)
        {
            m_sPath = path;
        }

        public string Path
        {
            get { return m_sPath; }
        }

        public void Dispose()
        {
        }
    }
}
