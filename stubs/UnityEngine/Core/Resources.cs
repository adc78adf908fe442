// Stand-in for UnityEngine.Resources (Unity engine): assets loaded by path from the game's
// Resources folders. The host registers the assets it read from data/; art that no data file
// provides loads as a blank placeholder.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets by their path under a Resources folder.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Makes an asset loadable under the given path.
        /// </summary>
        public static void Register(string path, Object asset) => Registered[path] = asset;

        public static T Load<T>(string path) where T : Object
        {
            if (Registered.TryGetValue(path, out var asset))
            {
                return asset as T;
            }
            if (!Loaded.TryGetValue(path, out asset))
            {
                asset = typeof(T) == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f))
                    : typeof(T) == typeof(Texture2D) ? new Texture2D(1, 1) : null;
                if (asset == null)
                {
                    return null;
                }
                asset.name = path;
                Loaded[path] = asset;
            }
            return asset as T;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var entry in Loaded)
            {
                if (entry.Value == assetToUnload)
                {
                    Loaded.Remove(entry.Key);
                    return;
                }
            }
        }
    }
}
