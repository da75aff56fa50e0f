/*
 * Pairs a loaded AssetBundle with a reference count and an unload notification that fires after
 * the bundle is unloaded.
 */
using UnityEngine;

namespace SELDELOR.Tools.AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            // The creator counts as the first reference.
            m_ReferencedCount = 1;
        }

        internal event System.Action unload;

        internal void OnUnload()
        {
            // Unload(false) frees the bundle but keeps assets already loaded from it alive;
            // listeners run afterwards.
            m_AssetBundle.Unload(false);
            if (unload != null)
                unload();
        }
    }
}
