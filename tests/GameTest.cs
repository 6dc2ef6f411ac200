using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanroro;
using UnityEngine;
using Xunit;

// The managers and the stand-ins keep static state: one test at a time, each from a clean start.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts with no objects, static state reset and a save folder of its own.</summary>
public abstract class GameTest
{
    protected const string Activity = "com.unity3d.player.UnityPlayer.currentActivity.";
    protected const string Utils = "com.lanroro.libs.Utils.";
    protected UserData user;

    protected GameTest()
    {
        Restart();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game-test").FullName;
    }

    /// <summary>The static fields of the game and the stand-ins as they were before any test ran.</summary>
    static readonly Dictionary<FieldInfo, object> initial = new[] { typeof(GameObject).Assembly, typeof(UserData).Assembly }
        .SelectMany(assembly => assembly.GetTypes()).Where(t => !t.Name.Contains('<') && !t.IsGenericTypeDefinition)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));

    /// <summary>A new start of the app: objects and static state are gone, the save folder stays.</summary>
    protected static void Restart()
    {
        foreach (var o in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>()) UnityEngine.Object.Destroy(o);
        var save = Application.persistentDataPath;
        foreach (var field in initial)
        {
            if (field.Value is IList list && !list.IsFixedSize) list.Clear();
            if (field.Value is IDictionary dict) dict.Clear();
            field.Key.SetValue(null, field.Value);
        }
        Application.persistentDataPath = save;
    }

    /// <summary>The first scene as the start builds it, booted by one frame.</summary>
    protected UserData Boot(int levels = 3)
    {
        var scene = new GameObject("Boot");
        scene.AddComponent<GameData>().levels = Enumerable.Range(0, levels).Select(i => new GameLevel()).ToArray();
        scene.AddComponent<SoundManager>().sounds.Add(new AudioClip { name = "Purchase" });
        user = scene.AddComponent<UserData>();
        scene.AddComponent<BootStrapper>();
        Engine.Step(0.1f);
        return user;
    }

    /// <summary>Writes a config into the save folder, where it wins over the shipped one.</summary>
    protected static void Config(string name, string json)
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, name + ".json"), json.Replace('\'', '"'));
    }

    protected static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f) Engine.Step(0.1f);
    }

    /// <summary>The Java side answers this call.</summary>
    protected static void Answer(string classMember, Func<object[], object> answer) { AndroidJavaObject.answers[classMember] = answer; }

    /// <summary>The Java side sends a message back.</summary>
    protected static void Send(string objectName, string method, string message = "")
    {
        UnitySendMessageDispatcher.Dispatch(objectName, method, message.Replace('\'', '"'));
    }

    /// <summary>The arguments of each call to the Java side's "class.member".</summary>
    protected static List<object[]> Calls(string classMember)
    {
        return AndroidJavaObject.calls.Where(c => c.className + "." + c.method == classMember).Select(c => c.args).ToList();
    }
}
