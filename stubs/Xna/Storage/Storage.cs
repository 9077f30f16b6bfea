// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Storage (a storage device is a folder on this machine:
// $XNA_STORAGE, else Storage beside the program).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        readonly string root;

        internal StorageDevice()
        {
            root = Environment.GetEnvironmentVariable("XNA_STORAGE");
            if (string.IsNullOrEmpty(root))
                root = System.IO.Path.Combine(AppContext.BaseDirectory, "Storage");
            Directory.CreateDirectory(root);
        }

        public long FreeSpace
        {
            get { return new DriveInfo(System.IO.Path.GetFullPath(root)).AvailableFreeSpace; }
        }

        public bool IsConnected
        {
            // Always true in this stub; in XNA this turns false once the device is removed.
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(root, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }

        public string Path { get; private set; }

        /// <summary>
        /// Empty here, as files go straight into the folder; in XNA, disposing the container
        /// commits its writes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
