using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Weapons;
using SELDELOR.ThirdPersonCamera;
using SELDELOR.Tools.AssetBundles;
using SELDELOR.UI.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

/// <summary>
/// Asset bundles: the UI scene group of the boot, weapon prefabs loaded from
/// their bundle behind the level manifest, the error path the callers rely on, and the
/// third-person camera.
/// </summary>
public class AssetBundleTests : GameTest
{
    /// <summary>
    /// Every registered bundle path, so Dispose can unregister them all.
    /// </summary>
    readonly List<string> bundleNames = new List<string>();
    /// <summary>
    /// Event logs in arrival order; the assertions compare whole sequences.
    /// </summary>
    readonly List<string> loaded = new List<string>(), failed = new List<string>(), manifests = new List<string>(), levels = new List<string>();

    public AssetBundleTests()
    {
        // Clear anything an earlier test left loaded or queued before this test's handlers go on.
        ResetBundles();
        // Recorded as "bundle|id|type", for example "shared.ab|<id>|GameObject".
        On<string, string, Type>(EventID.AssetBundleLoaded, (b, id, t) => loaded.Add(b + "|" + id + "|" + t.Name));
        On<string, string, Type>(EventID.AssetBundleFailedToLoad, (b, id, t) => failed.Add(b + "|" + id + "|" + t.Name));
        On<string, string>(EventID.ManifestAssetBundleLoaded, (b, id) => manifests.Add(id));
        On<string, string>(EventID.LevelLoadedFromAssetBundle, (b, level) => levels.Add("loaded " + level));
        On<string, string>(EventID.LevelFailedToLoadFromAssetBundle, (b, level) => levels.Add("failed " + level));
    }

    public override void Dispose()
    {
        ResetBundles();
        bundleNames.ForEach(AssetBundle.Unregister);
        // Clears axes set here, such as the camera test's "Mouse Y".
        Input.ResetAll();
        base.Dispose();
    }

