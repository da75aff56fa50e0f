using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;

namespace SELDELOR.Tools.AssetBundles
{
    /// <summary>
    /// Loads asset bundles, the assets in them and the scenes they hold, for several sets of
    /// bundles at once. Each set has an id (for example "SELDELOR.AssetBundles/UI/Windows/"), its
    /// own source folder under StreamingAssets and its own manifest, which names the dependencies
    /// of its bundles. Manifests are queued and loaded one after another. The API is static; the
    /// component that drives the operations each frame creates its own GameObject when first used.
    /// </summary>
    /// <remarks>
    /// Results are reported through the EventHandler: ManifestAssetBundleLoaded (bundle, id),
    /// AssetBundleLoaded and AssetBundleFailedToLoad (bundle, id, type), LevelLoadedFromAssetBundle
    /// and LevelFailedToLoadFromAssetBundle (bundle, level). A bundle that is already loaded when
    /// it is asked for again gives no event; callers check GetLoadedAssetBundle first.
    /// </remarks>
    public class AssetBundleManager : MonoBehaviour
    {
        public static bool debug = false;

        /// <summary>
        /// The name of the manifest asset inside a manifest bundle.
        /// </summary>
        private const string manifestAssetName = "AssetBundleManifest";

        private static AssetBundleManager instance = null;

        private static Dictionary<string, string> m_SourceDirectories = new Dictionary<string, string>();
        private static Dictionary<string, AssetBundleManifest> m_Manifests = new Dictionary<string, AssetBundleManifest>();
        private static Queue<string> m_ManifestQueue = new Queue<string>();
        private static string m_LoadingManifestID = null;
        private static string m_LoadingManifestBundle = null;
        private static AssetBundleLoadOperation m_LoadingManifestOperation = null;

        private static Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        private static Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        private static Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

        /// <summary>
        /// Bundle files being read, by bundle name; a null request means the file was not there.
        /// </summary>
        private static Dictionary<string, AssetBundleCreateRequest> m_DownloadingBundles = new Dictionary<string, AssetBundleCreateRequest>();
        /// <summary>
        /// References asked for while a bundle was still being read, added when it arrives.
        /// </summary>
        private static Dictionary<string, int> m_PendingReferences = new Dictionary<string, int>();
        /// <summary>
        /// Requested bundles whose loaded or failed event is still to be raised.
        /// </summary>
        private static List<BundleRequest> m_BundleRequests = new List<BundleRequest>();
        private static List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        private class BundleRequest
        {
            public string bundleName;
            public string assetBundleID;
            public System.Type type;
        }

        #region Manifests
        /// <summary>
        /// Sets the folder the bundles of assetBundleID are read from: path is relative to
        /// Application.streamingAssetsPath, for example "/SELDELOR.AssetBundles/UI/Windows/".
        /// </summary>
        public static void SetSourceAssetBundleDirectory(string path, string assetBundleID)
        {
            string directory = Application.streamingAssetsPath + path;
            if (!directory.EndsWith("/"))
                directory += "/";

            m_SourceDirectories[assetBundleID] = directory;

            if (debug)
                Debug.LogFormat("AssetBundleManager - source directory for '{0}' is '{1}'", assetBundleID, directory);
        }

        /// <summary>
        /// Queues the manifest of assetBundleID. The queue is worked through one manifest at a
        /// time; an id already queued or loading is not queued twice. A manifest loaded before is
        /// loaded again, so its ManifestAssetBundleLoaded event is raised again.
        /// </summary>
        public static void AddManifestToLoad(string assetBundleID)
        {
            EnsureInstance();

            if (m_LoadingManifestID == assetBundleID || m_ManifestQueue.Contains(assetBundleID))
                return;

            m_ManifestQueue.Enqueue(assetBundleID);
        }

        /// <summary>
        /// Starts loading the next queued manifest, unless one is loading already.
        /// </summary>
        public static void LoadNextManifest()
        {
            EnsureInstance();

            while (m_LoadingManifestID == null && m_ManifestQueue.Count > 0)
            {
                string assetBundleID = m_ManifestQueue.Dequeue();

                // The manifest bundle is named after the folder it sits in. Its key (the id and
                // the name, e.g. "SELDELOR.AssetBundles/UI/Windows/Windows") holds the id, as
                // every set has a folder of the same name.
                string manifestBundleName = GetManifestBundleName(assetBundleID);
                string key = assetBundleID + manifestBundleName;

                if (debug)
                    Debug.LogFormat("AssetBundleManager - loading manifest '{0}' for '{1}'", manifestBundleName, assetBundleID);

                LoadAssetBundleInternal(key, GetSourceDirectory(assetBundleID) + manifestBundleName);

                m_LoadingManifestID = assetBundleID;
                m_LoadingManifestBundle = key;
                m_LoadingManifestOperation = new AssetBundleLoadManifestOperation(key, manifestAssetName, typeof(AssetBundleManifest), assetBundleID);
                m_InProgressOperations.Add(m_LoadingManifestOperation);
            }
        }

