// The tests' rig: each test builds the start's scene afresh in its own data folder, with the server stand-in on a
// free loopback port, and drives it as the host does (frames, touches, button presses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	static readonly ParseServer.Server server = ParseServer.Server.Start(0);
	protected readonly string data = Directory.CreateTempSubdirectory("game").FullName;

	protected static string ServerUrl { get { return "http://127.0.0.1:" + server.Port + "/1/"; } }
	protected static List<JsonObject> Users { get { return server.Users; } }
	protected static IEnumerable<JsonObject> Stored(string className) { return server.Objects.Where(o => o.Key == className).Select(o => o.Value); }
	protected static bool Logged(string content) { return Stored("Logs").Any(o => (string)o["content"] == content); }

	protected static SpawnPeopleScript Spawn { get { return SpawnPeopleScript.instance; } }
	protected static PauseScript Pause { get { return PauseScript.instance; } }
	protected static ShopScript Shop { get { return ShopScript.instance; } }

	/// <summary>Builds the scene; before runs between Awake and the first frame, as inspector values would.</summary>
	protected void Start(Action before = null)
	{
		Scene.Build(data, ServerUrl);
		UnityEngine.Random.seed = 7;
		if (before != null) before();
		Host.Frames(1);
	}

	/// <summary>Runs frames (giving the network a moment each) until done, for at most the given seconds of game time.</summary>
	protected static void Until(Func<bool> done, float seconds = 10)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) {
			Host.Frames(1);
			Thread.Sleep(1);
		}
		if (!done()) Console.Write(Host.Look());
		Assert.True(done());
	}

	protected static void Click(string name) { Assert.True(Host.Click(name), "button " + name); }

	protected static bool TakesInput(CanvasGroup screen) { return screen.gameObject.activeInHierarchy && screen.interactable; }

	/// <summary>From home: waits for the fade, presses play and waits until the round runs.</summary>
	protected static void Play()
	{
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("play");
		if (PlayerPrefs.GetInt("tutorialSeen", 0) == 1 && Pause.preGameCanvasGroup.gameObject.activeSelf) {
			Until(() => TakesInput(Pause.preGameCanvasGroup));
			Click("play");
		}
		Until(() => !Spawn.paused && !Spawn.ended);
	}

	/// <summary>Steps 0 and 1 last no time, so the first planet shows at once; later planets follow after the given seconds.</summary>
	protected void FastPlanets(float later = 100)
	{
		Spawn.sameBallsDuration = Spawn.firstPlanetDuration = 0;
		Spawn.secondPlanetDuration = Spawn.thirdPlanetDuration = Spawn.fourthPlanetDuration = later;
	}

	protected static ExitCubeScript Planet(float colour) { return Scene.planets[(int)colour]; }

	protected static PeopleMovingScript FirstDot()
	{
		Func<InfectionScript, bool> free = d => d.collider.enabled && !d.peopleMovingScript.anim && Inside(d.transform.position);
		Until(() => Spawn.infections.Any(free));
		return Spawn.infections.First(free).peopleMovingScript;
	}

	/// <summary>With spawning stopped and every dot pooled, one dot of the colour at a point, heading to another.</summary>
	protected static PeopleMovingScript Alone(float colour, Vector3 at, Vector3 to)
	{
		Spawn.enabled = false;
		foreach (InfectionScript d in Spawn.infections) ObjectPool.instance.PoolObject(d.peopleMovingScript.gameObject);
		PeopleMovingScript dot = ObjectPool.instance.GetObjectForType("People", true).GetComponent<PeopleMovingScript>();
		dot.infectionScript.infection = colour;
		dot.ClearPath();
		dot.transform.position = at;
		dot.path.Add(to);
		return dot;
	}

	protected static bool Inside(Vector3 p) { return Math.Abs(p.x) < 7 && Math.Abs(p.y) < 4; }

	/// <summary>Drags the dot to the planet with one finger.</summary>
	protected static void DragTo(PeopleMovingScript dot, ExitCubeScript planet)
	{
		Vector3 from = Host.OnScreen(dot.infectionScript.transform), to = Host.OnScreen(planet.transform);
		Host.Drag(from.x, from.y, to.x, to.y);
	}

	/// <summary>Plays a round and saves one dot into its own planet.</summary>
	protected void SaveOne()
	{
		Start(() => FastPlanets());
		Play();
		PeopleMovingScript dot = FirstDot();
		DragTo(dot, Planet(dot.infectionScript.infection));
		Until(() => ExitCubeScript.globalNbSaved >= 1);
	}

	/// <summary>Sends a dot into a planet of another colour, once a second planet is up, and waits for the end screen.</summary>
	protected static void LoseRound()
	{
		Until(() => Scene.planets.Count(p => p.gameObject.activeSelf) >= 2, 30);
		PeopleMovingScript dot = FirstDot();
		DragTo(dot, Scene.planets.First(p => p.gameObject.activeSelf && p.goodInfectionValue != dot.infectionScript.infection));
		Until(() => TakesInput(Pause.endCanvasGroup));
	}

	public void Dispose()
	{
		Assert.Empty(EngineHost.errors);
		Directory.Delete(data, true);
	}
}
