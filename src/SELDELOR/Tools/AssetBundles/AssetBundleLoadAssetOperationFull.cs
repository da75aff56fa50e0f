using UnityEngine;

namespace SELDELOR.Tools.AssetBundles
{
    /// <summary>
    /// Loads one asset from a bundle that AssetBundleManager loads. It waits until the bundle and
    /// its dependencies are in, then asks the bundle for the asset. A bundle that fails to load
    /// ends the operation with m_DownloadingError set and no asset.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected string m_AssetBundleID;
        protected string m_DownloadingError;
        protected System.Type m_Type;
        protected AssetBundleRequest m_Request = null;
        private bool m_ErrorLogged = false;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type, string assetBundleID)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
            m_AssetBundleID = assetBundleID;
        }

        public override T GetAsset<T>()
        {
            // Null until the request has finished, and when the asset is not a T.
            if (m_Request != null && m_Request.isDone)
                return m_Request.asset as T;

            return null;
        }

        public override bool Update()
        {
            if (m_Request != null)
                return !m_Request.isDone;

            if (!string.IsNullOrEmpty(m_DownloadingError))
                return false;

            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
                if (m_Request == null)
                {
                    m_DownloadingError = string.Format("no request for asset '{0}'", m_AssetName);
                    return false;
                }
                return !m_Request.isDone;
            }

            // Keeps waiting while the bundle is still loading; stops on its error.
            return string.IsNullOrEmpty(m_DownloadingError);
        }

        public override bool IsDone()
        {
            if (m_Request == null && !string.IsNullOrEmpty(m_DownloadingError))
            {
                if (!m_ErrorLogged)
                {
                    m_ErrorLogged = true;
                    Debug.LogErrorFormat("AssetBundleLoadAssetOperationFull - could not load '{0}' from '{1}': {2}", m_AssetName, m_AssetBundleName, m_DownloadingError);
                }
                return true;
            }

            return m_Request != null && m_Request.isDone;
        }
    }
}
