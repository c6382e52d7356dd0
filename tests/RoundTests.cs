using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
	[Fact]
	public void J3_ARoundSpawnsDotsShowsPlanetsStepByStepGrantsAFreePowerAndPicksModes()
	{
		// Every step lasts one second, so the round reaches step 6 within seconds; planet
		// colliders are off so the waits below can run through the steps with dots loose on
		// screen.
		Start(() => {
			Spawn.sameBallsDuration = Spawn.firstPlanetDuration = Spawn.secondPlanetDuration = 1;
			Spawn.thirdPlanetDuration = Spawn.fourthPlanetDuration = Spawn.beforeBonusDuration = 1;
			foreach (ExitCubeScript p in Scene.planets) p.GetComponent<Collider>().enabled = false;
		});
		Play();
		Until(() => Spawn.infections.Count > 0);
		// Dots already spawn while no planet shows; the first planet appears only at step 2.
		Assert.Equal(0, Scene.planets.Count(p => p.gameObject.activeSelf));
		Until(() => Spawn.step == 2);
		Assert.Equal(1, Scene.planets.Count(p => p.gameObject.activeSelf));
		// Read now so the later check can show the free-bonus background has moved.
		float bonusX = Spawn.backgroundFreeBonusTransform.position.x;
		Until(() => Spawn.step == 6);
		Assert.Equal(4, Scene.planets.Count(p => p.gameObject.activeSelf));
		// Exactly one planet was granted a free power, counted both in its preference and in
		// nbPower.
		Assert.Equal(1, Scene.planets.Sum(p => PlayerPrefs.GetInt(p.powerPlayerPref)));
		Assert.Equal(1, Scene.planets.Sum(p => p.nbPower));
		Host.Wait(0.6f);
		Assert.NotEqual(bonusX, Spawn.backgroundFreeBonusTransform.position.x);
		// Short mode durations make a pick from Randomized happen well inside the 30-second wait.
		Spawn.modeDuration = new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
		Until(() => Spawn.mode != SpawnPeopleScript.Mode.Randomized, 30);
		Assert.True(Time.timeScale > 1f);
	}

	[Fact]
	public void J3_TimeScaleRisesAndIsCappedPastTheFirstAcceleration()
	{
		Start();
		Play();
		Host.Frames(1);
		// Right after play starts the scale is 1, within 0.01.
		Assert.InRange(Time.timeScale, 1f, 1.01f);
		// A requested 4 comes out near 2.8 after one frame, so the applied scale is held below the
		// requested one.
		Spawn.currentTimeScale = 4f;
		Host.Frames(1);
		Assert.InRange(Time.timeScale, 2.79f, 2.81f);
	}

	[Fact]
	public void J3_TheSpawnGapGrowsFromTheMinimumTowardTheMaximumWithTheDotsOnScreen()
	{
		Start();
		Play();
		Until(() => Spawn.infections.Count == 1);
		// Time is read on the frame the first dot is seen, so both ends snap to frames; the window
		// of ±0.05 around 3.27 allows for that.
		double first = Time.time;
		Until(() => Spawn.infections.Count == 2);
		// One dot of the 26 on screen: (1.5 + (3 - 1.5) / 26) seconds, stretched 2.1 times at time scale 1.
		Assert.InRange(Time.time - first, 3.22, 3.32);
	}

	[Fact]
	public void J4_DotsWanderAndBounceOffTheWalls()
	{
		Start();
		Play();
		// One dot alone at the origin, heading right along the x axis.
		PeopleMovingScript dot = Alone(0, Vector3.zero, new Vector3(3, 0, 0));
		// Half the view's width in world units minus a 0.5 margin; for example, size 5 on a
		// 1920×1080 screen gives about 8.39.
		float wall = Camera.main.orthographicSize * Screen.width / Screen.height - 0.5f;
		// The target moves to the right wall, then flips to the left wall once reached, which is
		// the bounce.
		Until(() => dot.path[0].x == wall);
		Until(() => dot.path[0].x == -wall);
		Assert.InRange(dot.transform.position.x, wall - 0.1f, wall);
		Host.Wait(1);
		// One second after turning, the dot is about 1.5 units back from the wall.
		Assert.InRange(dot.transform.position.x, wall - 1.6f, wall - 1.4f);
		Assert.Equal(0, dot.transform.position.y, 3);
	}

	[Fact]
	public void J4_PushFromMirrorsAndGetPathFromDotCopiesAPath()
	{
		Start();
		Host.Frames(2);
		var a = ObjectPool.instance.GetObjectForType("People", true).GetComponent<PeopleMovingScript>();
		var b = ObjectPool.instance.GetObjectForType("People", true).GetComponent<PeopleMovingScript>();
		// The left limit as a negative number, so -wall is the right limit.
		float wall = -(Camera.main.orthographicSize * Screen.width / Screen.height) + 0.5f;
		b.transform.position = new Vector3(1, 1, 0);
		b.path.Add(new Vector3(-wall, 3, 0));
		b.pushFrom(a, null);
		// The travel from b at (1,1) to its target (-wall,3). The expected new target mirrors x
		// back from the wall, -wall minus (-wall-1) giving 1, and adds the y travel, 3+2 giving 5.
		Vector3 moved = new Vector3(-wall - 1, 2, 0);
		Assert.Equal(new Vector3(-wall + -moved.x, 3 + moved.y, 0), b.path.Single());
		a.getPathFromDot(b, null);
		// Same points, but a separate list, so later edits to one path leave the other alone.
		Assert.Equal(b.path, a.path);
		Assert.NotSame(b.path, a.path);
	}

	[Fact]
	public void J5_SteerADotWithADrawnPathThatSnapsToAPlanet()
	{
		Start(() => FastPlanets());
		Play();
		PeopleMovingScript dot = FirstDot();
		ExitCubeScript planet = Planet(dot.infectionScript.infection);
		Vector3 from = Host.OnScreen(dot.infectionScript.transform), to = Host.OnScreen(planet.transform);
		// A touch that begins on the dot starts drawing and hands that dot to PathDrawingScript.
		Host.Touches(new Touch { position = from, phase = TouchPhase.Began });
		Assert.True(dot.drawingPath);
		Assert.Same(dot, PathDrawingScript.instance.peopleMovingScript);
		Host.Touches(new Touch { position = (from + to) * 0.5f, phase = TouchPhase.Moved });
		Assert.NotEmpty(dot.path);
		// Reaching the planet ends the drawing and snaps the planet's position into the path.
		Host.Touches(new Touch { position = to, phase = TouchPhase.Moved });
		Assert.False(dot.drawingPath);
		Assert.Contains(planet.transformCached.position, dot.path);
		// The drawn line is private, so it is read by reflection.
		var line = (Vectrosity.VectorLine)typeof(PeopleMovingScript).GetField("pathDrawn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dot);
		Assert.Equal(dot.path.Count + 1, line.points3.Count);
		// Compared as Vector2, so only x and y must match.
		Assert.Equal((Vector2)dot.path.Last(), (Vector2)line.points3[0]);
	}

	[Fact]
	public void J5_ASecondFingerCancelsTheDrawing()
	{
		Start();
		Play();
		PeopleMovingScript dot = FirstDot();
		Vector3 from = Host.OnScreen(dot.infectionScript.transform);
		Host.Touches(new Touch { position = from, phase = TouchPhase.Began });
		Assert.True(dot.drawingPath);
		// A second finger (id 1) begins while the first moves; one frame later the drawing is
		// dropped.
		Host.Touches(new Touch { position = from, phase = TouchPhase.Moved }, new Touch { fingerId = 1, phase = TouchPhase.Began });
		Host.Frames(1);
		Assert.False(dot.drawingPath);
		Assert.Null(PathDrawingScript.instance.peopleMovingScript);
	}

	[Fact]
	public void J5_DrawnPointsAreClampedInsideTheWalls()
	{
		Start();
		Play();
		PeopleMovingScript dot = FirstDot();
		Vector3 from = Host.OnScreen(dot.infectionScript.transform);
		Host.Touches(new Touch { position = from, phase = TouchPhase.Began });
		// Drags far past the top-right, then the bottom-left corner.
		Host.Touches(new Touch { position = new Vector2(Screen.width + 300, Screen.height + 300), phase = TouchPhase.Moved });
		Host.Touches(new Touch { position = new Vector2(-300, -300), phase = TouchPhase.Moved });
		float wall = Camera.main.orthographicSize * Screen.width / Screen.height - 0.5f;
		// Points are held to x within ±wall and y within ±4.5.
		Assert.Contains(new Vector3(wall, 4.5f, 0), dot.path);
		Assert.Contains(new Vector3(-wall, -4.5f, 0), dot.path);
	}

	[Fact]
	public void J6_ADotSavedInItsOwnPlanetScoresAndCountsAComet()
	{
		SaveOne();
		int saved = ExitCubeScript.globalNbSaved;
		// The global count agrees with per-planet counts, per-planet preferences keyed by
		// planetName, the shown score and the dots in orbit.
		Assert.Equal(saved, Scene.planets.Sum(p => p.nbSaved));
		Assert.Equal(saved, Scene.planets.Sum(p => PlayerPrefs.GetInt(p.planetName)));
		Assert.Equal(saved.ToString(), Host.Digits(Pause.scoreDefault.GetComponent<ScoreScript>()));
		Assert.Equal(saved, Spawn.peopleInOrbit.Count);
	}

	[Fact]
	public void J7_AWrongDotEndsTheRoundWithScoreBestAndHighscoreKept()
	{
		SaveOne();
		// The round must end with a logged-in user for the highscore to reach the server.
		Until(() => ParseLoginScript.instance.currentUserName != null);
		// SaveOne left later planets 100 seconds away; zero brings the second planet up at once.
		Spawn.secondPlanetDuration = 0;
		LoseRound();
		Assert.Contains(Scene.planets, p => p.dead);
		Assert.True(Pause.ended);
		Assert.Equal("heroHappy", Pause.imageHeroEnd.sprite.name);
		int saved = ExitCubeScript.globalNbSaved;
		// The end score reads "score-best", equal here since this round set the best.
		Assert.Equal(saved + "-" + saved, Host.Digits(Pause.scoreLong.GetComponent<ScoreScript>()));
		Assert.Equal(saved, PlayerPrefs.GetInt("highscore"));
		string user = Parse.ParseUser.CurrentUser.Username;
		Until(() => Users.Any(u => (string)u["username"] == user && (int?)u["highscore"] == saved));
		// The score log names the count as "N Dots saved".
		Assert.Contains(Stored("Logs"), l => (string)l["category"] == "score" && ((string)l["content"]).Contains(saved + " Dots saved"));
	}

	[Fact]
	public void J7_ARoundLostWithoutANewBestShowsTheSadHero()
	{
		// With all planets at once and nothing saved, the best stays 0, so the hero is sad.
		Start(() => FastPlanets(0));
		Play();
		LoseRound();
		Assert.Equal("heroSad", Pause.imageHeroEnd.sprite.name);
		Assert.Equal("0-0", Host.Digits(Pause.scoreLong.GetComponent<ScoreScript>()));
	}

	[Fact]
	public void J8_DotsOfDifferentColoursBounceApartWithASound()
	{
		Start();
		Play();
		PeopleMovingScript a = Alone(0, new Vector3(-2, 0, 0), new Vector3(2, 0, 0));
		// Two colours on a head-on course along the x axis.
		PeopleMovingScript b = Alone(2, new Vector3(2, 0, 0), new Vector3(-2, 0, 0));
		Until(() => AudioManagerScript.instance.collisionSound.plays > 0, 3);
		Assert.NotEqual(new Vector3(2, 0, 0), a.path[0]);
		Assert.NotEqual(new Vector3(-2, 0, 0), b.path[0]);
	}

	[Fact]
	public void J9_TappingAPlanetWithAPowerFliesItsDotsIn()
	{
		Start(() => {
			FastPlanets();
			// Every planet starts the round holding one power.
			foreach (ExitCubeScript p in Scene.planets) PlayerPrefs.SetInt(p.powerPlayerPref, 1);
		});
		Play();
		PeopleMovingScript dot = FirstDot();
		ExitCubeScript planet = Planet(dot.infectionScript.infection);
		// Tapped only once the planet has grown to full size.
		Until(() => planet.transform.localScale.x >= 1.5f);
		Vector3 at = Host.OnScreen(planet.transform);
		Host.Tap(at.x, at.y);
		// The tap spends the power in both the count and the preference, starts the power
		// animation and sets the dot flying.
		Assert.Equal(0, planet.nbPower);
		Assert.Equal(0, PlayerPrefs.GetInt(planet.powerPlayerPref));
		Assert.True(planet.powerAnimScript.isActive);
		Assert.True(dot.anim);
		// Within two seconds the dot leaves the live list and goes back inactive.
		Until(() => !Spawn.infections.Contains(dot.infectionScript), 2);
		Assert.False(dot.gameObject.activeSelf);
	}

	[Fact]
	public void J10_PauseResumeReplayAndTheBackgroundPause()
	{
		Start();
		Play();
		Click("pause");
		Assert.True(Spawn.paused);
		Until(() => TakesInput(Pause.pauseCanvasGroup));
		Click("resume");
		Until(() => !Spawn.paused && !Pause.pauseCanvasGroup.gameObject.activeSelf);
		// An application pause pauses the spawner the same way the button does.
		EngineHost.ApplicationPause(true);
		Assert.True(Spawn.paused);
		// Deleted while paused; resuming writes it again within a second.
		System.IO.File.Delete(Application.persistentDataPath + "/difficulty.json");
		EngineHost.ApplicationPause(false);
		Until(() => System.IO.File.Exists(Application.persistentDataPath + "/difficulty.json"), 1);
		Until(() => TakesInput(Pause.pauseCanvasGroup));
		Click("replay");
		// Replay restarts at step 0 and spawns dots again.
		Until(() => !Spawn.paused && !Pause.pause && Spawn.step == 0 && Spawn.infections.Count > 0);
	}

	[Fact]
	public void J11_ReplayFromTheEndScreen()
	{
		Start(() => FastPlanets(0));
		Play();
		LoseRound();
		Click("replay");
		// Both end flags clear and the end screen hides before the new round spawns.
		Until(() => !Spawn.ended && !Pause.ended && !Pause.endCanvasGroup.gameObject.activeSelf);
		Until(() => Spawn.infections.Count > 0 && Scene.planets.Any(p => p.gameObject.activeSelf && !p.dead));
	}
}

