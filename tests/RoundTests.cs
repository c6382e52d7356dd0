using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
	[Fact]
	public void J3_ARoundSpawnsDotsShowsPlanetsStepByStepGrantsAFreePowerAndPicksModes()
	{
		Start(() => {
			Spawn.sameBallsDuration = Spawn.firstPlanetDuration = Spawn.secondPlanetDuration = 1;
			Spawn.thirdPlanetDuration = Spawn.fourthPlanetDuration = Spawn.beforeBonusDuration = 1;
			foreach (ExitCubeScript p in Scene.planets) p.GetComponent<Collider>().enabled = false;
		});
		Play();
		Until(() => Spawn.infections.Count > 0);
		Assert.Equal(0, Scene.planets.Count(p => p.gameObject.activeSelf));
		Until(() => Spawn.step == 2);
		Assert.Equal(1, Scene.planets.Count(p => p.gameObject.activeSelf));
		float bonusX = Spawn.backgroundFreeBonusTransform.position.x;
		Until(() => Spawn.step == 6);
		Assert.Equal(4, Scene.planets.Count(p => p.gameObject.activeSelf));
		Assert.Equal(1, Scene.planets.Sum(p => PlayerPrefs.GetInt(p.powerPlayerPref)));
		Assert.Equal(1, Scene.planets.Sum(p => p.nbPower));
		Host.Wait(0.6f);
		Assert.NotEqual(bonusX, Spawn.backgroundFreeBonusTransform.position.x);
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
		Assert.InRange(Time.timeScale, 1f, 1.01f);
		Spawn.currentTimeScale = 4f;
		Host.Frames(1);
		Assert.InRange(Time.timeScale, 2.79f, 2.81f);
	}

	[Fact]
	public void J4_DotsWanderAndBounceOffTheWalls()
	{
		Start();
		Play();
		PeopleMovingScript dot = Alone(0, Vector3.zero, new Vector3(3, 0, 0));
		float wall = Camera.main.orthographicSize * Screen.width / Screen.height - 0.5f;
		Until(() => dot.path[0].x == wall);
		Until(() => dot.path[0].x == -wall);
		Assert.InRange(dot.transform.position.x, wall - 0.1f, wall);
		Host.Wait(1);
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
		float wall = -(Camera.main.orthographicSize * Screen.width / Screen.height) + 0.5f;
		b.transform.position = new Vector3(1, 1, 0);
		b.path.Add(new Vector3(-wall, 3, 0));
		b.pushFrom(a, null);
		Vector3 moved = new Vector3(-wall - 1, 2, 0);
		Assert.Equal(new Vector3(-wall + -moved.x, 3 + moved.y, 0), b.path.Single());
		a.getPathFromDot(b, null);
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
		Host.Touches(new Touch { position = from, phase = TouchPhase.Began });
		Assert.True(dot.drawingPath);
		Assert.Same(dot, PathDrawingScript.instance.peopleMovingScript);
		Host.Touches(new Touch { position = (from + to) * 0.5f, phase = TouchPhase.Moved });
		Assert.NotEmpty(dot.path);
		Host.Touches(new Touch { position = to, phase = TouchPhase.Moved });
		Assert.False(dot.drawingPath);
		Assert.Contains(planet.transformCached.position, dot.path);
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
		Host.Touches(new Touch { position = new Vector2(Screen.width + 300, Screen.height + 300), phase = TouchPhase.Moved });
		Host.Touches(new Touch { position = new Vector2(-300, -300), phase = TouchPhase.Moved });
		float wall = Camera.main.orthographicSize * Screen.width / Screen.height - 0.5f;
		Assert.Contains(new Vector3(wall, 4.5f, 0), dot.path);
		Assert.Contains(new Vector3(-wall, -4.5f, 0), dot.path);
	}

	[Fact]
	public void J6_ADotSavedInItsOwnPlanetScoresAndCountsAComet()
	{
		SaveOne();
		int saved = ExitCubeScript.globalNbSaved;
		Assert.Equal(saved, Scene.planets.Sum(p => p.nbSaved));
		Assert.Equal(saved, Scene.planets.Sum(p => PlayerPrefs.GetInt(p.planetName)));
		Assert.Equal(saved.ToString(), Host.Digits(Pause.scoreDefault.GetComponent<ScoreScript>()));
		Assert.Equal(saved, Spawn.peopleInOrbit.Count);
	}

	[Fact]
	public void J7_AWrongDotEndsTheRoundWithScoreBestAndHighscoreKept()
	{
		SaveOne();
		Spawn.secondPlanetDuration = 0;
		LoseRound();
		Assert.Contains(Scene.planets, p => p.dead);
		Assert.True(Pause.ended);
		Assert.Equal("heroHappy", Pause.imageHeroEnd.sprite.name);
		int saved = ExitCubeScript.globalNbSaved;
		Assert.Equal(saved + "-" + saved, Host.Digits(Pause.scoreLong.GetComponent<ScoreScript>()));
		Assert.Equal(saved, PlayerPrefs.GetInt("highscore"));
		string user = Parse.ParseUser.CurrentUser.Username;
		Until(() => Users.Any(u => (string)u["username"] == user && (int?)u["highscore"] == saved));
		Assert.Contains(Stored("Logs"), l => (string)l["category"] == "score" && ((string)l["content"]).Contains(saved + " Dots saved"));
	}

	[Fact]
	public void J7_ARoundLostWithoutANewBestShowsTheSadHero()
	{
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
			foreach (ExitCubeScript p in Scene.planets) PlayerPrefs.SetInt(p.powerPlayerPref, 1);
		});
		Play();
		PeopleMovingScript dot = FirstDot();
		ExitCubeScript planet = Planet(dot.infectionScript.infection);
		Until(() => planet.transform.localScale.x >= 1.5f);
		Vector3 at = Host.OnScreen(planet.transform);
		Host.Tap(at.x, at.y);
		Assert.Equal(0, planet.nbPower);
		Assert.Equal(0, PlayerPrefs.GetInt(planet.powerPlayerPref));
		Assert.True(planet.powerAnimScript.isActive);
		Assert.True(dot.anim);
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
		EngineHost.ApplicationPause(true);
		Assert.True(Spawn.paused);
		System.IO.File.Delete(Application.persistentDataPath + "/difficulty.json");
		EngineHost.ApplicationPause(false);
		Until(() => System.IO.File.Exists(Application.persistentDataPath + "/difficulty.json"), 1);
		Until(() => TakesInput(Pause.pauseCanvasGroup));
		Click("replay");
		Until(() => !Spawn.paused && !Pause.pause && Spawn.step == 0 && Spawn.infections.Count > 0);
	}

	[Fact]
	public void J11_ReplayFromTheEndScreen()
	{
		Start(() => FastPlanets(0));
		Play();
		LoseRound();
		Click("replay");
		Until(() => !Spawn.ended && !Pause.ended && !Pause.endCanvasGroup.gameObject.activeSelf);
		Until(() => Spawn.infections.Count > 0 && Scene.planets.Any(p => p.gameObject.activeSelf && !p.dead));
	}
}
