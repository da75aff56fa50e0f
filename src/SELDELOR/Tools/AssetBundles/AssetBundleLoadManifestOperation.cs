/*
 * Loads an asset bundle manifest through the full asset operation; once the request completes, it
 * registers the manifest under its bundle ID and tells AssetBundleManager the manifest is
 * finished.
 */
using UnityEngine;
namespace SELDELOR.Tools.AssetBundles
{
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        private string bundleName = string.Empty;
        private string assetBundleID = string.Empty;
        public static bool debug = false;

        public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type, string assetBundleID) : base(bundleName, assetName, type, assetBundleID)
        {
            this.bundleName = bundleName;
            this.assetBundleID = assetBundleID;
        }

        public override bool Update()
        {
            // The base update runs first so the request state is current.
            base.Update();

            if (m_Request != null && m_Request.isDone)
            {
                // Completion is announced only if registration succeeds, but the operation reports
                // finished either way.
                if (AssetBundleManager.AddAssetBundleManifestObject(assetBundleID, GetAsset<AssetBundleManifest>()))
                {
                    if (AssetBundleLoadManifestOperation.debug)
                    {
                        Debug.LogFormat("Finished Loading Asset Bundle Manifest - ABName: {0}, ABID: {1}", bundleName, assetBundleID);
                    }

                    AssetBundleManager.FinishedLoadingManifest(bundleName, assetBundleID);
                }
                // Returning false means no further Update calls are needed, while true keeps it
                // running.
                return false;
            }

            return true;
        }
    }
}
