using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Predestination.X2Model;

namespace Predestination.ContentTracker
{
    /// <summary>
    /// A ContentManager that tracks each asset it loads, so that one asset can be released on its
    /// own with Unload(asset) while the others stay loaded. With UseSourceAssets set, Load looks
    /// first for a source file with an extension registered for the requested type (.x models,
    /// .png/.jpg textures) and reads it with the registered loader; everything else, and every
    /// asset without such a file, is read as .xnb through MonoGame. Loads may run on several
    /// threads: a thread asking for an asset another thread is still loading waits for it.
    /// </summary>
    public class ContentTracker : ContentManager
    {
        /// <summary>Reads a source file into an asset, passing each extra resource it makes to recordDisposableObject.</summary>
        public delegate object SourceAssetLoader(ContentTracker content, string fileName, Action<IDisposable> recordDisposableObject);

        class TrackedAsset
        {
            public object Asset;
            public AssetStatus Status = AssetStatus.Loading;
            public List<IDisposable> Disposables = new List<IDisposable>();
        }

        readonly Dictionary<string, TrackedAsset> assets = new Dictionary<string, TrackedAsset>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<Type, Tuple<string[], SourceAssetLoader>> sourceLoaders = new Dictionary<Type, Tuple<string[], SourceAssetLoader>>();

        public bool UseSourceAssets { get; set; }

        public ContentTracker(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public void RegisterSourceAssetLoader(Type type, string[] extensions, SourceAssetLoader loader)
        {
            sourceLoaders[type] = Tuple.Create(extensions, loader);
        }

        /// <summary>
        /// Returns the asset already loaded under this name (backslashes and slashes alike), or
        /// loads it: from a registered source file when UseSourceAssets is set and one exists, the
        /// name with or without its extension; otherwise from the name's .xnb.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            while (name.Contains("//"))
                name = name.Replace("//", "/");
            TrackedAsset tracked;
            object asset = null;
            lock (assets)
            {
                while (assets.TryGetValue(name, out tracked) && tracked.Status == AssetStatus.Loading)
                    Monitor.Wait(assets);
                if (tracked != null && tracked.Status == AssetStatus.Active)
                    return (T)tracked.Asset;
                assets[name] = tracked = new TrackedAsset();
            }
            try
            {
                Tuple<string[], SourceAssetLoader> loader = null;
                string source = null;
                if (UseSourceAssets && sourceLoaders.TryGetValue(typeof(T), out loader))
                {
                    string path = Path.Combine(RootDirectory, name);
                    source = new[] { path }.Where(p => loader.Item1.Any(e => p.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                        .Concat(loader.Item1.Select(e => path + e)).FirstOrDefault(File.Exists);
                }
                asset = source != null ? loader.Item2(this, source, tracked.Disposables.Add) : ReadAsset<T>(name, tracked.Disposables.Add);
            }
            finally
            {
                lock (assets)
                {
                    tracked.Asset = asset;
                    tracked.Status = asset != null ? AssetStatus.Active : AssetStatus.Disposed;
                    Monitor.PulseAll(assets);
                }
            }
            return (T)asset;
        }

        /// <summary>
        /// Releases one asset this tracker loaded: disposes it and the resources made with it. The
        /// next Load of its name reads it again; other assets are not touched.
        /// </summary>
        public void Unload(object asset)
        {
            TrackedAsset tracked;
            lock (assets)
            {
                tracked = assets.Values.FirstOrDefault(t => t.Status == AssetStatus.Active && t.Asset == asset);
                if (tracked == null)
                    return;
                tracked.Status = AssetStatus.Disposed;
            }
            Release(tracked);
        }

        /// <summary>Releases every asset this tracker loaded.</summary>
        public override void Unload()
        {
            List<TrackedAsset> active;
            lock (assets)
            {
                active = assets.Values.Where(t => t.Status == AssetStatus.Active).ToList();
                active.ForEach(t => t.Status = AssetStatus.Disposed);
            }
            active.ForEach(Release);
            base.Unload();
        }

        static void Release(TrackedAsset tracked)
        {
            tracked.Disposables.ForEach(d => d.Dispose());
            tracked.Disposables.Clear();
            if (tracked.Asset is IDisposable)
                ((IDisposable)tracked.Asset).Dispose();
            tracked.Asset = null;
        }

        static GraphicsDevice Device(ContentTracker content)
        {
            return ((IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
        }

        /// <summary>Reads a .png or .jpg file into a Texture2D.</summary>
        public static object LoadTextureSource(ContentTracker content, string fileName, Action<IDisposable> recordDisposableObject)
        {
            using (Stream stream = File.OpenRead(fileName))
                return Texture2D.FromStream(Device(content), stream);
        }

        /// <summary>
        /// Reads a text .x file's frames and meshes into CustomFrames and CustomMeshContainers and
        /// builds a Model from them, with a BasicEffect for each mesh part; texture files named by
        /// its materials are found beside the .x file.
        /// </summary>
        public static object LoadModelSource(ContentTracker content, string fileName, Action<IDisposable> recordDisposableObject)
        {
            CustomFrame root = ModelLoader.ReadFrames(fileName);
            return ModelLoader.BuildModel(Device(content), root, Path.GetDirectoryName(fileName), recordDisposableObject);
        }
    }
}
