using System.Collections.Generic;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world, so tests that drive it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads one of the example's scenes as the program does and drives it by its steps.</summary>
public sealed class Game
{
    public readonly List<string> Log = new List<string>();

    public Game(string scene)
    {
        Scenes.Register();
        Input.ReleaseAll();
        Application.QuitRequested = false;
        Application.logMessageReceived += (message, stackTrace, type) => Log.Add(type + ": " + message);
        SceneManager.LoadScene(scene);
    }

    /// <summary>Runs steps of the program's language (wait, hold, press, click, button, slider, call).</summary>
    public Game Do(params string[] steps)
    {
        foreach (var step in steps)
        {
            Program.Step(step);
        }
        return this;
    }

    public static GameObject Find(string name)
    {
        return Program.Find(name);
    }

    public static T Find<T>(string name)
    {
        return Program.Find(name).GetComponent<T>();
    }

    public static bool IsShown(string name)
    {
        foreach (var gameObject in PlayerLoop.ActiveObjects())
        {
            if (gameObject.name == name)
            {
                return true;
            }
        }
        return false;
    }
}