        /// <summary>
        /// Keeps manifest as the manifest of assetBundleID. Returns false when there is none.
        /// </summary>
        public static bool AddAssetBundleManifestObject(string assetBundleID, AssetBundleManifest manifest)
        {
            if (manifest == null)
            {
                Debug.LogErrorFormat("AssetBundleManager - the manifest bundle for '{0}' holds no AssetBundleManifest.", assetBundleID);
                return false;
            }

            m_Manifests[assetBundleID] = manifest;
            return true;
        }

        /// <summary>
        /// Reports the manifest of assetBundleID as loaded and goes on with the next queued one.
        /// </summary>
        public static void FinishedLoadingManifest(string bundleName, string assetBundleID)
        {
            if (m_LoadingManifestID == assetBundleID)
                EndManifestLoad();

            EventHandler.ExecuteEvent<string, string>(Events.GetEventIDString(EventID.ManifestAssetBundleLoaded), bundleName, assetBundleID);

            LoadNextManifest();
        }

        /// <summary>
        /// Closes the manifest bundle once the manifest is read (or failed): every set's manifest
        /// bundle has the same file name, and two bundles of one name cannot be open together.
        /// </summary>
        private static void EndManifestLoad()
        {
            LoadedAssetBundle bundle;
            if (m_LoadedAssetBundles.TryGetValue(m_LoadingManifestBundle, out bundle))
            {
                bundle.OnUnload();
                m_LoadedAssetBundles.Remove(m_LoadingManifestBundle);
            }
            m_DownloadingErrors.Remove(m_LoadingManifestBundle);

            m_LoadingManifestID = null;
            m_LoadingManifestBundle = null;
            m_LoadingManifestOperation = null;
        }

