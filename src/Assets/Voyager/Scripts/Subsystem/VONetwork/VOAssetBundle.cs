/*
 * Opens each listed bundle file from the StreamingAssets folder when the object wakes, keeps the
 * bundles that load and logs the files that don't. The static lookups then search the bundles of
 * whichever instance VOApplication.appAssetBundleManager holds. They return null while that
 * reference is unset, and they find nothing while that instance has not yet woken, because its
 * list starts empty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Voyager.Network
{
    // Loads the application's asset bundles and serves their assets by name
    public class VOAssetBundle : MOActionObject
    {
        [Tooltip("Asset bundle files, relative to the StreamingAssets folder")]
        [SerializeField] private List<string> bundleFiles = null;

        private List<AssetBundle> bundles = new List<AssetBundle>();

        protected override void MOActionObjectAwake()
        {
            foreach (string file in bundleFiles)
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, file));
                if (bundle != null)
                    bundles.Add(bundle);
                else
                    DebugActionObject("INVALID: Asset bundle not found: " + file);
            }
        }

        public static Texture2D GetTexture2D(string p_name)
        {
            return LoadAsset(p_name, typeof(Texture2D)) as Texture2D;
        }

        public static Object GetObject(string p_path)
        {
            return LoadAsset(p_path, typeof(Object));
        }

        // Finds the named asset in the bundles held by the application's asset bundle manager
        private static Object LoadAsset(string p_name, System.Type p_type)
        {
            if (VOApplication.appAssetBundleManager == null)
                return null;

            // Bundles are searched in the order their files were listed, so the first bundle
            // holding an asset of this name and type wins and later duplicates are never reached.
            foreach (AssetBundle bundle in VOApplication.appAssetBundleManager.bundles)
            {
                Object asset = bundle.LoadAsset(p_name, p_type);
                if (asset != null)
                    return asset;
            }
            return null;
        }
    }
}
