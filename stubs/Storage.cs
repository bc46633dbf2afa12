// Stand-in for the Xbox 360 storage device: a folder on disk, named by the environment variable
// XBOX_STORAGE (else a folder under the user's local data folder). Removing the folder is removing
// the memory unit.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string Root;

        /// <summary>
        /// Selecting the device creates its root.
        /// </summary>
        internal StorageDevice()
        {
            Root = Environment.GetEnvironmentVariable("XBOX_STORAGE");
            if (string.IsNullOrEmpty(Root)) Root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XboxStorage");
            Directory.CreateDirectory(Root);
        }

        public bool IsConnected
        {
            get { return Directory.Exists(Root); }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(Root, titleName));
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}