public class DecorationTests : GameTest
{
	[Fact]
	public void J24_NumbersArePooledDigitSpritesAndTheEndScoreShowsTheBest()
	{
		// Set before the first frame, so the end score shows 42 as the best.
		Start(() => PlayerPrefs.SetInt("highscore", 42));
		Host.Frames(1);
		ScoreScript end = Pause.scoreLong.GetComponent<ScoreScript>();
		end.SetScore(7);
		Assert.Equal("7-42", Host.Digits(end));
		// Children follow "7-42": 0 is the score digit, 2 and 3 the best's digits.
		Transform seven = end.transform.GetChild(0), four = end.transform.GetChild(2);
		Assert.Equal(1f, seven.localScale.x);
		// Best digits are drawn at 0.6 scale, the score at full size.
		Assert.Equal(0.6f, four.localScale.x, 3);
		Assert.True(seven.localPosition.x < 0 && end.transform.GetChild(3).localPosition.x > 0);
		ScoreScript game = Pause.scoreDefault.GetComponent<ScoreScript>();
		game.SetScore(12);
		// A two-digit score is centred: its digits sit symmetric about zero.
		Assert.Equal(-game.transform.GetChild(0).localPosition.x, game.transform.GetChild(1).localPosition.x, 3);
		// Repool returns every digit to the pool, so the next "4" taken is the same object.
		end.Repool();
		Assert.Equal(0, end.transform.childCount);
		Assert.Same(four.gameObject, ObjectPool.instance.GetObjectForType("4", true));
	}

