// Stand-in for the tables that the game's DynamoDB account already holds: creates the missing ones from the schema file that ships with the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using UnityEngine;

// Reads a JSON list of CreateTable requests (TableName, KeySchema, AttributeDefinitions, BillingMode or
// ProvisionedThroughput) and, once per client, creates each table the server lacks and waits until it is ACTIVE.
// The file: $DYNAMODB_TABLES_FILE, else <Application.dataPath>/dynamodb-tables.json, else data/dynamodb-tables.json
// in the folder of the program or of the working directory, or in one of their parents (the repo root).
static class DynamoDBLocalTables
{
    public const string FileName = "dynamodb-tables.json";

    static readonly object s_Lock = new object();
    static readonly Dictionary<IAmazonDynamoDB, Task> s_Done = new Dictionary<IAmazonDynamoDB, Task>();

    // A failed attempt (server not up yet) is forgotten, so the next call tries again.
    public static Task EnsureAsync(IAmazonDynamoDB client)
    {
        lock (s_Lock)
        {
            if (s_Done.TryGetValue(client, out var t) && !t.IsFaulted && !t.IsCanceled) return t;
            t = CreateMissingAsync(client);
            s_Done[client] = t;
            return t;
        }
    }

    static async Task CreateMissingAsync(IAmazonDynamoDB client)
    {
        string path = FindFile();
        if (path == null)
        {
            Log("DynamoDB: no " + FileName + " found (set DYNAMODB_TABLES_FILE); tables are expected to exist already.");
            return;
        }
        foreach (var request in Read(path))
        {
            if (await StatusAsync(client, request.TableName).ConfigureAwait(false) == null)
            {
                try
                {
                    await client.CreateTableAsync(request).ConfigureAwait(false);
                    Log("DynamoDB: created table " + request.TableName + " from " + path);
                }
                catch (ResourceInUseException) { } // created meanwhile by someone else
            }
            for (int i = 0; i < 300; i++)
            {
                string status = await StatusAsync(client, request.TableName).ConfigureAwait(false);
                if (status == "ACTIVE") break;
                await Task.Delay(100).ConfigureAwait(false);
            }
        }
    }

    static async Task<string> StatusAsync(IAmazonDynamoDB client, string table)
    {
        try
        {
            var d = await client.DescribeTableAsync(new DescribeTableRequest { TableName = table }).ConfigureAwait(false);
            return d.Table.TableStatus.Value;
        }
        catch (ResourceNotFoundException) { return null; }
    }

    static string FindFile()
    {
        var env = Environment.GetEnvironmentVariable("DYNAMODB_TABLES_FILE");
        if (!string.IsNullOrEmpty(env)) return File.Exists(env) ? env : throw new FileNotFoundException("DYNAMODB_TABLES_FILE names no file", env);
        var beside = Path.Combine(Application.dataPath, FileName);
        if (File.Exists(beside)) return beside;
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                var p = Path.Combine(dir.FullName, "data", FileName);
                if (File.Exists(p)) return p;
            }
        return null;
    }

    static List<CreateTableRequest> Read(string path)
    {
        var list = new List<CreateTableRequest>();
        using var doc = JsonDocument.Parse(File.ReadAllText(path));
        foreach (var t in doc.RootElement.EnumerateArray())
        {
            var r = new CreateTableRequest { TableName = t.GetProperty("TableName").GetString() };
            r.KeySchema = new List<KeySchemaElement>();
            foreach (var k in t.GetProperty("KeySchema").EnumerateArray())
                r.KeySchema.Add(new KeySchemaElement(k.GetProperty("AttributeName").GetString(), KeyType.FindValue(k.GetProperty("KeyType").GetString())));
            r.AttributeDefinitions = new List<AttributeDefinition>();
            foreach (var a in t.GetProperty("AttributeDefinitions").EnumerateArray())
                r.AttributeDefinitions.Add(new AttributeDefinition(a.GetProperty("AttributeName").GetString(), ScalarAttributeType.FindValue(a.GetProperty("AttributeType").GetString())));
            if (t.TryGetProperty("BillingMode", out var mode)) r.BillingMode = BillingMode.FindValue(mode.GetString());
            if (t.TryGetProperty("ProvisionedThroughput", out var pt))
                r.ProvisionedThroughput = new ProvisionedThroughput(pt.GetProperty("ReadCapacityUnits").GetInt64(), pt.GetProperty("WriteCapacityUnits").GetInt64());
            list.Add(r);
        }
        return list;
    }

    static void Log(string message) => EngineLoop.RunOnMainThread(() => Debug.Log(message));
}
