// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Content.ContentManager (content stand-in: reads no file, gives blank placeholders).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        internal const int PlaceholderTextureSize = 64;

        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();
        private string rootDirectory = string.Empty;

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, string.Empty)
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            if (rootDirectory == null)
                throw new ArgumentNullException("rootDirectory");
            ServiceProvider = serviceProvider;
            this.rootDirectory = rootDirectory;
        }

        internal IServiceProvider ServiceProvider { get; private set; }

        public string RootDirectory
        {
            get { return rootDirectory; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                rootDirectory = value;
            }
        }

        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");
            string key = assetName.Replace('\\', '/');
            object asset;
            if (loadedAssets.TryGetValue(key, out asset))
            {
                if (asset is T)
                    return (T)asset;
                throw new InvalidOperationException("Asset " + assetName + " was loaded as " + asset.GetType().Name + ", not as " + typeof(T).Name + ".");
            }
            // Any name gets a placeholder and succeeds, even one with no asset behind it, and
            // RootDirectory plays no part, unlike XNA, which throws ContentLoadException for a
            // missing asset.
            asset = CreatePlaceholder(typeof(T));
            loadedAssets[key] = asset;
            return (T)asset;
        }

        public virtual void Unload()
        {
            // Cached assets are only dropped here, not disposed as XNA does.
            loadedAssets.Clear();
        }

        private static object CreatePlaceholder(Type type)
        {
            if (type == typeof(Texture2D))
                return new Texture2D(PlaceholderTextureSize, PlaceholderTextureSize);
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(Effect))
                return new Effect();
            if (type == typeof(Model))
            {
                ModelMeshPart part = new ModelMeshPart(new Effect());
                ModelMesh mesh = new ModelMesh(
                    new VertexBuffer(null, 0, BufferUsage.WriteOnly),
                    new IndexBuffer(null, typeof(short), 0, BufferUsage.WriteOnly),
                    new[] { part });
                return new Model(new[] { mesh });
            }
            throw new NotSupportedException("The content stand-in cannot load assets of type " + type.FullName + ".");
        }
    }
}
