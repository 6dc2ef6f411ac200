// The start: does the engine's part and no more. It builds the first scene in code, pumps frames until
// BootStrapper has loaded the next level, then prints what came up. The save folder is the first argument
// (default: save/ under the current folder).
using System;
using System.IO;
using Lanroro;
using UnityEngine;

class Program
{
    static int Main(string[] args)
    {
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "save");

        var scene = new GameObject("Boot");
        scene.AddComponent<GameData>().levels = new[] { new GameLevel(), new GameLevel(), new GameLevel() };
        scene.AddComponent<SoundManager>().sounds.Add(new AudioClip { name = "Purchase" });
        var userData = scene.AddComponent<UserData>();
        scene.AddComponent<BootStrapper>();

        for (int frame = 0; frame < 60 && Application.loadedLevel == 0; frame++) Engine.Step(1 / 30f);

        foreach (var manager in new MonoBehaviour[] { FullscreenAdsManager.Instance, GameCenter.Instance, ShareManager.Instance, StoreManager.Instance })
            foreach (var plugin in manager.gameObject.GetComponents<MonoBehaviour>())
                if (plugin != manager) Console.WriteLine(manager.name + ": " + plugin.GetType().Name);
        Console.WriteLine("level loaded: " + Application.loadedLevel + (Application.loadedLevel == 0 ? " (boot failed, still on the boot level)" : ""));
        Console.WriteLine("levels unlocked: " + userData.data.levels.FindAll(l => l.unlocked).Count + " of " + userData.data.levels.Count);
        Console.WriteLine("coins: " + userData.data.coins);
        return Application.loadedLevel == 0 ? 1 : 0;
    }
}