        private static string GetManifestBundleName(string assetBundleID)
        {
            string[] parts = assetBundleID.Split(new char[] { '/', '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 0 ? parts[parts.Length - 1] : assetBundleID;
        }

        private static string GetSourceDirectory(string assetBundleID)
        {
            string directory;
            if (m_SourceDirectories.TryGetValue(assetBundleID, out directory))
                return directory;

            // Without a source directory set, the id itself is taken as the folder.
            directory = Application.streamingAssetsPath + "/" + assetBundleID;
            return directory.EndsWith("/") ? directory : directory + "/";
        }
        #endregion

        #region Bundles
        /// <summary>
        /// Returns the bundle once it and all its dependencies are loaded, else null. error holds
        /// the reason when the bundle or one of its dependencies failed to load, else null.
        /// </summary>
        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
                return null;

            LoadedAssetBundle bundle;
            if (!m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
                return null;

            string[] dependencies;
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return bundle;

            foreach (string dependency in dependencies)
            {
                if (m_DownloadingErrors.TryGetValue(dependency, out error))
                {
                    error = string.Format("dependency '{0}' failed: {1}", dependency, error);
                    return null;
                }

                if (!m_LoadedAssetBundles.ContainsKey(dependency))
                    return null;
            }

            return bundle;
        }

        /// <summary>
        /// Loads the bundle and its dependencies from the source directory of assetBundleID.
        /// AssetBundleLoaded or AssetBundleFailedToLoad is raised when done; a bundle already
        /// loaded only gains a reference. A bundle that failed before fails again until it is
        /// taken out of the errors with RemoveFromErrors.
        /// </summary>
        public static void LoadAssetBundle(string assetBundleName, string assetBundleID)
        {
            LoadAssetBundle(assetBundleName, assetBundleID, typeof(AssetBundle));
        }

        /// <summary>
        /// Forgets the error of a bundle, so the next load of it tries again.
        /// </summary>
        public static void RemoveFromErrors(string assetBundleName)
        {
            m_DownloadingErrors.Remove(assetBundleName);
        }

        private static void LoadAssetBundle(string assetBundleName, string assetBundleID, System.Type type)
        {
            EnsureInstance();

            if (debug)
                Debug.LogFormat("AssetBundleManager - loading '{0}' for '{1}'", assetBundleName, assetBundleID);

            string error;
            bool readyBefore = GetLoadedAssetBundle(assetBundleName, out error) != null;

            if (!m_DownloadingErrors.ContainsKey(assetBundleName))
            {
                string directory = GetSourceDirectory(assetBundleID);
                LoadAssetBundleInternal(assetBundleName, directory + assetBundleName);

                AssetBundleManifest manifest;
                if (m_Manifests.TryGetValue(assetBundleID, out manifest))
                {
                    string[] dependencies = manifest.GetAllDependencies(assetBundleName);
                    if (dependencies != null && dependencies.Length > 0)
                    {
                        m_Dependencies[assetBundleName] = dependencies;
                        foreach (string dependency in dependencies)
                        {
                            if (!m_DownloadingErrors.ContainsKey(dependency))
                                LoadAssetBundleInternal(dependency, directory + dependency);
                        }
                    }
                }
                else if (debug)
                {
                    Debug.LogWarningFormat("AssetBundleManager - no manifest for '{0}' yet; '{1}' is loaded without dependencies.", assetBundleID, assetBundleName);
                }
            }

            if (readyBefore)
                return;

            foreach (BundleRequest pending in m_BundleRequests)
            {
                if (pending.bundleName == assetBundleName)
                    return;
            }

            BundleRequest request = new BundleRequest();
            request.bundleName = assetBundleName;
            request.assetBundleID = assetBundleID;
            request.type = type;
            m_BundleRequests.Add(request);
        }

        /// <summary>
        /// Adds a reference to a loaded bundle, or starts reading its file.
        /// </summary>
        private static void LoadAssetBundleInternal(string key, string path)
        {
            LoadedAssetBundle bundle;
            if (m_LoadedAssetBundles.TryGetValue(key, out bundle))
            {
                bundle.m_ReferencedCount++;
                return;
            }

            if (m_DownloadingBundles.ContainsKey(key))
            {
                int count;
                m_PendingReferences.TryGetValue(key, out count);
                m_PendingReferences[key] = count + 1;
                return;
            }

            m_DownloadingBundles.Add(key, AssetBundle.LoadFromFileAsync(path));
        }

        /// <summary>
        /// Moves the bundle files that have been read into the loaded bundles, or into the errors
        /// when there was no bundle to read.
        /// </summary>
        private static void UpdateDownloadingBundles()
        {
            if (m_DownloadingBundles.Count == 0)
                return;

            List<string> finished = new List<string>();
            foreach (KeyValuePair<string, AssetBundleCreateRequest> download in m_DownloadingBundles)
            {
                if (download.Value == null || download.Value.isDone)
                    finished.Add(download.Key);
            }

            foreach (string key in finished)
            {
                AssetBundleCreateRequest request = m_DownloadingBundles[key];
                m_DownloadingBundles.Remove(key);

                int extraReferences;
                if (m_PendingReferences.TryGetValue(key, out extraReferences))
                    m_PendingReferences.Remove(key);

                AssetBundle assetBundle = request != null ? request.assetBundle : null;
                if (assetBundle == null)
                {
                    m_DownloadingErrors[key] = string.Format("failed to load asset bundle '{0}'", key);
                    continue;
                }

                LoadedAssetBundle loaded = new LoadedAssetBundle(assetBundle);
                loaded.m_ReferencedCount += extraReferences;
                m_LoadedAssetBundles[key] = loaded;
            }
        }

        /// <summary>
        /// Raises the event of each requested bundle that is now ready or has failed.
        /// </summary>
        private static void UpdateBundleRequests()
        {
            for (int i = 0; i < m_BundleRequests.Count; )
            {
                BundleRequest request = m_BundleRequests[i];
                string error;
                bool loaded = GetLoadedAssetBundle(request.bundleName, out error) != null;

                if (!loaded && string.IsNullOrEmpty(error))
                {
                    i++;
                    continue;
                }

                m_BundleRequests.RemoveAt(i);

                if (loaded)
                {
                    if (debug)
                        Debug.LogFormat("AssetBundleManager - loaded '{0}' for '{1}'", request.bundleName, request.assetBundleID);

                    EventHandler.ExecuteEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleLoaded), request.bundleName, request.assetBundleID, request.type);
                }
                else
                {
                    Debug.LogErrorFormat("AssetBundleManager - '{0}' for '{1}': {2}", request.bundleName, request.assetBundleID, error);

                    EventHandler.ExecuteEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleFailedToLoad), request.bundleName, request.assetBundleID, request.type);
                }

