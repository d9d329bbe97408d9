using System.Collections.Generic;
using System.IO;
using FENLEREN.Debugging;
using UnityEngine;

namespace FENLEREN.AssetBundles
{
    /// <summary>
    /// Loads asset bundles from the streaming assets folder and keeps each one loaded until every
    /// tag it was loaded with has been unloaded. A bundle loaded with the empty tag stays loaded.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        private class LoadedBundle
        {
            public AssetBundle bundle;
            public HashSet<string> tags = new HashSet<string>();
        }

        private Dictionary<string, LoadedBundle> m_LoadedBundles = new Dictionary<string, LoadedBundle>();

        /// <summary>
        /// Returns the cached bundle, or loads "name" (or "name.variant") from
        /// Application.streamingAssetsPath; null when it is not there. The tag is added to the
        /// bundle's tags. With reload, a cached bundle is unloaded and read again.
        /// </summary>
        public AssetBundle LoadBundle(string name, string tag = "", bool reload = false, string variant = "")
        {
            string bundleName = string.IsNullOrEmpty(variant) ? name : name + "." + variant;

            LoadedBundle loaded;
            if (m_LoadedBundles.TryGetValue(bundleName, out loaded) && reload)
            {
                loaded.bundle.Unload(false);
                m_LoadedBundles.Remove(bundleName);
                loaded = null;
            }

            if (loaded == null)
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, bundleName));
                if (bundle == null)
                {
                    M.LogWarningF("AssetBundles.AssetBundleManager", "Asset bundle '{0}' not found", bundleName);
                    return null;
                }

                loaded = new LoadedBundle();
                loaded.bundle = bundle;
                m_LoadedBundles.Add(bundleName, loaded);
            }

            loaded.tags.Add(tag ?? "");
            return loaded.bundle;
        }

        /// <summary>
        /// Takes the tag off every loaded bundle and unloads (keeping loaded assets) those left
        /// without tags.
        /// </summary>
        public void UnloadBundlesWithTag(string tag)
        {
            List<string> unloaded = new List<string>();
            foreach (KeyValuePair<string, LoadedBundle> kvp in m_LoadedBundles)
            {
                if (kvp.Value.tags.Remove(tag) && kvp.Value.tags.Count == 0)
                {
                    kvp.Value.bundle.Unload(false);
                    unloaded.Add(kvp.Key);
                }
            }

            for (int i = 0; i < unloaded.Count; i++)
            {
                m_LoadedBundles.Remove(unloaded[i]);
            }
        }
    }
}
