/*
 * Loads the Menu, Gameplay and Benchmark scenes through Game and drives them with timed steps and
 * held keys. Each test then checks UI alpha and fill, which objects are active and how often scene
 * signals fire. Signal counts come from Count, which subscribes on the loaded scene's SignalBus,
 * so it must be called after the scene loads and before the action it measures. Step times add up,
 * so each check rests on the seconds run since the scene loaded. Log entries carry their type as a
 * prefix, which lets tests require plain logs only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zenject;

/// <summary>The jobs of "start the game", run through the example's scenes and the player loop.</summary>
public class GameplayTests
{
    [Fact]
    public void MenuPlayButtonFadesThenLoadsGameplay()
    {
        // 0.6 s of Menu lets the fader clear to alpha 0.
        var game = new Game("Menu").Do("wait 0.6");
        Assert.Equal(0.0f, Alpha("Fader"));

        game.Do("button PlayButton", "wait 0.3");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // 0.3 s after the click the fader is more than half in while the Menu is still loaded; the
        // scene changes only after the fade.
        Assert.True(Alpha("Fader") > 0.5f);
        game.Do("wait 0.3");
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Assert.True(Game.IsShown("Splash"));
    }

    [Fact]
    public void SplashHidesOnAnyKeyThenHealthIconsAppearOneByOne()
    {
        var game = new Game("Gameplay").Do("wait 1");
        // Counting starts before any key, so the single firing below comes from the keys.
        var played = Count<GameplaySignals.PlayClicked>();
        Assert.True(Game.IsShown("Splash"));

        // A second key during the fade fires nothing more.
        game.Do("press Return", "press X", "wait 0.5");
        Assert.False(Game.IsShown("Splash"));
        Assert.Equal(1, played());

        var counts = new List<int>();
        // Samples the icon count every 0.03 s for 1.2 s. Distinct keeps first appearances in
        // order, so the counts first appear as 0, 1, 2 and 3 with no other value.
        for (int i = 0; i < 40; i++)
        {
            counts.Add(Shown("HealthIcon(Clone)"));
            game.Do("wait 0.03");
        }
        Assert.Equal(new[] { 0, 1, 2, 3 }, counts.Distinct());

        // A hit between two icons of the reveal takes the last one; the reveal goes on with the rest.
        game = new Game("Gameplay").Do("wait 0.6");
        Assert.Equal(1, Shown("HealthIcon(Clone)"));
        // The hit comes while one icon is shown.
        Game.Find<PlayerController>("Player").Hit(1);
        game.Do("wait 1");
        Assert.Equal(2, Shown("HealthIcon(Clone)"));
        Assert.DoesNotContain(game.Log, x => x.StartsWith("Exception"));
    }

    [Fact]
    public void BlessingChannelsInTheZoneAndCompletesTheLocation()
    {
        var game = new Game("Gameplay");
        var located = Count<GameplaySignals.LocationCompleted>();
        var won = Count<GameplaySignals.GameOverWin>();
        var structure = Game.Find<DestructibleVoxelObjectInstance>("Structure");
        var zone = Game.Find<BoxCollider>("BlessingZone");

        // Walks in before the hazard drops on its way.
        game.Do("hold W 1.5");
        Assert.True(Game.IsShown("PromptText"));
        int whole = structure.Fractures.Count;

        // Space stays held across the wait instead of being tapped, so the channel runs for the
        // whole second.
        Input.SetKey(KeyCode.Space, true);
        game.Do("wait 1");
        Assert.False(Game.IsShown("PromptText"));
        Assert.Equal(1.0f, Alpha("ChannelBar"));
        float fill = Fill("ChannelFill");
        // After 1 s the fill is about a third, and part of the Structure is gone but not all of
        // it.
        Assert.InRange(fill, 0.3f, 0.37f);
        Assert.InRange(structure.Fractures.Count, 1, whole - 1);
        int left = structure.Fractures.Count;

        Input.SetKey(KeyCode.Space, false);
        game.Do("wait 0.5");
        Assert.Equal(0.0f, Alpha("ChannelBar"));
        // Letting go hides the bar but keeps the fill, and nothing more is destroyed.
        Assert.Equal(fill, Fill("ChannelFill"));
        Assert.Equal(left, structure.Fractures.Count);
        Assert.True(Game.IsShown("PromptText"));

        // Out of the zone (sideways, clear of the hazard) Space starts no channel.
        game.Do("hold D 0.9");
        Assert.False(Game.IsShown("PromptText"));
        game.Do("hold Space 1");
        // Space held outside the zone neither shows the bar nor changes the fill.
        Assert.Equal(0.0f, Alpha("ChannelBar"));
        Assert.Equal(fill, Fill("ChannelFill"));

        // Back in the zone, 2.5 s more of Space finish the channel.
        game.Do("hold A 0.9", "hold Space 2.5");
        Assert.Empty(structure.Fractures);
        // Completion disables the zone's trigger and swaps its visuals.
        Assert.False(zone.enabled);
        Assert.False(Game.IsShown("ZoneActive"));
        Assert.True(Game.IsShown("ZoneCompleted"));
        Assert.False(Game.IsShown("PromptText"));
        // Location completed and game won each fire once.
        Assert.Equal((1, 1), (located(), won()));
        // One from the zone's spawner, one from the boss's, which outlives the boss.
        Assert.Equal(2, Shown("Cleansed(Clone)"));
        Assert.False(Game.IsShown("BadBoss"));
        Assert.True(Game.IsShown("BossSpawner"));

        Assert.False(Game.IsShown("WinPanel"));
        // The win panel appears only some seconds after completion.
        game.Do("wait 4");
        Assert.True(Game.IsShown("WinPanel"));
        Assert.False(Game.IsShown("LosePanel"));
        // Only plain logs: no warnings, errors or exceptions.
        Assert.All(game.Log, x => Assert.StartsWith("Log:", x));
    }

    [Fact]
    public void HazardsDropAndHitThePlayerAndWalkingThroughAllThreeLoses()
    {
        // The key press starts play first, so the icons' reveal is over before the hit.
        var game = new Game("Gameplay").Do("press Return", "wait 0.8");
        var lost = Count<GameplaySignals.GameOverLose>();
        var player = Game.Find<PlayerController>("Player");
        // At 0.8 s the marker projector is on and no body is shown; 0.3 s later this has flipped
        // and three hazard bodies are active.
        Assert.True(Game.Find<Projector>("HazardMarker").enabled);
        Assert.False(Game.IsShown("HazardBody"));
        game.Do("wait 0.3");
        Assert.False(Game.Find<Projector>("HazardMarker").enabled);
        Assert.Equal(3, Shown("HazardBody"));
        game.Do("wait 0.5");
        Assert.Equal(3, Shown("HealthIcon(Clone)"));

        // Straight on into the middle hazard, then along the line through the left and the right one.
        game.Do("hold W 0.6");
        // Walking into the middle hazard costs one health and removes that hazard.
        Assert.Equal(2, player.Health);
        Assert.Equal(2, Shown("HealthIcon(Clone)"));
        Assert.Equal(2, Shown("Hazard"));
        game.Do("hold A 0.9");
        Assert.Equal(1, player.Health);
        game.Do("hold D 1.6");
        // After the third hit no hazard is left, the player is gone and the lose signal fired
        // once.
        Assert.Equal(0, Shown("Hazard"));
        Assert.False(Game.IsShown("Player"));
        Assert.Equal(1, lost());
        game.Do("wait 1");
        Assert.Equal(0, Shown("HealthIcon(Clone)"));
        // Icons clear within a second, but the lose panel shows only 2.5 s after the last hit.
        Assert.False(Game.IsShown("LosePanel"));
        game.Do("wait 1.5");
        Assert.True(Game.IsShown("LosePanel"));
        Assert.False(Game.IsShown("WinPanel"));
        Assert.All(game.Log, x => Assert.StartsWith("Log:", x));
    }

    [Fact]
    public void AHitLargerThanTheHealthLeftStopsAtZeroAndLosesOnce()
    {
        new Game("Gameplay").Do("wait 0.1");
        var lost = Count<GameplaySignals.GameOverLose>();
        var player = Game.Find<PlayerController>("Player");
        // A hit of 5 is clamped at zero health and fires the lose signal once.
        player.Hit(5);
        Assert.Equal((0, 1), (player.Health, lost()));
    }

    [Fact]
    public void CleansedWalksToASampledPointAndIdlesWhileTheBossScreamsAfterThreeToFiveSeconds()
    {
        // Walks into the zone before the hazard drops on its way.
        var game = new Game("Gameplay").Do("hold W 1.5", "wait 1.35");
        var boss = Game.Find<Animator>("BadBoss");
        // 1.5 + 1.35 = 2.85 s in, the boss has not screamed; by 5.05 s it has.
        Assert.False(boss.IsTriggerSet("Scream"));
        game.Do("wait 2.2");
        Assert.True(boss.IsTriggerSet("Scream"));

        // The blessing's completion spawns one at the zone's spawner (and the boss's at its own).
        var start = Game.Find("CleansedSpawner").transform.position;
        // Holds Space one frame at a time, up to 120 frames, until the first Cleansed appears.
        Input.SetKey(KeyCode.Space, true);
        for (int i = 0; i < 120 && !Game.IsShown("Cleansed(Clone)"); i++)
        {
            game.Do("wait 0");
        }
        Input.SetKey(KeyCode.Space, false);
        // The zone's Cleansed is the one nearest its spawner; the boss's appears at another
        // spawner.
        var cleansed = PlayerLoop.ActiveObjects().Where(x => x.name == "Cleansed(Clone)").OrderBy(x => Vector3.Distance(x.transform.position, start)).First();
        Assert.Equal(start, cleansed.transform.position);
        var animator = cleansed.GetComponent<Animator>();
        var agent = cleansed.GetComponent<UnityEngine.AI.NavMeshAgent>();

        game.Do("wait 0.2");
        Assert.True(animator.IsTriggerSet("Run"));
        Assert.False(animator.IsTriggerSet("Idle"));
        var target = agent.destination;
        // The sampled destination is within 10 of the spawner, on the ground plane.
        Assert.InRange(Vector3.Distance(start, target), 0.0f, 10.0f);
        Assert.Equal(0.0f, target.y);
        // Polls up to 10 s for the arrival.
        for (int i = 0; i < 100 && !animator.IsTriggerSet("Idle"); i++)
        {
            game.Do("wait 0.1");
        }
        Assert.True(animator.IsTriggerSet("Idle"));
        Assert.False(animator.IsTriggerSet("Run"));
        // Idle starts only once it stands on the target.
        Assert.Equal(target, cleansed.transform.position);
        game.Do("wait 1.1");
        // Within 1.1 s of idling it runs again, to a new point.
        Assert.True(animator.IsTriggerSet("Run"));
        Assert.NotEqual(target, agent.destination);
        Assert.All(game.Log, x => Assert.StartsWith("Log:", x));
    }

    [Fact]
    public void TheLocationIsNotCompletedWhileAnotherBlessingObjectIsNot()
    {
        var game = new Game("Gameplay");
        var located = Count<GameplaySignals.LocationCompleted>();
        var won = Count<GameplaySignals.GameOverWin>();
        // A second zone placed far away. Object.Instantiate alone runs no Zenject injection, so
        // each behaviour is injected from the scene container.
        var other = UnityEngine.Object.Instantiate(Game.Find("BlessingZone"), new Vector3(20.0f, 0.0f, 20.0f), Quaternion.identity);
        var container = Game.Find<SceneContext>("SceneContext").Container;
        foreach (var behaviour in other.GetComponentsInChildren<MonoBehaviour>(true))
        {
            container.Inject(behaviour);
        }

        game.Do("hold W 1.5", "hold Space 3.5", "wait 4");
        Assert.True(Game.IsShown("ZoneCompleted"));
        // While the other blessing object is not completed, neither the location nor the win
        // fires, and the boss stays.
        Assert.Equal((0, 0), (located(), won()));
        Assert.True(Game.IsShown("BadBoss"));
        Assert.False(Game.IsShown("WinPanel"));
    }

    [Fact]
    public void EscapeQuitsF5ReloadsAndDebugLogShowsInThePanel()
    {
        var game = new Game("Gameplay").Do("wait 0.1");
        Debug.Log("hello panel");
        // Each log lands in the debug panel followed by a newline.
        Assert.Contains("hello panel\n", Game.Find<Text>("DebugText").text);

        var player = Game.Find("Player");
        game.Do("press F5");
        // The old Player compares equal to null once F5 has reloaded the scene, while a new Player
        // is active.
        Assert.True(player == null);
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Assert.True(Game.IsShown("Player"));
        Assert.False(Application.QuitRequested);

        game.Do("press Escape");
        // Reloading requests no quit; Escape does.
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void BenchmarkKeysBuildMeshesAndSliderSetsGridSize()
    {
        var game = new Game("Benchmark").Do("wait 0.1");
        var filter = Game.Find<MeshFilter>("Benchmark");
        Assert.Null(filter.sharedMesh);

        var vertices = new Dictionary<string, int>();
        foreach (var key in new[] { "Q", "W", "A", "S" })
        {
            game.Do("press " + key);
            // Each key builds a mesh; its vertex count is kept under that key.
            vertices[key] = filter.sharedMesh.vertexCount;
        }
        // A and S fill the interior, so their meshes have far more faces than the shells of Q and W.
        Assert.All(vertices.Values, x => Assert.True(x > 0));
        // Integer arithmetic: with Q at 100, A must exceed 150, and likewise S against W.
        Assert.True(vertices["A"] > vertices["Q"] * 3 / 2 && vertices["S"] > vertices["W"] * 3 / 2);
        // One generation log for each of the four key presses.
        Assert.Equal(4, game.Log.Count(x => x.StartsWith("Log: Generation: ")));

        // The slider sets the size to 8, shown as text, and Q then builds a mesh 1.6 wide.
        game.Do("slider SizeSlider 8", "press Q");
        Assert.Equal("8", Game.Find<Text>("SizeText").text);
        Assert.Equal(1.6f, filter.sharedMesh.bounds.size.x, 2);
    }

    private static int Shown(string name)
    {
        // Counts active objects with exactly this name, so clones need their "(Clone)" suffix.
        return PlayerLoop.ActiveObjects().Count(x => x.name == name);
    }

    private static float Alpha(string name)
    {
        return Game.Find<CanvasGroup>(name).alpha;
    }

    private static float Fill(string name)
    {
        return Game.Find<Image>(name).fillAmount;
    }

    /// <summary>Counts the signal's firings on the scene's bus from now on.</summary>
    private static Func<int> Count<T>()
    {
        // Captured by both lambdas, so the returned function reads the count the subscription
        // raises.
        int count = 0;
        Game.Find<SceneContext>("SceneContext").Container.Resolve<SignalBus>().Subscribe<T>(() => count++);
        return () => count;
    }
}