                // A handler may have changed the list.
                i = 0;
            }
        }
        #endregion

        #region Assets and Levels
        /// <summary>
        /// Loads the bundle if needed and returns the operation that loads the asset from it.
        /// The operation ends with no asset when the bundle fails to load.
        /// </summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type, string assetBundleID)
        {
            if (debug)
                Debug.LogFormat("AssetBundleManager - loading asset '{0}' from '{1}'", assetName, assetBundleName);

            LoadAssetBundle(assetBundleName, assetBundleID, type);

            AssetBundleLoadAssetOperation operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type, assetBundleID);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Loads the bundle if needed, then the scene levelName from it. With loadScene false the
        /// scene is not loaded here: LevelLoadedFromAssetBundle is raised as soon as the bundle is
        /// ready, and the listener loads the scene itself.
        /// </summary>
        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive, string assetBundleID, bool loadScene = true)
        {
            if (debug)
                Debug.LogFormat("AssetBundleManager - loading level '{0}' from '{1}'", levelName, assetBundleName);

            LoadAssetBundle(assetBundleName, assetBundleID, typeof(Scene));

            AssetBundleLoadOperation operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive, loadScene);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Waits for a bundle and loads a scene from it, reporting the result as an event.
        /// </summary>
        private class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
        {
            private string m_AssetBundleName;
            private string m_LevelName;
            private bool m_IsAdditive;
            private bool m_LoadScene;
            private AsyncOperation m_Request = null;
            private bool m_Finished = false;

            public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive, bool loadScene)
            {
                m_AssetBundleName = assetBundleName;
                m_LevelName = levelName;
                m_IsAdditive = isAdditive;
                m_LoadScene = loadScene;
            }

            public override bool Update()
            {
                if (m_Finished)
                    return false;

                if (m_Request == null)
                {
                    string error;
                    LoadedAssetBundle bundle = GetLoadedAssetBundle(m_AssetBundleName, out error);
                    if (bundle == null)
                    {
                        if (string.IsNullOrEmpty(error))
                            return true;

                        Debug.LogErrorFormat("AssetBundleManager - level '{0}' not loaded: {1}", m_LevelName, error);
                        Finish(false);
                        return false;
                    }

                    if (!m_LoadScene)
                    {
                        Finish(true);
                        return false;
                    }

                    m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                    if (m_Request == null)
                    {
                        Debug.LogErrorFormat("AssetBundleManager - level '{0}' could not be loaded from '{1}'.", m_LevelName, m_AssetBundleName);
                        Finish(false);
                        return false;
                    }
                }

                if (!m_Request.isDone)
                    return true;

                Finish(true);
                return false;
            }

            public override bool IsDone()
            {
                return m_Finished;
            }

            private void Finish(bool loaded)
            {
                m_Finished = true;

                EventID eventID = loaded ? EventID.LevelLoadedFromAssetBundle : EventID.LevelFailedToLoadFromAssetBundle;
                EventHandler.ExecuteEvent<string, string>(Events.GetEventIDString(eventID), m_AssetBundleName, m_LevelName);
            }
        }
        #endregion

        #region MonoBehaviour
        private static void EnsureInstance()
        {
            if (instance != null)
                return;

            GameObject managerObject = new GameObject("AssetBundleManager");
            instance = managerObject.AddComponent<AssetBundleManager>();
            DontDestroyOnLoad(managerObject);
        }

        private void Update()
        {
            if (instance != this)
                return;

            UpdateDownloadingBundles();
            UpdateBundleRequests();

            // An operation is dropped once it needs no more updates or is done.
            for (int i = 0; i < m_InProgressOperations.Count; )
            {
                AssetBundleLoadOperation operation = m_InProgressOperations[i];
                if (!operation.Update() || operation.IsDone())
                    m_InProgressOperations.Remove(operation);
                else
                    i++;
            }

            // A manifest operation that ended without FinishedLoadingManifest failed.
            if (m_LoadingManifestID != null && !m_InProgressOperations.Contains(m_LoadingManifestOperation))
            {
                Debug.LogErrorFormat("AssetBundleManager - failed to load the manifest of '{0}'.", m_LoadingManifestID);
                EndManifestLoad();
            }

            LoadNextManifest();
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }
        #endregion
    }
}