    /// <summary>The loader and the engine's bundle list are static (and other tests' managers queue manifests):
    /// every test starts and ends with no bundle loaded and no manifest queued.</summary>
    static void ResetBundles()
    {
        // Collections are emptied through their own Clear. Other reference fields are nulled.
        // Value types, consts and readonly fields are left alone, since consts and readonly fields
        // cannot be assigned this way.
        foreach (FieldInfo f in typeof(AssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        {
            object value = f.GetValue(null);
            // A null field has no Clear and is only assigned null again.
            MethodInfo clear = value?.GetType().GetMethod("Clear", Type.EmptyTypes);
            if (clear != null) clear.Invoke(value, null);
            else if (!f.FieldType.IsValueType && !f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
        }
        // true also unloads the objects taken from the bundles.
        AssetBundle.UnloadAllAssetBundles(true);
    }

    /// <summary>Managers that hook the bundle events in Awake and never unhook: undone after the test.</summary>
    void Unhook(MonoBehaviour manager)
    {
        // A new delegate on the same instance and method equals the one hooked in Awake, which
        // lets UnregisterEvent and -= find it. A manager without the method gives null.
        Delegate Bound(Type type, string name)
        {
            MethodInfo m = manager.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m == null ? null : Delegate.CreateDelegate(type, manager, m);
        }
        // Runs after the test, once the manager is no longer in use.
        undo.Add(() =>
        {
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.AssetBundleLoaded), (Action<string, string, Type>)Bound(typeof(Action<string, string, Type>), "OnAssetBundleLoaded"));
            foreach (var (id, name) in new[] { (EventID.ManifestAssetBundleLoaded, "OnManifestAssetBundleLoaded"), (EventID.LevelLoadedFromAssetBundle, "OnLevelLoadedFromAssetBundle"), (EventID.LevelFailedToLoadFromAssetBundle, "OnLevelFailedToLoadFromAssetBundle") })
                EventHandler.UnregisterEvent(Events.GetEventIDString(id), (Action<string, string>)Bound(typeof(Action<string, string>), name));
            // Skipped when the manager has no OnSceneLoaded.
            if (Bound(typeof(UnityEngine.Events.UnityAction<Scene, LoadSceneMode>), "OnSceneLoaded") is UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded)
                SceneManager.sceneLoaded -= onLoaded;
        });
    }

    /// <summary>A bundle file in the folder of a set of bundles (under StreamingAssets), holding these scenes and assets.
    /// Declared for its path: every set's manifest bundle has the same file name ("Windows").</summary>
    void Bundle(string assetBundleID, string name, string[] scenePaths, params UnityEngine.Object[] assets)
    {
        // The name is appended to this without a separator, so the IDs used here end in '/'.
        string folder = Application.streamingAssetsPath + "/" + assetBundleID;
        Directory.CreateDirectory(folder);
        // An empty file, so the bundle's path exists on disk. A bundle registered without a file
        // fails to load, as shared.ab does below.
        File.WriteAllBytes(folder + name, new byte[0]);
        AssetBundle.Register(folder + name, scenePaths, assets);
        bundleNames.Add(folder + name);
    }

    static AssetBundleManifest Manifest(params (string bundle, string[] deps)[] bundles)
    {
        var manifest = new AssetBundleManifest();
        // Each bundle with its own hash and the bundles it depends on.
        foreach (var (bundle, deps) in bundles) manifest.Add(bundle, Hash128.Compute(bundle), deps);
        return manifest;
    }

    [Fact]
    public void BootLoadsTheFrontendUISceneGroupFromItsBundles()
    {
        string id = UISceneManager.AssetBundleID;
        var group = ScriptableObject.CreateInstance<UISceneGroupData>();
        group.name = "UISceneGroupData";
        group.firstScene = "Screen_MainMenu";
        // ui_frontend.ab depends on ui_base.ab, so loading it needs the base scene too.
        Bundle(id, "Windows", null, Manifest(("ui_base.ab", new string[0]), ("ui_frontendgroup.ab", new string[0]), ("ui_frontend.ab", new[] { "ui_base.ab" })));
        Bundle(id, "ui_base.ab", new[] { "Assets/UI/Screen_UIBase.unity" });
        Bundle(id, "ui_frontendgroup.ab", null, group);
        Bundle(id, "ui_frontend.ab", new[] { "Assets/UI/Screen_MainMenu.unity", "Assets/UI/Screen_Options.unity" });

        // The scenes as the bundles hold them: the base with its camera, then one UIScene each.
        Camera baseCamera = null;
        UISceneBase uiBase = null;
        // The builder runs when the bundle's scene loads, standing in for the scene's contents.
        SceneManager.RegisterSceneBuilder("Screen_UIBase", scene =>
        {
            baseCamera = new GameObject("UICamera").AddComponent<Camera>();
            uiBase = Create<UISceneBase>("UIBase", ("uiBaseCamera", baseCamera), ("uiBaseGameObjects", new GameObject[0]));
        });
        var screens = new Dictionary<string, UIScene>();
        foreach (string name in new[] { "Screen_MainMenu", "Screen_Options" })
            SceneManager.RegisterSceneBuilder(name, scene =>
            {
                var go = new GameObject(name);
                go.AddComponent<CanvasGroup>();
                go.AddComponent<Canvas>();
                screens[name] = go.AddComponent<UIScene>();
            });

        var finished = new List<string>();
        UISceneManager.UISceneGroupFinishedLoadingHandler onFinished = finished.Add;
        UISceneManager.UISceneGroupFinishedLoading += onFinished;
        // The event is static, so the handler is removed after the test.
        undo.Add(() => UISceneManager.UISceneGroupFinishedLoading -= onFinished);

        var manager = Create<UISceneManager>();
        Unhook(manager);
        Frames(5);   // Start queues the UI manifest; it loads, then ui_base.ab
        Assert.Contains(id, manifests);

        // The splash's loading screen has faded in (XUILoadingScreenManager.TransitionComplete, Loading).
        manager.StopUISceneGroup();
        manager.LoadUIScenesAssetBundles("ui_frontend.ab", "ui_frontendgroup.ab", true);
        // Polled with a limit of 120 frames. If the group never finishes, the list stays empty and
        // the asserts below fail.
        for (int i = 0; i < 120 && finished.Count == 0; i++) Frames();

        Assert.Equal(new[] { "ui_frontend.ab" }, finished);
        Assert.Equal(2, screens.Count);
        Assert.Equal("Screen_MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(screens["Screen_MainMenu"].gameObject.activeSelf);
        Assert.False(screens["Screen_Options"].gameObject.activeSelf);
        Assert.True(uiBase.gameObject.activeSelf);
        // Screens render with the base scene's camera.
        Assert.Same(baseCamera, screens["Screen_Options"].canvas.worldCamera);
        Assert.True(manager.UIIsActive);
    }

    [Fact]
    public void WeaponPrefabsLoadFromTheirBundleAfterTheLevelManifest()
    {
        string envID = "SELDELOR.AssetBundles/Env/Windows/", weaponsID = "SELDELOR.AssetBundles/Weapons/Windows/";
        // An empty manifest is enough for LevelManager to queue and load it first.
        Bundle(envID, "Windows", null, Manifest());
        // Each set's manifest bundle has the same file name; weapons_melee.ab needs weapons_shared.ab.
        Bundle(weaponsID, "Windows", null, Manifest(("weapons_melee.ab", new[] { "weapons_shared.ab" }), ("weapons_shared.ab", new string[0])));
        GameObject Prefab(WeaponType type)
        {
            var go = new GameObject(type.ToString());
            // Inactive so the prefab's components don't wake as scene objects.
            go.SetActive(false);
            Set(go.AddComponent<WeaponInfo>(), "weaponType", type);
            return go;
        }
        GameObject bat = Prefab(WeaponType.BaseballBat), blunderbuss = Prefab(WeaponType.Blunderbuss);
        Bundle(weaponsID, "weapons_melee.ab", null, bat, blunderbuss);
        Bundle(weaponsID, "weapons_shared.ab", null);

        WeaponTypeData Weapon(WeaponType type)
        {
            var data = new WeaponTypeData();
            Set(data, "weaponType", type);
            Set(data, "assetBundleName", "weapons_melee.ab");
            // The asset name is the enum name, the same name Prefab gives the object.
            Set(data, "assetName", type.ToString());
            return data;
        }
        var weaponsData = ScriptableObject.CreateInstance<WeaponsData>();
        weaponsData.weaponTypeData = new List<WeaponTypeData> { Weapon(WeaponType.BaseballBat), Weapon(WeaponType.Blunderbuss) };
        weaponsData.weaponSetData = new List<WeaponSetData>();

        // As in the boot scene: the level manager queues its manifest first, the weapons follow.
        Create<LevelManager>("LevelManager", ("levelsData", ScriptableObject.CreateInstance<LevelsData>()));
        var weapons = Create<WeaponManager>("WeaponManager", ("weaponsData", weaponsData));
        Unhook(weapons);
        // Polled for at most 60 frames, until the last weapon is in.
        for (int i = 0; i < 60 && weapons.GetWeaponObject(WeaponType.Blunderbuss) == null; i++) Frames();

        // Queue order: the level manifest first, then the weapons.
        Assert.Equal(new[] { envID, weaponsID }, manifests);
        Assert.Same(bat, weapons.GetWeaponObject(WeaponType.BaseballBat));
        Assert.Same(blunderbuss, weapons.GetWeaponObject(WeaponType.Blunderbuss));
        // One load event for the bundle, though both weapons asked for it.
        Assert.Equal(new[] { "weapons_melee.ab|" + weaponsID + "|GameObject" }, loaded);
        // Both weapons asked for the bundle while it was being read: two references each.
        Assert.Equal(2, AssetBundleManager.GetLoadedAssetBundle("weapons_melee.ab", out string error).m_ReferencedCount);
        Assert.Equal(2, AssetBundleManager.GetLoadedAssetBundle("weapons_shared.ab", out error).m_ReferencedCount);
        Assert.Empty(failed);
    }

    [Fact]
    public void AMissingBundleFailsUntilRemovedFromTheErrors()
    {
        string id = "Tests.AssetBundles/Levels/Windows/";
        AssetBundleManager.SetSourceAssetBundleDirectory("/" + id, id);
        Bundle(id, "Windows", null, Manifest(("level_test.ab", new[] { "shared.ab" }), ("shared.ab", new string[0])));
        Bundle(id, "level_test.ab", new[] { "Assets/Levels/Level_Test.unity" });
        // Queued directly, with no manager in this test to do it.
        AssetBundleManager.AddManifestToLoad(id);
        Frames(3);
        Assert.Equal(new[] { id }, manifests);

        // shared.ab has no file: the asset load ends empty and the level that needs it fails.
        AssetBundleLoadAssetOperation asset = AssetBundleManager.LoadAssetAsync("shared.ab", "Props", typeof(GameObject), id);
        AssetBundleManager.LoadLevelAsync("level_test.ab", "Level_Test", true, id);
        Frames(3);
        Assert.True(asset.IsDone());
        Assert.Null(asset.GetAsset<GameObject>());
        // The dependency fails first, then the level bundle that needs it.
        Assert.Equal(new[] { "shared.ab|" + id + "|GameObject", "level_test.ab|" + id + "|Scene" }, failed);
        Assert.Equal(new[] { "failed Level_Test" }, levels);
        // The level bundle is not loaded, and its error names the missing dependency.
        Assert.Null(AssetBundleManager.GetLoadedAssetBundle("level_test.ab", out string error));
        Assert.Contains("shared.ab", error);

        // The file appears, but the error stands until the caller removes it (LevelManager.OnAssetBundleLoadFailed).
        Bundle(id, "shared.ab", null);
        // Retried while the earlier error is still recorded, so this fails again as the third
        // failure.
        AssetBundleManager.LoadAssetBundle("shared.ab", id);
        Frames(2);
        Assert.Equal(3, failed.Count);
        Assert.Null(AssetBundleManager.GetLoadedAssetBundle("shared.ab", out error));
        Assert.NotNull(error);

        // Only after this does the next load read the file that now exists.
        AssetBundleManager.RemoveFromErrors("shared.ab");
        AssetBundleManager.LoadLevelAsync("level_test.ab", "Level_Test", true, id);
        Frames(3);
        Assert.Equal(new[] { "failed Level_Test", "loaded Level_Test" }, levels);
        Assert.True(SceneManager.GetSceneByName("Level_Test").isLoaded);
        Assert.Equal(2, SceneManager.sceneCount);   // loaded additively, beside the first scene
        Assert.NotNull(AssetBundleManager.GetLoadedAssetBundle("level_test.ab", out error));
    }

    [Fact]
    public void CameraKeepsItsDistanceAndFreeFormLimitsThePitch()
    {
        var target = new GameObject("Player").transform;
        var cameraObject = new GameObject("Camera");
        var freeForm = cameraObject.AddComponent<FreeForm>();
        var follow = cameraObject.AddComponent<CameraController>();
        follow.SetTarget(target);

        Input.SetAxis("Mouse Y", 4f);   // 20 degrees up a frame
        // 5 frames x 20 degrees would be 100 degrees up; FreeForm holds it at 60 degrees.
        Frames(5);
        Assert.Equal(-60f, Pitch(cameraObject.transform), 3);
        target.position = new Vector3(10f, 0f, -4f);
        Frames();
        Vector3 lookPoint = target.position + follow.offsetVector;
        Assert.Equal(follow.desiredDistance, Vector3.Distance(cameraObject.transform.position, lookPoint), 3);
        // The camera sits desiredDistance back along its forward from the look point.
        Assert.Equal(0f, Vector3.Distance(lookPoint - cameraObject.transform.forward * follow.desiredDistance, cameraObject.transform.position), 3);

        freeForm.limitPitch = false;
        Frames();
        // From -60 degrees, one more 20 degree frame with no limit gives -80 degrees.
        Assert.Equal(-80f, Pitch(cameraObject.transform), 3);
    }

    static float Pitch(Transform t)
    {
        float x = t.localRotation.eulerAngles.x;
        // eulerAngles.x is 0..360, so 300 is read as -60, and negative means up.
        return x > 180f ? x - 360f : x;
    }
}
