using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each test starts from an empty engine, with its own data folders, and
/// builds the objects it needs as a scene would (fields set before Awake).
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();

    static GameTest()
    {
        // Web requests the game makes (its public-address lookup) go to a closed port of this
        // machine, never out; the local DynamoDB server is reached directly.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
    }

    protected GameTest()
    {
        Directory.CreateDirectory(Folder);
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Folder, "persistent");
        Application.dataPath = Path.Combine(Folder, "Data");
        PlayerPrefs.FilePath = Path.Combine(Folder, "PlayerPrefs.json");
        Debug.isDebugBuild = true;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type) => Log.Add(condition);

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        UnityEngine.Networking.NetworkTransport.Shutdown();
        EngineLoop.Reset();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }

    /// <summary>Builds an object with T on it, sets the given fields, then wakes it.</summary>
    protected static T Create<T>(string name = null, params (string field, object value)[] fields) where T : Component
    {
        GameObject go = new GameObject(name ?? typeof(T).Name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        foreach (var (field, value) in fields)
            Set(component, field, value);
        go.SetActive(true);
        return component;
    }

    protected static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    protected static object Get(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    protected static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step();
    }
}