	[Fact]
	public void J27_StarPulsesOrbitSpinsWithItsChildUprightAndTheTriangleIsBuilt()
	{
		Start();
		System.Func<string, Transform> find = name => EngineHost.roots.First(g => g.name == name).transform;
		Transform star = find("star"), pivot = find("orbitPivot"), child = pivot.GetChild(0);
		Quaternion spin = pivot.rotation;
		Vector3 childAt = child.position;
		// The star's scale grows from about 0.21 to about 0.3 over these waits.
		Host.Wait(7.6f);
		Assert.InRange(star.localScale.x, 0.21f, 0.22f);
		Host.Wait(3);
		Assert.InRange(star.localScale.x, 0.29f, 0.3f);
		Assert.NotEqual(spin, pivot.rotation);
		// The pivot turns, yet its child stays in place, facing world up.
		Assert.Equal(0, (child.position - childAt).magnitude, 3);
		Assert.Equal(0, (child.rotation * Vector3.forward - Vector3.up).magnitude, 3);
		Mesh mesh = find("triangle").GetComponent<MeshFilter>().mesh;
		// A flat triangle: a 0.5-tall base on the y axis and its tip at x=1.
		Assert.Equal(new[] { new Vector3(0, -0.25f, 0), new Vector3(0, 0.25f, 0), new Vector3(1, 0, 0) }, mesh.vertices);
		Assert.Equal(new[] { 0, 1, 2 }, mesh.triangles);
		Assert.NotNull(find("triangle").GetComponent<MeshCollider>());
		Assert.Equal("triangle", find("triangle").GetComponent<MeshRenderer>().material.name);
	}
}

