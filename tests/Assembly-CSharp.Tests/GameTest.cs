using System;
using System.IO;
using UnityEngine;
using Xunit;

// The Unity stand-in keeps one world per process, as the engine does: tests run one at a time,
// each from an empty world with its own PlayerPrefs file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    /// <summary>
    /// One PlayerPrefs file per test instance, removed in Dispose.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "steamdefense-test-" + Guid.NewGuid().ToString("N") + ".txt");

    protected GameTest()
    {
        // The world is emptied before the statics that point into it are cleared.
        PlayerLoop.Reset();
        GuiBase.ResourceListeners.Clear(); // the resource counters of an earlier test's world, dropped without OnDestroy
        foreach (var prefabs in new System.Collections.IDictionary[] { PrefabLibrary.spells, PrefabLibrary.buildings, PrefabLibrary.damageEffects })
            prefabs.Clear(); // an earlier test's world's prefabs, destroyed with it (the engine's assets stay)
        PlayerPrefs.FilePath = prefs;
        // Reload after setting the path, so values come from this test's file and not the previous
        // one.
        PlayerPrefs.Reload();
        GlobalSetup.SetProjectConfig(ProjectAssets.Config); // as LoaderUI does before the main menu, where a test may start
    }

    public void Dispose()
    {
        // Resetting again keeps this test's objects from running into the next test.
        PlayerLoop.Reset();
        if (File.Exists(prefs)) File.Delete(prefs);
    }
}
