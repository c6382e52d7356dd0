/*
 * Checks the game's remote services by starting the scene, waiting on frames or conditions, then
 * reading ServiceLog.lines, PlayerPrefs, cached files under persistentDataPath and stored server
 * records. Difficulty and advert settings are downloaded, cached with a version pref and applied
 * to Spawn. Anonymous accounts are created once and resumed, and stats are tagged with the
 * username. Rewards, video recording, store links and analytics setup are covered too.
 */
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class ServiceTests : GameTest
{
	/// <summary>
	/// Resolves a name under Application.persistentDataPath, where downloaded settings are expected
	/// to be cached.
	/// </summary>
	static string Cached(string file) { return Path.Combine(Application.persistentDataPath, file); }

	[Fact]
	public void J12_RewardButtonIsOfferedOnTheSecondGameOverAndItsPanelShowsAndHides()
	{
		Start(() => FastPlanets(0));
		Play();
		LoseRound();
		// After the first game over no reward button can be clicked; it appears only after the
		// second.
		Assert.False(Host.Click("reward"));
		Click("replay");
		Until(() => !Spawn.ended);
		LoseRound();
		Click("reward");
		Until(() => TakesInput(Pause.rewardGroup));
		Assert.False(Pause.endCanvasGroup.gameObject.activeSelf);
		Host.Frames(1);
		RewardScript reward = Pause.GetComponent<RewardScript>();
		Assert.True(reward.rewardParticlesHolder.activeSelf);
		Click("back");
		Until(() => TakesInput(Pause.endCanvasGroup));
		Assert.False(reward.rewardParticlesHolder.activeSelf);
	}

	[Fact]
	public void RewardButtonCountsGameOversAndComesEveryThirdTime()
	{
		Start();
		Host.Frames(1);
		for (int i = 1; i <= 8; i++) {
			Pause.End();
			// The count of button_presented lines must equal (i + 1) / 3 in integer division: 0
			// after game over 1, 1 after 2 to 4, 2 after 5 to 7, 3 after 8, so the button comes at
			// game overs 2, 5 and 8.
			bool offered = ServiceLog.lines.Count(l => l.StartsWith("mixpanel: button_presented")) == (i + 1) / 3;
			Assert.True(offered, "game over " + i);
		}
	}

	[Fact]
	public void J18_DifficultyIsDownloadedCachedAppliedAndPicked()
	{
		string file = Path.Combine(data, "remote.json");
		// The remote copy differs from the bundled file only in nbPeopleVisible (20 becomes 17),
		// so seeing 17 proves the download was applied.
		File.WriteAllText(file, File.ReadAllText(Path.Combine(Scene.dataFolder, "difficulty.json")).Replace("\"nbPeopleVisible\": 20", "\"nbPeopleVisible\": 17"));
		Start(() => DifficultyScript.instance.url = "file://" + file);
		Until(() => Spawn.nbPeopleVisible == 17);
		// The cache must match the download byte for byte, and the stored version becomes 1.
		Assert.Equal(File.ReadAllText(file), File.ReadAllText(Cached("difficulty.json")));
		Assert.Equal(1, PlayerPrefs.GetInt("versionDifficulty"));
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("hard");
		Assert.Equal(1f, Spawn.durationMinBeforeSpawn);
		Assert.Equal(2f, DifficultyScript.instance.peopleMovingScript.speed);
		Assert.Equal(new[] { Color.white, Color.white, Color.grey }, DifficultyScript.instance.difficultyPickScripts.Select(p => p.image.color));
	}

	[Fact]
	public void DifficultyCacheFollowsTheVersionAndSurvivesOfflineAndMalformedDownloads()
	{
		string remote = Path.Combine(Directory.CreateDirectory(Path.Combine(data, "remote")).FullName, "difficulty.json");
		string json = File.ReadAllText(Path.Combine(Scene.dataFolder, "difficulty.json"));
		// Builds a difficulty file with the given version and distanceDanger, replacing the
		// bundled version 1 and danger 2.
		System.Func<int, float, string> version = (v, danger) => json.Replace("\"version\": 1", "\"version\": " + v).Replace("\"distanceDanger\": 2", "\"distanceDanger\": " + danger);
		// cached version, cached danger (0: no cache), download (null: offline), danger applied, cached danger after
		var cases = new (int, float, string, float, float)[] {
			(1, 5, version(2, 7), 7, 7), (2, 5, version(2, 7), 7, 7), (2, 5, version(1, 7), 5, 5),
			(2, 5, null, 5, 5), (0, 0, null, 3, 0), (2, 5, "{not json", 3, 5),
		};
		// For example, a cache at version 2 with danger 5 against a download at version 1 keeps
		// danger 5; without a cache or connection the preset 3 stays and no cache file is written;
		// a malformed download leaves 3 applied and the cached 5 on disk.
		foreach (var (cachedVersion, cachedDanger, download, applied, after) in cases) {
			// Clears the data folder so one case's cache and prefs cannot leak into the next.
			foreach (string f in Directory.GetFiles(data)) File.Delete(f);
			File.Delete(remote);
			if (download != null) File.WriteAllText(remote, download);
			if (cachedDanger > 0) {
				File.WriteAllText(Path.Combine(data, "difficulty.json"), version(cachedVersion, cachedDanger));
				// Seeds the versionDifficulty pref to match the cached file's version.
				File.WriteAllText(Path.Combine(data, "prefs.txt"), "versionDifficulty\ti\t" + cachedVersion);
			}
			// Presets danger to 3 so that an unchanged 3 shows no settings were applied.
			Start(() => { DifficultyScript.instance.url = "file://" + remote; Spawn.distanceDanger = 3; });
			Host.Frames(3);
			Assert.Equal(applied, Spawn.distanceDanger);
			if (after > 0) Assert.Contains("\"distanceDanger\": " + after, File.ReadAllText(Cached("difficulty.json")));
			else Assert.False(File.Exists(Cached("difficulty.json")));
		}
	}

	[Fact]
	public void J19_AdvertSettingsAreDownloadedAndCached()
	{
		Start();
		Host.Frames(2);
		Assert.Equal(120f, Spawn.timeBetweenInterstitial);
		Assert.Equal(1, PlayerPrefs.GetInt("versionAdvert"));
		Assert.Equal(File.ReadAllText(Path.Combine(Scene.dataFolder, "advertize.json")), File.ReadAllText(Cached("advertize.json")));
	}

	[Fact]
	public void J20_FirstStartCreatesAnAnonymousAccountLaterStartsResumeIt()
	{
		Start();
		Until(() => ParseLoginScript.instance.currentUserName != null);
		string name = ParseLoginScript.instance.currentUserName;
		Assert.Contains(Users, u => (string)u["username"] == name);
		Until(() => Logged("Account creation: " + name) && Logged("Social login fail"));
		Assert.Contains("unity analytics: user " + name, ServiceLog.lines);
		// The id after the 10-character "mat: user " prefix must be 36 characters long.
		Assert.Contains(ServiceLog.lines, l => l.StartsWith("mat: user ") && l.Length == 46);
		// A second start must resume the same user and create no duplicate account, as
		// Assert.Single checks.
		Start();
		Until(() => ParseLoginScript.instance.currentUserName == name);
		Until(() => Logged("Account login: " + name));
		Assert.Contains("mat: user " + name, ServiceLog.lines);
		Assert.Single(Users, u => (string)u["username"] == name);
	}

	[Fact]
	public void J20_WithNoServerTheAccountIsNotCreatedAndTheGameStillPlays()
	{
		// Points the server at port 1 on loopback, so every request fails and the round must still
		// play.
		Scene.Build(data, "http://127.0.0.1:1/1/");
		FastPlanets(0);
		Host.Frames(1);
		Play();
		LoseRound();
		Assert.Null(ParseUser.CurrentUser);
		Assert.Null(ParseLoginScript.instance.currentUserName);
	}

	[Fact]
	public void J21_StatsReachTheServerTaggedWithTheUsernameAndAreDroppedBeforeSignIn()
	{
		Start();
		Stats.Log("before sign-in", "test");
		Until(() => ParseUser.CurrentUser != null);
		Stats.Log("after sign-in", "test");
		Until(() => Logged("after sign-in"));
		Assert.Contains(Stored("Logs"), l => (string)l["content"] == "after sign-in" && (string)l["username"] == ParseUser.CurrentUser.Username && (string)l["category"] == "test");
		// A stat logged before sign-in is dropped, not queued and sent later.
		Assert.False(Logged("before sign-in"));
	}

	[Fact]
	public void J22_ImportedBallsAreLoggedAndTheButtonOpensTheStore()
	{
		Start();
		Until(() => ParseLoginScript.instance.currentUserName != null);
		Start(() => { PlayerPrefs.SetInt("importedBalls", 3); PlayerPrefs.SetString("importedGame", "other"); });
		Until(() => Logged("Imported 3 balls from other."));
		// The imported-balls count is reset to 0 once it is logged.
		Assert.Equal(0, PlayerPrefs.GetInt("importedBalls"));
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("interapp");
		Assert.Equal("market://details?id=" + ID.STORE_ID, Application.lastURL);
		Assert.False(InterAppScript.CanOpenURL(Application.lastURL));
	}

	[Fact]
	public void J25_RoundVideoRecordsStopsWithTheScoreAndShares()
	{
		Start(() => FastPlanets(0));
		Assert.False(Everyplay.IsRecording());
		Play();
		Assert.True(Everyplay.IsRecording());
		Assert.False(UIManagerScript.instance.showCommunity);
		LoseRound();
		Assert.False(Everyplay.IsRecording());
		// The recording's metadata carries the round's score of 0.
		Assert.Equal(0, Everyplay.metadata["score"]);
		Click("share");
		Assert.True(UIManagerScript.instance.showCommunity);
	}

	[Fact]
	public void J26_AnalyticsStartWithTokenPropertiesAttributionAndViews()
	{
		Start();
		Assert.Equal("YOUR_MIXPANEL_TOKEN", Mixpanel.Token);
		Assert.Equal("1280x720", Mixpanel.SuperProperties["resolution"]);
		Assert.Equal("Good", Mixpanel.SuperProperties["quality"]);
		Assert.Equal("Android", Mixpanel.SuperProperties["platform"]);
		Assert.Contains("mat: init YOUR_MAT_ADVERTISER_ID YOUR_MAT_CONVERSION_KEY", ServiceLog.lines);
		Play();
		Assert.Contains("mixpanel: view_presented {view_name: Game}", ServiceLog.lines);
		// The distinct id is either the Parse username or the id also sent to MAT.
		Until(() => Mixpanel.DistinctID == ParseLoginScript.instance.currentUserName || ServiceLog.lines.Any(l => l == "mat: user " + Mixpanel.DistinctID));
	}
}
