// Stand-in for Unity's AssetBundleManager (the AssetBundles sample scripts): bundles are the files
// Application.persistentDataPath/<bundle name> (no manifest, so Initialize completes at once), read through the
// engine's AssetBundle API. Operations are IEnumerators a coroutine waits on: MoveNext polls, true until done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone()
        {
            return true;
        }
    }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        private string bundleName;
        private string assetName;
        private Type type;
        private AssetBundleCreateRequest bundleRequest;
        private AssetBundleRequest assetRequest;

        internal AssetBundleLoadAssetOperation(string bundleName, string assetName, Type type)
        {
            this.bundleName = bundleName;
            this.assetName = assetName;
            this.type = type;
        }

        public override bool IsDone()
        {
            if (assetRequest != null) return assetRequest.isDone;
            AssetBundle bundle;
            if (!AssetBundleManager.loadedBundles.TryGetValue(bundleName, out bundle))
            {
                if (bundleRequest == null) bundleRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, bundleName));
                if (!bundleRequest.isDone) return false;
                bundle = bundleRequest.assetBundle;
                if (bundle == null) return true;
                AssetBundleManager.loadedBundles[bundleName] = bundle;
            }
            assetRequest = bundle.LoadAssetAsync(assetName, type);
            return assetRequest.isDone;
        }

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            return assetRequest == null ? null : assetRequest.asset as T;
        }
    }

    public class AssetBundleManager
    {
        internal static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        public static AssetBundleLoadManifestOperation Initialize()
        {
            return new AssetBundleLoadManifestOperation();
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            return new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
        }

        /// <summary>
        /// Unloads the bundle at once, however many loads used it, unlike the sample manager, which
        /// counts references, unloads only at zero and also unloads the bundle's dependencies.
        /// </summary>
        public static void UnloadAssetBundle(string assetBundleName)
        {
            AssetBundle bundle;
            if (loadedBundles.TryGetValue(assetBundleName, out bundle))
            {
                bundle.Unload(false);
                loadedBundles.Remove(assetBundleName);
            }
        }
    }
}
