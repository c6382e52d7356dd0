// The start's scene, built in code: what the engine's scene file would hold, with the inspector values that make a
// playable round and the buttons wired to the public methods as the scene's onClick entries would be.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Build creates the objects and records them in these lists and in planets, which Host reads to
/// find buttons, screens, texts, scores and planets. Build clears the lists first, so only the
/// latest scene is ever searched.
/// </summary>
public static class Scene
{
	public static string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
	public static readonly List<Button> buttons = new List<Button>();
	public static readonly List<CanvasGroup> screens = new List<CanvasGroup>();
	public static readonly List<Text> texts = new List<Text>();
	public static readonly List<ScoreScript> scores = new List<ScoreScript>();
	public static ExitCubeScript[] planets;

	/// <summary>
	/// SetParent with false keeps the local values, which are then set directly. Every object sits
	/// at z 0 with a uniform scale.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float scale = 1)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		go.transform.localScale = new Vector3(scale, scale, scale);
		return go;
	}

	/// <summary>
	/// Creates a separate child object for each component, so every part has its own name and
	/// transform.
	/// </summary>
	static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component, new()
	{
		return Obj(name, parent, x, y).AddComponent<T>();
	}

	/// <summary>
	/// These sprites and materials carry only a name, which is enough to tell them apart in the
	/// scene.
	/// </summary>
	static Sprite Art(string name) { return new Sprite { name = name }; }
	static Material Mat(string name) { return new Material { name = name }; }

	/// <summary>
	/// Positions are local to the parent, so the default (640, 360) is an offset inside the screen
	/// object. Host.Click skips any button whose world x falls outside the screen width.
	/// </summary>
	static Button Btn(string name, Transform parent, UnityAction action, float x = 640, float y = 360)
	{
		return OnClick(Obj(name, parent, x, y), action);
	}

	/// <summary>
	/// Listeners are added in the given order and onClick.Invoke calls them in that order.
	/// Registering the button in buttons is what lets Host.Click find it.
	/// </summary>
	static Button OnClick(GameObject go, params UnityAction[] actions)
	{
		var b = go.AddComponent<Button>();
		foreach (UnityAction a in actions) b.onClick.AddListener(a);
		buttons.Add(b);
		return b;
	}

	/// <summary>
	/// Registered in texts so Host.Look can report the text when it is visible.
	/// </summary>
	static Text Txt(string name, Transform parent, string text = "")
	{
		var t = Add<Text>(name, parent);
		t.text = text;
		texts.Add(t);
		return t;
	}

	/// <summary>
	/// Every screen starts invisible: alpha 0, not interactable and not blocking raycasts. The
	/// active argument only sets the GameObject's active state, so Home is active yet still
	/// unlisted by Host.Look until its alpha rises.
	/// </summary>
	static CanvasGroup Screen(string name, bool active = false)
	{
		var g = Obj(name).AddComponent<CanvasGroup>();
		g.alpha = 0; g.interactable = false; g.blocksRaycasts = false;
		g.gameObject.SetActive(active);
		screens.Add(g);
		return g;
	}

	/// <summary>
	/// Sets the cached transform and spacing values as the inspector would. Only the game-over
	/// endScore is built with fullWidth.
	/// </summary>
	static ScoreScript Score(string name, Transform parent, bool fullWidth = false)
	{
		var s = Add<ScoreScript>(name, parent);
		s.transformCached = s.transform;
		s.spacing = 4; s.fullWidthSpacing = 8; s.fullWidthFactor = 0.6f; s.fullWidth = fullWidth;
		scores.Add(s);
		return s;
	}

	/// <summary>
	/// The item and cost sprites are named after the item and the cost type. itemBuyOneTime stays
	/// false for every item.
	/// </summary>
	static ShopScript.ShopItem Item(string name, string type, string costType, int cost, string pref, string fr, string en, string sku = "")
	{
		return new ShopScript.ShopItem { itemEnabled = true, itemName = name, itemType = type, itemTypeCost = costType, itemCost = cost, playerPrefName = pref,
			itemTitleFr = fr, itemTitleDefault = en, itemSku = sku, itemSprite = Art(name), itemCostSprite = Art(costType) };
	}

	/// <summary>
	/// Builds the title, cost, two images and a count score under the entry. The item may be null:
	/// the shop's entries are built empty and ShopScript.SetEntries fills them in its Start.
	/// </summary>
	static ShopItemScript Entry(string name, Transform parent, ShopScript.ShopItem item)
	{
		var e = Obj(name, parent).AddComponent<ShopItemScript>();
		e.itemName = Txt(name + ".title", e.transform);
		e.itemCost = Txt(name + ".cost", e.transform);
		e.itemImage = Add<Image>(name + ".image", e.transform);
		e.itemCostImage = Add<Image>(name + ".costImage", e.transform);
		e.itemCountHolder = Obj(name + ".countHolder", e.transform);
		e.itemCount = Score(name + ".count", e.itemCountHolder.transform);
		e.shopItem = item;
		return e;
	}

	static float[] Five(float a, float b, float c, float d, float e) { return new[] { a, b, c, d, e }; }

	/// <summary>
	/// The spawn wait ranges from spawnMin to twice spawnMin, and path speed is twice the star
	/// speed. For hard (spawnMin 1, speed 2) that gives waits of 1 to 2 and a path speed of 4.
	/// Every level saves 30 people.
	/// </summary>
	static DifficultyScript.Difficulty Level(string name, float speed, float spawnMin)
	{
		return new DifficultyScript.Difficulty { name = name, distanceDanger = 2, durationMinBeforeSpawn = spawnMin, durationMaxBeforeSpawn = spawnMin * 2,
			decreaseDurationBeforeSpawn = 0.02f, nbPeopleToBeSaved = 30, nbPeopleCanBeSpawned = 26, nbPeopleVisible = 20, minTimeScale = 0.5f,
			normalTimeScale = 1, increaseTimeScale = 0.01f, modeDuration = Five(10, 8, 6, 6, 6), modeChance = Five(40, 20, 15, 10, 15),
			modeReducingPercentage = Five(0.2f, 0.3f, 0.3f, 0.4f, 0.3f), speedStar = speed, speedStarWithPath = speed * 2 };
	}

	/// <summary>Begins afresh (data in dataPath, the server stand-in at serverUrl) and builds the scene; Awake has run when it returns.</summary>
	public static void Build(string dataPath, string serverUrl)
	{
		// Static state of the engine, login, analytics and log is reset before any object is made,
		// so a second Build does not inherit the first one's user, properties or lines.
		EngineHost.Reset(dataPath);
		ParseUser.Forget();
		Everyplay.Reset();
		Mixpanel.SuperProperties.Clear();
		ServiceLog.lines.Clear();
		buttons.Clear(); screens.Clear(); texts.Clear(); scores.Clear();
		// Set before the login script is added below, which builds its users URL from the same
		// address.
		ParseClient.server = serverUrl;

		// Sits at z -50 looking toward the scene. An orthographic size of 5 shows 10 world units
		// of height, so planets at y ±3.5 are in view.
		var cam = Obj("Main Camera", null, 0, 0).AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -50);
		cam.orthographicSize = 5;

		// The templates: a dot and the digits, inactive as prefabs are.
		var people = Obj("People");
		// The People template carries the movement settings and a material for each path colour.
		// Its four planet slots start empty.
		var moving = people.AddComponent<PeopleMovingScript>();
		moving.speed = 1.5f; moving.speedWithPath = 3;
		moving.pathYellowMaterial = Mat("pathYellow"); moving.pathBlueMaterial = Mat("pathBlue");
		moving.pathGreenMaterial = Mat("pathGreen"); moving.pathRedMaterial = Mat("pathRed");
		moving.exitCubeScripts = new ExitCubeScript[4];
		var dot = Obj("Dot", people.transform);
		// Dots share layer 8 with the planets set up below.
		dot.layer = 8;
		var infection = dot.AddComponent<InfectionScript>();
		infection.healed = Mat("green"); infection.healing = Mat("yellow"); infection.infected = Mat("red"); infection.blue = Mat("blue");
		dot.AddComponent<MeshRenderer>();
		dot.AddComponent<SphereCollider>();
		dot.AddComponent<Rigidbody>();
		var line = Obj("Line", people.transform);
		line.AddComponent<SphereCollider>();
		line.AddComponent<Rigidbody>();
		// Made inactive, as prefabs are, so Instantiate copies start inactive and stay hidden
		// until ObjectPool.GetObjectForType activates them.
		people.SetActive(false);
		var templates = new List<GameObject> { people };
		// Each digit template is named by its character. ObjectPool finds templates by name and
		// gives copies the same name, which is what Host.Digits reads back.
		foreach (string digit in "0123456789-".Select(c => c.ToString())) {
			var d = Obj(digit);
			d.AddComponent<Image>().sprite = Art("digit" + digit);
			((RectTransform)d.transform).sizeDelta = new Vector2(20, 30);
			d.SetActive(false);
			templates.Add(d);
		}
		var pool = Obj("ObjectPool").AddComponent<ObjectPool>();
		pool.objectPrefabs = templates.ToArray();
		// Buffers three copies of each template. The pool is disabled so its Start, which makes
		// those copies, waits until the pool is enabled, while Awake still sizes its lists from
		// objectPrefabs.
		pool.amountToBuffer = templates.Select(t => 3).ToArray();
		pool.enabled = false;

		var managers = Obj("Managers");
		managers.AddComponent<Stats>();
		managers.AddComponent<MixPanelScript>();
		managers.AddComponent<MATInit>();
		var audio = managers.AddComponent<AudioManagerScript>();
		audio.collisionSound = Add<AudioSource>("collisionSound", managers.transform);
		audio.boomSound = Add<AudioSource>("boomSound", managers.transform);

		// The in-game screen: score, pause button, free bonus panel, tutorial hero.
		var game = Obj("Game").AddComponent<CanvasGroup>();
		screens.Add(game);
		var score = Score("score", game.transform);
		var tutorial = managers.AddComponent<TutorialScript>();
		tutorial.heroImage = Add<Image>("tutorialHero", game.transform);
		tutorial.happySprite = Art("tutorialHappy"); tutorial.sadSprite = Art("tutorialSad");
		// The free-bonus panel sits at local (400, 360) within the game screen.
		var bonusBackground = (RectTransform)Obj("freeBonusBackground", game.transform, 400, 360).transform;
		var bonusTexts = (RectTransform)Txt("freeBonusText", bonusBackground, "Free power!").transform;

		// The planets: green 0, yellow 1, red 2, blue 3.
		string[] colours = { "green", "yellow", "red", "blue" }, names = { "earth", "pluton", "mars", "moon" };
		float[] ys = { 3.5f, -3.5f, 3.5f, -3.5f };
		planets = new ExitCubeScript[4];
		for (int i = 0; i < 4; i++) {
			var planet = Obj("planet." + colours[i], null, 0, ys[i], 1.5f);
			planet.layer = 8;
			planet.AddComponent<SphereCollider>();
			planet.AddComponent<Rigidbody>();
			var exit = planet.AddComponent<ExitCubeScript>();
			exit.goodInfectionValue = i;
			exit.dyingDuration = 1;
			exit.planetName = names[i];
			exit.powerPlayerPref = "power" + names[i];
			exit.transformExit = exit.transformCached = planet.transform;
			exit.orbitTransform = Obj("Orbit", planet.transform).transform;
			exit.particleSystemsCached = new[] { Add<ParticleSystem>("explosion", planet.transform) };
			// The power star sits one unit above its planet, scaling between 0.3 hidden, 0.6
			// visible and 1 active over half a second.
			var power = Add<PowerAnimScript>("power", planet.transform, 0, 1);
			power.transformCached = power.transform;
			power.hiddenScale = 0.3f; power.visibleScale = 0.6f; power.activeScale = 1; power.durationAnim = 0.5f;
			exit.powerAnimScript = power;
			exit.powerStar = power.gameObject;
			planets[i] = exit;
		}

		var spawn = Obj("Spawn").AddComponent<SpawnPeopleScript>();
		spawn.exitGreen = planets[0]; spawn.exitYellow = planets[1]; spawn.exitRed = planets[2]; spawn.exitBlue = planets[3];
		spawn.objectPooler = pool;
		// Starts both paused and ended.
		spawn.paused = spawn.ended = true;
		spawn.urlAdvertize = "file://" + Path.Combine(dataFolder, "advertize.json");
		spawn.timeBetweenInterstitial = 60;
		spawn.infectionMinToSpawnedPeople = 0; spawn.infectionMaxToSpawnedPeople = 3;
		spawn.durationBeforeSpawnStraight = 1.2f;
		spawn.sameBallsDuration = 4; spawn.firstPlanetDuration = 1; spawn.secondPlanetDuration = 8; spawn.thirdPlanetDuration = 8;
		spawn.fourthPlanetDuration = 8; spawn.beforeBonusDuration = 5;
		spawn.backgroundFreeBonusTransform = bonusBackground;
		spawn.textsFreeBonusTransform = bonusTexts;
		// The normal level's values seed the spawner's starting fields. The list below repeats
		// normal at index 0, and the pickers use indices 1 to 3 for easy, normal and hard.
		DifficultyScript.Difficulty normal = Level("normal", 1.5f, 1.5f);
		spawn.nbPeopleCanBeSpawned = normal.nbPeopleCanBeSpawned;
		spawn.durationMinBeforeSpawn = normal.durationMinBeforeSpawn; spawn.durationMaxBeforeSpawn = normal.durationMaxBeforeSpawn;
		spawn.normalTimeScale = 1; spawn.minTimeScale = 0.5f;
		spawn.modeDuration = normal.modeDuration; spawn.modeChance = normal.modeChance; spawn.modeReducingPercentage = normal.modeReducingPercentage;

		var difficulty = managers.AddComponent<DifficultyScript>();
		difficulty.difficultyList = new[] { normal, Level("easy", 1.2f, 2), Level("normal", 1.5f, 1.5f), Level("hard", 2, 1) };
		difficulty.peopleMovingScript = moving;
		difficulty.url = "file://" + Path.Combine(dataFolder, "difficulty.json");

		var ui = managers.AddComponent<UIManagerScript>();
		var pause = managers.AddComponent<PauseScript>();
		var shop = managers.AddComponent<ShopScript>();
		var preGameShop = managers.AddComponent<PreGameShopScript>();
		Btn("pause", game.transform, pause.Pause);

		// Home is the only screen built active.
		var home = Screen("Home", true);
		pause.startCanvasGroup = home;
		pause.imageCatchLine = Add<Image>("catchLine", home.transform);
		pause.frenchCatchLineSprite = Art("catchLineFr"); pause.englishCatchLineSprite = Art("catchLineEn");
		var catchText = home.gameObject.AddComponent<TextLocalisationScript>();
		catchText.textComponent = Txt("tagline", home.transform);
		catchText.textFr = "Guide chaque point vers sa planète"; catchText.textDefault = "Guide each dot to its planet";
		Btn("play", home.transform, pause.PreGame);
		Btn("shop", home.transform, pause.Shop);
		var interApp = managers.AddComponent<InterAppScript>();
		interApp.googleStoreLink = "market://details?id=" + ID.STORE_ID;
		interApp.appStoreLink = "itms-apps://itunes.apple.com/app/id0";
		// The cross-promotion button's object is also handed to PauseScript.
		pause.crosspromoGameObject = Btn("interapp", home.transform, interApp.GetBallsFromGalaxyHero).gameObject;
		string[] levels = { "easy", "normal", "hard" };
		for (int i = 0; i < 3; i++) {
			var picker = Obj(levels[i], home.transform).AddComponent<DifficultyPickScript>();
			picker.image = picker.gameObject.AddComponent<Image>();
			// Picker indices run 1, 2, 3, skipping entry 0 of difficultyList.
			picker.difficultyIndex = i + 1;
			picker.pickedColor = Color.grey;
			OnClick(picker.gameObject, picker.Pick);
		}
		// The community object is a plain object with no Button, so Host.Click cannot press it.
		ui.communityButton = Obj("community", home.transform);

		var preGame = Screen("PreGame");
		pause.preGameCanvasGroup = preGame;
		Btn("play", preGame.transform, pause.PreGamePlay);
		Btn("back", preGame.transform, pause.PreGameBack);
		Btn("shop", preGame.transform, pause.Shop);
		preGameShop.coinsScore = Score("coins", preGame.transform);
		preGameShop.cometsScore = Score("comets", preGame.transform);

		var pauseScreen = Screen("Pause");
		pause.pauseCanvasGroup = pauseScreen;
		Btn("resume", pauseScreen.transform, pause.UnPause);
		Btn("replay", pauseScreen.transform, pause.ReplayPause);
		Btn("home", pauseScreen.transform, pause.Home);

		var end = Screen("GameOver");
		pause.endCanvasGroup = end;
		pause.imageHeroEnd = Add<Image>("hero", end.transform);
		pause.happySprite = Art("heroHappy"); pause.sadSprite = Art("heroSad");
		Btn("replay", end.transform, pause.ReplayEnd);
		Btn("play", end.transform, pause.PreGame);
		Btn("shop", end.transform, pause.Shop);
		// Share is the only Everyplay button. facebookButtons is an empty array rather than null.
		pause.everyplayButtons = new[] { Btn("share", end.transform, spawn.Share).gameObject };
		pause.facebookButtons = new GameObject[0];
		// The reward button sits at y 200, below the default 360 used for the other buttons.
		var reward = Btn("reward", end.transform, pause.ShowReward, 640, 200);
		pause.adForRewardButtonHolder = (RectTransform)reward.transform;
		pause.adForRewardButtonElements = new[] { (RectTransform)Add<Image>("rewardIcon", reward.transform).transform, (RectTransform)Txt("rewardText", reward.transform, "Watch a video").transform };
		pause.adImage = Add<Image>("adImage", end.transform);
		// Two score objects are handed over: the full-width endScore and the in-game score.
		pause.scoreLong = Score("endScore", end.transform, true).gameObject;
		pause.scoreDefault = score.gameObject;
		pause.tutorial = tutorial.gameObject;

		var rewardScreen = Screen("Reward");
		pause.rewardGroup = rewardScreen;
		Btn("back", rewardScreen.transform, pause.HideReward);
		var rewardScript = managers.AddComponent<RewardScript>();
		rewardScript.canvasGroup = rewardScreen;
		rewardScript.rewardParticlesHolder = Obj("rewardParticles", rewardScreen.transform);

		// The shop and its items: planet bonuses bought with comets, a comet for coins, coins from the store.
		var shopScreen = Screen("Shop");
		pause.shopCanvasGroup = shopScreen;
		Btn("back", shopScreen.transform, pause.ShopEnd);
		// The bonus items' playerPrefName values equal the planets' powerPlayerPref keys. The
		// comet items write "earth" and "pluton", two of the four keys ShopScript sums into the
		// comet total. Only the coins item has a SKU, so it is the only one queried from the
		// store.
		shop.shopItems = new[] {
			Item("bonusEarth", "Bonus", "Comet", 5, "powerearth", "Bonus Terre", "Earth bonus"),
			Item("bonusPluto", "Bonus", "Comet", 5, "powerpluton", "Bonus Pluton", "Pluto bonus"),
			Item("bonusMars", "Bonus", "Comet", 5, "powermars", "Bonus Mars", "Mars bonus"),
			Item("bonusMoon", "Bonus", "Comet", 5, "powermoon", "Bonus Lune", "Moon bonus"),
			Item("cometEarth", "Comets", "Coin", 50, "earth", "Comète Terre", "Earth comet"),
			Item("cometPack", "Comets", "Coin", 25000, "pluton", "Pack de comètes", "Comet pack"),
			Item("coins", "Coins", "Dollar", 1, "coins", "Pièces", "Coins", "coins_pack"),
		};
		// Builds one entry per item, each with no item yet. Until ShopScript.SetEntries runs,
		// TabClicked hides every entry whose item is null.
		shop.entries = shop.shopItems.Select(item => Entry(item.itemName, shopScreen.transform, null)).ToArray();
		foreach (ShopItemScript e in shop.entries) OnClick(e.gameObject, e.Buy);
		shop.coinsScore = Score("coins", shopScreen.transform);
		shop.cometsScore = Score("comets", shopScreen.transform);
		string[] tabNames = { "Bonus", "Comets", "Coins" };
		shop.tabs = tabNames.Select(n => {
			var tab = Obj("tab" + n, shopScreen.transform).AddComponent<ShopTabButtonScript>();
			tab.tabName = n;
			tab.image = tab.gameObject.AddComponent<Image>();
			tab.activeSprite = Art("tabActive"); tab.inactiveSprite = Art("tabInactive");
			// The lambda captures its own tab, so each button opens its own tab. tabName matches
			// the items' itemType strings.
			OnClick(tab.gameObject, () => shop.TabClicked(tab));
			return tab;
		}).ToArray();
		// tabs[0] is Bonus, the tab ShopScript.Start opens first.
		shop.tabBonus = shop.tabs[0]; shop.tabComets = shop.tabs[1]; shop.tabCoins = shop.tabs[2];

		// The pre-game shop: the four planet bonuses, each entry holding its item as the scene serialised it.
		var bonusEntries = new ShopItemScript[4];
		string[] bonusNames = { "earth", "pluto", "mars", "moon" };
		for (int i = 0; i < 4; i++) {
			// Unlike the shop entries, these entries hold their item from the start.
			var entry = Entry(bonusNames[i], preGame.transform, shop.shopItems[i]);
			var check = entry.gameObject.AddComponent<PreGameShopItemScript>();
			check.shopItemName = shop.shopItems[i].itemName;
			check.shopItemScript = entry;
			// The listeners run CheckEnoughComets first, then Buy, in the order given.
			OnClick(entry.gameObject, check.CheckEnoughComets, entry.Buy);
			bonusEntries[i] = entry;
		}
		preGameShop.itemEarth = bonusEntries[0]; preGameShop.itemPluto = bonusEntries[1];
		preGameShop.itemMars = bonusEntries[2]; preGameShop.itemMoon = bonusEntries[3];

		var path = managers.AddComponent<PathDrawingScript>();
		var login = managers.AddComponent<ParseLoginScript>();
		login.applicationId = login.devApplicationId = "YOUR_PARSE_APPLICATION_ID";
		login.dotNetKey = login.devDotNetKey = "YOUR_PARSE_DOTNET_KEY";
		login.restApiKey = login.devRestApiKey = "YOUR_PARSE_REST_API_KEY";
		// Produces the server address followed by "users".
		login.usersUrl = serverUrl + "users";

		// Decoration: a pulsing star, an orbiting pivot with its child, a triangle.
		Obj("star", null, -6, 0, 0.3f).AddComponent<StarScript>().delay = 0.5f;
		var orbit = Obj("orbitPivot", null, 6, 0).AddComponent<OrbitScript>();
		orbit.zRotationSpeed = 45;
		Obj("orbitChild", orbit.transform, 1, 0, 0.2f);
		// The triangle, star and orbit are decorations outside every screen, so Host.Look does not
		// list them.
		Obj("triangle", null, 0, -4.5f, 0.5f).AddComponent<TriangleScript>().meshMaterial = Mat("triangle");

		// Runs last, once every field above is set, because Awake methods read those fields;
		// ObjectPool's, for example, reads objectPrefabs.
		EngineHost.Wake();
	}
}
