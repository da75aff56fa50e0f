// Stand-in for the Unity edition of the AWS SDK's DynamoDBContext: its callback forms of LoadAsync/SaveAsync, on top of NuGet's real DynamoDBContext.
using System;
using System.Threading.Tasks;
using Amazon.DynamoDBv2;
using UnityEngine;

// In the global namespace on purpose. The engine edition declares the callback forms on DynamoDBContext itself.
// As extension methods they would never be chosen: NuGet's DynamoDBContext has LoadAsync<T>(object hashKey,
// object rangeKey, ...), and since C# 10 a lambda converts to object, so `LoadAsync<T>(key, result => ...)`
// would compile into a load that takes the callback for a range key. A class of this name in the global
// namespace is what the game's `DynamoDBContext` (imported from Amazon.DynamoDBv2.DataModel) resolves to,
// and its own overloads win over the base class's. Everything else is the real context.
public class DynamoDBContext : Amazon.DynamoDBv2.DataModel.DynamoDBContext
{
    readonly IAmazonDynamoDB m_Client;

    public DynamoDBContext(IAmazonDynamoDB client) : base(client)
    {
        m_Client = client;
    }

    // Loads the item with this hash key on a worker thread; the callback runs on the main thread (the frame loop).
    public void LoadAsync<T>(object hashKey, Action<AmazonDynamoDBResult<T>> callback)
    {
        Task<T> work = Task.Run(async () =>
        {
            await DynamoDBLocalTables.EnsureAsync(m_Client).ConfigureAwait(false);
            return await base.LoadAsync<T>(hashKey).ConfigureAwait(false);
        });
        work.ContinueWith(t =>
        {
            var result = new AmazonDynamoDBResult<T>(t.Status == TaskStatus.RanToCompletion ? t.Result : default, Failure(t));
            EngineLoop.RunOnMainThread(() => callback?.Invoke(result));
        }, TaskScheduler.Default);
    }

    // Saves (puts) the object on a worker thread; the callback runs on the main thread (the frame loop).
    public void SaveAsync<T>(T value, Action<AmazonDynamoDBResult> callback)
    {
        Task work = Task.Run(async () =>
        {
            await DynamoDBLocalTables.EnsureAsync(m_Client).ConfigureAwait(false);
            await base.SaveAsync(value).ConfigureAwait(false);
        });
        work.ContinueWith(t =>
        {
            var result = new AmazonDynamoDBResult(Failure(t));
            EngineLoop.RunOnMainThread(() => callback?.Invoke(result));
        }, TaskScheduler.Default);
    }

    static Exception Failure(Task t)
    {
        if (t.IsCanceled) return new OperationCanceledException();
        if (!t.IsFaulted) return null;
        var e = t.Exception.Flatten();
        return e.InnerExceptions.Count == 1 ? e.InnerExceptions[0] : e;
    }
}