public class ModeTests : GameTest
{
	[Fact]
	public void TheModePickedByChanceLosesPartOfItsChanceToTheOthersInProportion()
	{
		Start(() => FastPlanets(0));
		Play();
		foreach (ExitCubeScript p in Scene.planets) p.GetComponent<Collider>().enabled = false;
		// Modes are picked by chance only from step 6.
		Until(() => Spawn.step == 6, 20);
		// The second table puts all chance on index 3, forcing that pick.
		float[][] chances = { new float[] { 10, 30, 20, 20, 20 }, new float[] { 0, 0, 0, 50, 0 } };
		foreach (float[] before in chances) {
			Spawn.modeChance = (float[])before.Clone();
			Spawn.modeDuration = new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f };
			Spawn.modeReducingPercentage = new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
			// A pick has happened once the current mode's chance differs from the table set.
			Until(() => Spawn.modeChance[(int)Spawn.mode] != before[(int)Spawn.mode], 1);
			int picked = (int)Spawn.mode;
			// For example, picking index 1 from the first table loses 15 of its 30; others total
			// 70, so index 0 gets 10+15·10/70≈12.14 and each 20 becomes ≈24.29.
			float lost = before[picked] / 2, others = before.Sum() - before[picked];
			Assert.Equal(before[picked] - lost, Spawn.modeChance[picked], 3);
			for (int i = 0; i < 5; i++)
				if (i != picked) Assert.Equal(before[i] + (others > 0 ? lost * before[i] / others : 0), Spawn.modeChance[i], 3);
		}
		// Index 3, the only one with chance in the second table.
		Assert.Equal(SpawnPeopleScript.Mode.WorstStraightBicolor, Spawn.mode);
		Spawn.modeChance = new float[] { 0, 0, 0, 0, 50 };
		Until(() => Spawn.mode == SpawnPeopleScript.Mode.StraightLine, 1);
		// A long duration keeps StraightLine while its dots are counted.
		Spawn.modeDuration[4] = 100;
		int straight = Spawn.infections.Count;
		// Dots spawned in this mode come in exactly two colours.
		Until(() => Spawn.infections.Skip(straight).Select(d => d.infection).Distinct().Count() == 2, 5);
	}
}
