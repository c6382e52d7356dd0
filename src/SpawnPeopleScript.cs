using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Vectrosity;
using System.IO;
using Parse;
using MiniJSON;
using System;
using DG.Tweening;
using UnityEngine.UI;
using GooglePlayGames;

//This spawn the people, configures the slow motion/acceleration, configures the exit planets, handles the advertizing and the community updates
//So it's one of the critical scripts !
public class SpawnPeopleScript : MonoBehaviour {
	public enum Mode { //main spawning modes
		Randomized,
		WorstRandomized,
		StraightBicolor,
		WorstStraightBicolor,
		StraightLine
	}
	public static SpawnPeopleScript instance; //singleton

	public Text visiblePeople; //ingame counter of people

	public float distanceDanger; //distance from a red or blue exit planet before the color changes
	public float durationBeforeSpawnStraight; //time before the next spawn in straight lines infection mode

	public float durationMinBeforeSpawn; //time before spawn new people, minimum time
	public float durationMaxBeforeSpawn; //time before spawn new people, maximum time
	public float decreaseDurationBeforeSpawn; //how much should the maximum and minimum times decrease between 0 and 1 each time someone died ?

	//Infection value of the newly spawned people, minimum and maximum, these values are the starting ones.
	public int infectionMinToSpawnedPeople; 
	public int infectionMaxToSpawnedPeople;

	public int nbPeopleToBeSaved; //30 is believed to be an appropriate number
	public int nbPeopleCanBeSpawned; //Maximum number of people visible at the same time, for instance 26 is believed to be an appropriate number
	public int nbPeopleVisible; //how many people are visible on the screen, without exit planets

	public bool paused; //if the game is paused (no background touch)
	public bool ended; //if the player lost

	public List<InfectionScript> infections;
	public List<GameObject> peopleInOrbit;

	public GameObject healBlue, healRed; //tip for infection 2 or 3

	public ExitCubeScript exitBlue, exitRed, exitGreen, exitYellow; //exits planets configured in the inspector

	public float minTimeScale; //to configure in the inspector
	public float normalTimeScale; //to configure in the inspector
	public float increaseTimeScale; //to configure in the inspector
	public float currentTimeScale; //this is the time scale at installment T

	public bool slowMotion; //if we use the bullet time or not

	//These 3 arrays are best described together
	//"modeDuration" says for how many seconds a mode shouldn't be replaced by another, before I use "modeChance" to replace it
	//"modeChance" indicates which mode is going to replace the current one
	//"modeReducingPercentage" indicates how much more chance it has to disappear than the others, stepping by stepping
	public float[] modeDuration; //in-inspector configured
	public float[] modeChance; //in-inspector configured
	public float[] modeReducingPercentage; //in-inspector configured

	public bool highscore; //check if you have a new highscore
	private bool readyForRecording; //internal use for Everyplay
	private bool second; //internal use

	public string urlAdvertize; //the address the advertising settings are downloaded from

	public float timeBetweenInterstitial; //interstitial are the ingame advertising popups, this is their default time

	private int spawnPosition; //for straight position modes, where the people will spawn previously indicated in infectionStraightA and infectionStraightB

	private float infectionStraightA, infectionStraightB;

	public Mode mode; //current mode
	public ObjectPool objectPooler;

	private float timeSwitch; //shared amongst the Modes, crucial for them
	private float time; //between the spawn of a people
	private float playTime; //yes playtime ! This is used for the game result panel ingame and the stats

	private float timeSinceLastInterstitial; //how much flown time since any interstitials popups

	private float durationBeforeSpawn; //internal use only

	private int spawnedPeople; //how many people have we created

	private int _diedPeople;

	private int diedPeople { //those who are in their way to be deactivated, not all shouldn't be
		get {
			return _diedPeople;
		}

		set {
			_diedPeople = value;

			if (PauseScript.instance == null) {
				return;
			}

			// Skip writing a zero score to the score display; the setter runs on every reset in
			// Initialize.
			if (_diedPeople == 0) { //yay I avoid you E102 issue, maybe some guy is even playing with score 0
				return;
			}

			PauseScript.instance.scoreDefault.GetComponent<ScoreScript> ().SetScore (_diedPeople);
		}
	}

	private int lastBestScore; //old highscore of my player before he played

	public float firstScaleAcceleration = 2.2f; //first multiplier, after a certain attained time scale, I switch to reduce again so I never pass a set time scale
	public float secondScaleAcceleration = 0.8f; //secondary multiplier, after a higher time scale

	//the first planet that was activated
	private ExitCubeScript firstPlanetActive;

	//durations of each step before the next planet appears
	public float sameBallsDuration;
	public float firstPlanetDuration;
	public float secondPlanetDuration;
	public float thirdPlanetDuration;
	public float fourthPlanetDuration;
	public float beforeBonusDuration;

	//this is a step-by-step progress, normal gameplay starts at step 6.
	public int step; //internal use
	public float stepsTime; //internal use, push me when time flown to get to the next step

	//the free bonus panel holds the scrolling background image and the text rolling on this background, sliding from left to right
	public RectTransform backgroundFreeBonusTransform;
	public RectTransform textsFreeBonusTransform;

	//depends on the anchor of their selector / aligner, I need to test what they are for when reset
	public float backgroundFreeBonusPosition;
	public float textsFreeBonusPosition;

	//indicate the infection of the current bell people to deactivate the wrong planets and setup the right ones.
	//can only be equal to lowest infection (to configure in Inspector) and lowest + 1
	private int currentInfectionMinToSpawnedPeople;
	private int currentInfectionMaxToSpawnedPeople;

	void Awake() {
		StartCoroutine (DownloadAdvertize (true));

		//This plugins triggers events to know when the video has finished uploaded
		Everyplay.ReadyForRecording +=OnReadyForRecording;
		Everyplay.UploadDidStart += OnUploadDidStart;
		Everyplay.UploadDidComplete += OnUploadDidComplete;
		Everyplay.RecordingStarted += OnRecordingStarted;

		Application.targetFrameRate = 60;

		ended = true;
		paused = true;

		instance = this;

		infections = new List<InfectionScript>();
		peopleInOrbit = new List<GameObject>();

		VectorLine.SetCamera3D (Camera.main);

		//Set exit planets in horizontal borders according to the resolution, top left and bottom left with green and blue planets, others right
		float resolutionWidth = Camera.main.orthographicSize * Screen.width / Screen.height;

		float ecart = Camera.main.orthographicSize - exitGreen.transform.position.y;

		exitGreen.transform.position = new Vector3 (-resolutionWidth + ecart, exitGreen.transform.position.y, exitGreen.transform.position.z);
		exitBlue.transform.position = new Vector3 (-resolutionWidth + ecart, exitBlue.transform.position.y, exitBlue.transform.position.z);
		exitRed.transform.position = new Vector3 (resolutionWidth - ecart, exitRed.transform.position.y, exitRed.transform.position.z);
		exitYellow.transform.position = new Vector3 (resolutionWidth - ecart, exitYellow.transform.position.y, exitYellow.transform.position.z);

		backgroundFreeBonusPosition = backgroundFreeBonusTransform.position.x;
		textsFreeBonusPosition = textsFreeBonusTransform.position.x;

		HideFreeBonusPanel ();
	}

	public void OnRecordingStarted() {
		Debug.Log ("OnRecordingStarted");
		UIManagerScript.instance.showCommunity = false;
	}

	public void OnUploadDidComplete(int idVideo) {
		Debug.Log ("OnUploadDidComplete");
		UIManagerScript.instance.showCommunity = true;
	}

	public void OnUploadDidStart(int idVideo) {
		Debug.Log ("OnUploadDidStart");
		UIManagerScript.instance.showCommunity = false;
	}

	public void OnReadyForRecording(bool enabled) {
		readyForRecording = enabled;

		Record ();
	}

	void Record() {
		if (readyForRecording && !paused) {
			Everyplay.StartRecording ();
		}
	}

	/// <summary>
	/// The argument is unused; the settings are always read back from the saved file.
	/// </summary>
	public void LoadAdvertize (string advertiseString) {
		if (!File.Exists (Application.persistentDataPath + "/advertize.json")) {
			return;
		}
		
		string stringAdvertize = File.ReadAllText (Application.persistentDataPath + "/advertize.json");
		
		Dictionary<string, object> dico = (Dictionary<string, object>) Json.Deserialize (stringAdvertize);
		
		if (dico == null) {
			return;
		}
		
		if (!dico.ContainsKey("timeBetweenInterstitial")) {
			return;
		}
		
		this.timeBetweenInterstitial = (float) Convert.ToDecimal (dico["timeBetweenInterstitial"]);
	}

	public IEnumerator DownloadAdvertize(bool loadAfter){
		Dictionary<String,String> headers = new Dictionary<string, string>();
		
		// A random query value keeps caches from returning an old settings file.
		WWW www = new WWW (urlAdvertize + "?t=" + UnityEngine.Random.value, null, headers);
		
		yield return www;
		
		string advertizeJSON;
		
		//if connexion with the server is not possible : 
		if(www.error != null && www.error.Length > 0) {
			if (!File.Exists (Application.persistentDataPath + "/advertize.json")) {
				yield break;
			}
			
			advertizeJSON = File.ReadAllText(Application.persistentDataPath + "/advertize.json");
		} 
		//if connexion is accepted (no failure)
		else {
			advertizeJSON = www.text;
			
			// The new file is written before parsing, so a body that fails to parse is still kept
			// and used next time.
			File.WriteAllText (Application.persistentDataPath + "/advertize.json", www.text);
			
			Dictionary<string, object> dico = (Dictionary<string, object>) Json.Deserialize (advertizeJSON);
			
			if (dico == null) {
				yield break;
			}
			
			int actualVersion = PlayerPrefs.GetInt("versionAdvert");
			// Throws if the downloaded object has no version key.
			int internetVersion = Convert.ToInt32(dico["version"]);
			
			//SetInt only if new id and required.
			if (internetVersion > actualVersion){
				PlayerPrefs.SetInt("versionAdvert", internetVersion);
				PlayerPrefs.Save();
			}
		}
		
		if (loadAfter) {
			LoadAdvertize (advertizeJSON);
		}
	}

	public void Initialize() {
		ended = false;
		paused = false;

		highscore = false;
		slowMotion = false;

		currentTimeScale = 1f;

		Time.timeScale = normalTimeScale;

		playTime = 0;
		timeSwitch = 0;
		spawnedPeople = 0;
		diedPeople = 0;

		time = durationMinBeforeSpawn;
		durationBeforeSpawn = durationMinBeforeSpawn;

		ExitCubeScript.globalNbSaved = 0;

		if (paused) {
			StartCoroutine (End ());
		}

		lastBestScore = PlayerPrefs.GetInt("highscore", 0);

		for (int i = 0; i < infections.Count; i++) {
			infections [i].peopleMovingScript.ClearPath ();
			ObjectPool.instance.PoolObject (infections [i].transform.parent.gameObject);
		}

		infections.Clear ();

		//same here, just to be 100 % sure
		for (int j = peopleInOrbit.Count; j > 0; j--) {
			KillPeopleInOrbit();
		}

		peopleInOrbit.Clear ();

		Stats.Log ("New Game ", "gameplay");

		//reset and configure difficulty
		DifficultyScript.instance.LoadDifficulty (null);

		//hide the bonus panel in case there were one
		HideFreeBonusPanel ();

		Record ();

		step = 0;
		stepsTime = 0f;

		//just to have the probabilities harmonized
		currentInfectionMinToSpawnedPeople = currentInfectionMaxToSpawnedPeople = UnityEngine.Random.Range(infectionMinToSpawnedPeople, infectionMaxToSpawnedPeople + 1);
	}

	void Start () {
		ObjectPool.instance.amountToBuffer [0] = nbPeopleCanBeSpawned;
		ObjectPool.instance.amountToBuffer [1] = nbPeopleCanBeSpawned;

		objectPooler.enabled = true;

		// Infinity keeps Update from spawning before Initialize sets a real delay.
		durationBeforeSpawn = float.PositiveInfinity;
	}

	private ExitCubeScript GetPlanet(int planetId) {
		if (exitRed.goodInfectionValue == planetId) {
			return exitRed;
		} else if (exitYellow.goodInfectionValue == planetId) {
			return exitYellow;
		} else if (exitGreen.goodInfectionValue == planetId) {
			return exitGreen;
		} else if (exitBlue.goodInfectionValue == planetId) {
			return exitBlue;
		}

		//not supposed to happen, cannot break as its return type is correct
		Debug.Log ("Not supposed to happen.");

		return null;
	}

	/// <summary>
	/// Initialize runs before Growth so a reused planet starts from fresh values.
	/// </summary>
	private ExitCubeScript ActivatePlanet(int planetId) {
		ExitCubeScript planet = GetPlanet (planetId);

		if (planet == null) {
			return null;
		}

		planet.gameObject.SetActive (true);

		//to use brand-new values
		planet.Initialize ();

		planet.Growth ();

		return planet;
	}

	public void ShowFreeBonusPanel() {
		StartCoroutine (ShowFreeBonusPanelCoroutine ());
	}

	public IEnumerator ShowFreeBonusPanelCoroutine() {
		backgroundFreeBonusTransform.DOMoveX (backgroundFreeBonusPosition, 0.5f);

		yield return new WaitForSeconds(0.2f);

		textsFreeBonusTransform.DOMoveX (textsFreeBonusPosition, 0.5f);

		yield return new WaitForSeconds(4);

		textsFreeBonusTransform.DOMoveX (textsFreeBonusPosition + 900f, 0.5f);

		yield return new WaitForSeconds(0.2f);

		backgroundFreeBonusTransform.DOMoveX (backgroundFreeBonusPosition + 900f, 0.7f);
	}

	public void HideFreeBonusPanel() {
		//just to be sure the free bonus panel is hidden
		backgroundFreeBonusTransform.anchoredPosition = new Vector3 (backgroundFreeBonusPosition-640f, 0f, 0f);
		textsFreeBonusTransform.anchoredPosition = new Vector3 (textsFreeBonusPosition-640f, 0f, 0f);
	}

	void Update() {
		// Unscaled time so the advert timer runs at real speed during slow motion and pauses.
		timeSinceLastInterstitial += Time.unscaledDeltaTime;

		// Every frame after the end, all planets are kept marked dead.
		if (ended) {
			exitRed.dead = true;
			exitBlue.dead = true;
			exitGreen.dead = true;
			exitYellow.dead = true;

			return;
		}

		if (paused) {
			return;
		}

		float realTimeScale = 0;

		// currentTimeScale grows with scaled time, so it grows faster as the game itself speeds
		// up.
		currentTimeScale += Time.deltaTime * increaseTimeScale;

		if (slowMotion) {
			realTimeScale = minTimeScale * currentTimeScale;
		} else {
			realTimeScale = normalTimeScale * currentTimeScale;
		}

		//It's better than reducing the acceleration algorithm by algorithm, you directly modify when the algorithm is updated !
		if (realTimeScale > firstScaleAcceleration) {
			float temp = realTimeScale - firstScaleAcceleration;

			realTimeScale = firstScaleAcceleration + temp / 3f;

			if (realTimeScale > firstScaleAcceleration + secondScaleAcceleration) {
				temp = realTimeScale - firstScaleAcceleration - secondScaleAcceleration;

				realTimeScale = firstScaleAcceleration + secondScaleAcceleration + temp / 1f;
			}
		}

		Time.timeScale = realTimeScale;
		
		playTime += Time.deltaTime;
		stepsTime += Time.deltaTime;

		//0/ Randomized spawning until "sameBallsDuration" is reached
		if (step == 0) {
			mode = Mode.Randomized;

			if (stepsTime > sameBallsDuration) {
				// Subtracting the step length keeps the overflow, so the next step's timer starts
				// with the frame's surplus instead of losing it.
				stepsTime -= sameBallsDuration;
				step++;
			}
		}
		//1/ After firstPlanetDuration the first planet of the starting infection is activated
		if (step == 1) {
			mode = Mode.Randomized;

			if (stepsTime > firstPlanetDuration) {
				stepsTime -= firstPlanetDuration;
				step++;

				//goodInfectionValue tells which planet matches the infection
				firstPlanetActive = ActivatePlanet (currentInfectionMinToSpawnedPeople);
			}
		}
		//2/ 2nd planet of target infection
		if (step == 2) {
			mode = Mode.Randomized;
			
			if (stepsTime > secondPlanetDuration) {
				stepsTime -= secondPlanetDuration;
				step++;

				//first decrement the min spawn
				if (currentInfectionMinToSpawnedPeople > infectionMinToSpawnedPeople) {
					currentInfectionMinToSpawnedPeople--;
					ActivatePlanet(currentInfectionMinToSpawnedPeople);
				}
				//then the max
				else if (currentInfectionMaxToSpawnedPeople < infectionMaxToSpawnedPeople){
					currentInfectionMaxToSpawnedPeople++;
					ActivatePlanet(currentInfectionMaxToSpawnedPeople);
				}
			}
		}
		//3/ 3rd planet of target infection
		if (step == 3) {
			mode = Mode.Randomized;
			
			if (stepsTime > thirdPlanetDuration) {
				stepsTime -= thirdPlanetDuration;
				step++;
				
				if (currentInfectionMinToSpawnedPeople > infectionMinToSpawnedPeople) {
					currentInfectionMinToSpawnedPeople--;
					ActivatePlanet(currentInfectionMinToSpawnedPeople);
				}
				else if (currentInfectionMaxToSpawnedPeople < infectionMaxToSpawnedPeople) {
					currentInfectionMaxToSpawnedPeople++;
					ActivatePlanet(currentInfectionMaxToSpawnedPeople);
				}
			}
		}
		//4/ 4th planet of target infection
		if (step == 4) {
			mode = Mode.Randomized;
			
			if (stepsTime > fourthPlanetDuration) {
				stepsTime -= fourthPlanetDuration;
				step++;
				
				if (currentInfectionMinToSpawnedPeople > infectionMinToSpawnedPeople) {
					currentInfectionMinToSpawnedPeople--;
					ActivatePlanet(currentInfectionMinToSpawnedPeople);
				}
				else if (currentInfectionMaxToSpawnedPeople < infectionMaxToSpawnedPeople) {
					currentInfectionMaxToSpawnedPeople++;
					ActivatePlanet(currentInfectionMaxToSpawnedPeople);
				}
			}
		}

		//5/ A random planet gets a free power if the player has none of it, and the bonus panel is shown
		if (step == 5) {
			mode = Mode.Randomized;
			
			if (stepsTime > beforeBonusDuration) {
				stepsTime -= beforeBonusDuration;
				step++;
				
				// Range(0, 4) gives 0 to 3; GetPlanet returns null if no planet has that
				// goodInfectionValue, and the next line would then throw.
				ExitCubeScript targetPlanet = GetPlanet(UnityEngine.Random.Range(0, 4));

				targetPlanet.nbPower = PlayerPrefs.GetInt (targetPlanet.powerPlayerPref, 0);

				// The free power is granted only when the stored count for that planet is zero, so
				// a player who already owns it gets nothing and no panel.
				if (targetPlanet.nbPower == 0) {
					ShowFreeBonusPanel();

					targetPlanet.nbPower++;

					PlayerPrefs.SetInt (targetPlanet.powerPlayerPref, targetPlanet.nbPower);
					PlayerPrefs.Save ();

					targetPlanet.CheckForPowers();
				}
			}
		}

		//6/ Normal infinite game spawning
		//the current mode is replaced by one picked by chance once its duration is over
		if (step == 6) {
			timeSwitch += Time.deltaTime;
			
			// modeDuration, modeChance and modeReducingPercentage are indexed by Mode, so each
			// must have at least as many entries as the enum.
			if (timeSwitch > modeDuration [(int)mode]) {
				// Subtracting rather than resetting carries leftover time into the next mode's
				// duration.
				timeSwitch -= modeDuration [(int)mode];
				
				Mode selectedMode = Mode.Randomized;
				
				float totalChance = 0f;
				
				for (int i = 0; i < modeChance.Length; i++) {
					totalChance += modeChance [i];
				}
				
				// Roulette pick over the weights; if rounding leaves random just past the last
				// weight, the loop finds nothing and Randomized is kept as the default.
				float random = UnityEngine.Random.Range (0, totalChance);
				
				for (int i = 0; i < modeChance.Length; i++) {
					if (random < modeChance [i]) {
						selectedMode = (Mode)i;
						
						break;
					} else {
						random -= modeChance [i];
					}
				}
				
				if (selectedMode == Mode.StraightBicolor) {
					int side = UnityEngine.Random.Range (0, 2);
					
					//here it's 0 or 1
					if (side == 0) {
						infectionStraightA = 0f;
						infectionStraightB = 1f;
					}
					else {
						infectionStraightA = 2f;
						infectionStraightB = 3f;
					}
				}
				if (selectedMode == Mode.StraightLine) {
					spawnPosition = UnityEngine.Random.Range (6, 8);
					
					//here it's 6 or 7
					if (spawnPosition == 6) {
						infectionStraightA = 1f;
						infectionStraightB = 3f;
					}
					else {
						infectionStraightA = 0f;
						infectionStraightB = 2f;
					}
				}
				
				//the selected mode loses some of its chance, shared amongst the others in proportion
				float chanceToLose = modeChance [(int)selectedMode] * modeReducingPercentage [(int)selectedMode];
				modeChance [(int)selectedMode] -= chanceToLose;
				
				totalChance = 0f;
				
				for (int i = 0; i < modeChance.Length; i++) {
					if (i != (int)selectedMode) {
						totalChance += modeChance [i];
					}
				}
				
				for (int i = 0; i < modeChance.Length; i++) {
					// With every other mode at zero weight there is nobody to share with.
					if (i != (int)selectedMode && totalChance > 0f) {
						modeChance [i] += chanceToLose * modeChance [i] / totalChance;
					}
				}
				
				mode = selectedMode;
			}
		}
		
		// time carries the remainder past each spawn, so long frames do not drop spawn time.
		time += Time.deltaTime;

		//Respawn time reactive to people killed + proportional to the minimum and maximum
		if (time < durationBeforeSpawn) {
			return;
		}
		
		time -= durationBeforeSpawn;

		Spawn ();
	}
	
	/// <summary>
	/// Runs once per game: the ended flag makes repeated calls do nothing. A game ended while
	/// paused skips the vibration, the delays and the planet death animation and hides the planets
	/// at once.
	/// </summary>
	public IEnumerator End(){
		if (!ended) {	
			bool wasPaused = paused;
			
			ended = true;
			paused = true;
			
			// Reset speed so the delays below run in normal seconds.
			Time.timeScale = 1;
			
			if (!wasPaused) {
				Handheld.Vibrate ();
			}
			
			Stats.Log (string.Empty + (int) playTime + "sec !\n" + ExitCubeScript.globalNbSaved + " Dots saved !", "score");
			
			if (ExitCubeScript.globalNbSaved > lastBestScore) {
				highscore = true;
				
				PlayerPrefs.SetInt ("highscore",ExitCubeScript.globalNbSaved);
				PlayerPrefs.Save ();
			}

			int onlineHighscore = 0;

			// The online best is kept separately from the local one and only raised, never
			// lowered; with nobody signed in (no server) there is none, as in Stats.Log.
			if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey ("highscore")) {
				onlineHighscore = Convert.ToInt32 (ParseUser.CurrentUser ["highscore"]);
			}

			if (ParseUser.CurrentUser != null && ExitCubeScript.globalNbSaved > onlineHighscore) {
				ParseUser.CurrentUser ["highscore"] = ExitCubeScript.globalNbSaved;
				ParseUser.CurrentUser.SaveAsync();
			}

			if (PlayGamesPlatform.Instance.localUser.authenticated && !(Application.isEditor)) {	
				PlayGamesPlatform.Instance.ReportScore (
					ExitCubeScript.globalNbSaved, // score
					"YOUR_LEADERBOARD_ID", // leaderboard id
					(bool success) => {
					}
				);
				
				PlayGamesPlatform.Instance.IncrementAchievement(
					"YOUR_ACHIEVEMENT_ID_1", // achievement id
					1, // steps to increment
					(bool success) => {
					}
				);

				PlayGamesPlatform.Instance.IncrementAchievement(
					"YOUR_ACHIEVEMENT_ID_2", // achievement id
					1, // steps to increment
					(bool success) => {
					}
				);
				
				PlayGamesPlatform.Instance.IncrementAchievement(
					"YOUR_ACHIEVEMENT_ID_3", // achievement id
					1, // steps to increment
					(bool success) => {
					}
				);
				
				PlayGamesPlatform.Instance.IncrementAchievement(
					"YOUR_ACHIEVEMENT_ID_4", // achievement id
					1, // steps to increment
					(bool success) => {
					}
				);
				
				PlayGamesPlatform.Instance.IncrementAchievement(
					"YOUR_ACHIEVEMENT_ID_5", // achievement id
					1, // steps to increment
					(bool success) => {
					}
				);
			}

			PauseScript.instance.ended = true;
			
			if (!wasPaused) {
				if (exitBlue.gameObject.activeSelf) {
					exitBlue.dead = true;
				}
				if (exitGreen.gameObject.activeSelf) {
					exitGreen.dead = true;
				}
				if (exitRed.gameObject.activeSelf) {
					exitRed.dead = true;
				}
				if (exitYellow.gameObject.activeSelf) {
					exitYellow.dead = true;
				}

				yield return new WaitForSeconds (2f);
				
				PauseScript.instance.End ();
			} else {
				exitYellow.gameObject.SetActive (false);
				exitRed.gameObject.SetActive (false);
				exitGreen.gameObject.SetActive (false);
				exitBlue.gameObject.SetActive (false);
			}
			
			exitYellow.Initialize ();
			exitRed.Initialize ();
			exitGreen.Initialize ();
			exitBlue.Initialize ();
			
			exitYellow.powerAnimScript.transformCached.localScale = Vector3.zero;
			exitRed.powerAnimScript.transformCached.localScale = Vector3.zero;
			exitGreen.powerAnimScript.transformCached.localScale = Vector3.zero;
			exitBlue.powerAnimScript.transformCached.localScale = Vector3.zero;
			
			exitYellow.powerAnimScript.SetVisible (false);
			exitRed.powerAnimScript.SetVisible (false);
			exitGreen.powerAnimScript.SetVisible (false);
			exitBlue.powerAnimScript.SetVisible (false);
			
			exitYellow.transformExit.localScale = Vector3.zero;
			exitRed.transformExit.localScale = Vector3.zero;
			exitGreen.transformExit.localScale = Vector3.zero;
			exitBlue.transformExit.localScale = Vector3.zero;
			
			Transform parent = exitRed.orbitTransform;
			
			// Children are taken from index 0 each time on the assumption that pooling removes
			// them from the parent; the counter only sets how many times to repeat.
			for (int i = parent.childCount-1; i >= 0; i--) {
				Transform orbitChild = parent.GetChild (0);
				
				if (orbitChild.childCount > 0) {
					Transform orbiting = orbitChild.GetChild (0);

					ObjectPool.instance.PoolObject (orbiting.gameObject);
				}

				ObjectPool.instance.PoolObject (orbitChild.gameObject);
			}
			
			parent = exitBlue.orbitTransform;
			
			for (int i = parent.childCount-1; i >= 0; i--) {
				Transform orbitChild = parent.GetChild (0);
				
				if (orbitChild.childCount > 0) {
					Transform orbiting = orbitChild.GetChild (0);

					ObjectPool.instance.PoolObject (orbiting.gameObject);
				}

				ObjectPool.instance.PoolObject (orbitChild.gameObject);
			}
			
			parent = exitGreen.orbitTransform;
			
			for (int i = parent.childCount-1; i >= 0; i--) {
				Transform orbitChild = parent.GetChild (0);
				
				if (orbitChild.childCount > 0) {
					Transform orbiting = orbitChild.GetChild (0);

					ObjectPool.instance.PoolObject (orbiting.gameObject);
				}
				
				ObjectPool.instance.PoolObject (orbitChild.gameObject);
			}
			
			parent = exitYellow.orbitTransform;
			
			for (int i = parent.childCount-1; i >= 0; i--) {
				Transform orbitChild = parent.GetChild (0);
				
				if (orbitChild.childCount > 0) {
					Transform orbiting = orbitChild.GetChild (0);

					ObjectPool.instance.PoolObject (orbiting.gameObject);
				}
				
				ObjectPool.instance.PoolObject (orbitChild.gameObject);
			}

			// Dots shrink first and are pooled only after the half-second tween, so they are still
			// visible while scaling down.
			for (int i = infections.Count-1; i >= 0; i--) {
				PeopleMovingScript moving = infections [i].peopleMovingScript;

				moving.ClearPath ();
				
				moving.transform.DOScale (Vector3.zero, 0.5f).SetEase (Ease.InOutElastic);
			}
			
			if (Everyplay.IsRecording () && Everyplay.IsSupported()) {
				Everyplay.SetMetadata ("score", ExitCubeScript.globalNbSaved);
				
				Everyplay.StopRecording ();
			}
			
			if (!wasPaused) {
				yield return new WaitForSeconds (0.5f);
			}
			
			for (int i = infections.Count-1; i >= 0; i--) {
				PeopleMovingScript moving = infections [i].peopleMovingScript;

				ObjectPool.instance.PoolObject (moving.gameObject);
			}
			
			if (!wasPaused) {
				yield return null;
			}
		}
	}
	
	public void Share() {
		if (Everyplay.IsSupported ()) {
			Everyplay.ShowSharingModal ();
		}
	}
	
	/// <summary>
	/// A dead dot leaves the live list for the orbit list, where it waits until KillPeopleInOrbit
	/// pools it.
	/// </summary>
	public void Died(GameObject deadPeople){
		peopleInOrbit.Add (deadPeople);

		InfectionScript deadInfection = deadPeople.GetComponent<InfectionScript> ();
		infections.Remove (deadInfection);

		diedPeople++;
	}

	public void Spawn() {
		PeopleMovingScript people = SpawnPeople ();
		
		if (people == null) {
			return;
		}
		
		InfectionScript infectionScript = people.infectionScript;
		
		if (!infections.Contains(infectionScript)) {
			infections.Add (infectionScript);
		}
		
		// Spawn gaps shrink geometrically with each death: with decreaseDurationBeforeSpawn 0.05
		// and 10 deaths the factor is 0.95^10, about 0.60, so a 1.5s minimum becomes about 0.9s.
		float decreasing = Mathf.Pow (1f-decreaseDurationBeforeSpawn, diedPeople);
		
		float durationMinBeforeSpawnDecreased = durationMinBeforeSpawn * decreasing;
		// In Randomized and WorstRandomized the gap moves from the minimum toward the maximum as
		// more dots are on screen.
		float durationMaxBeforeSpawnDecreased = durationMaxBeforeSpawn * decreasing;
		
		switch (mode) {
		case Mode.Randomized:
			people.SetRandomPosition ();
			people.CreateRandomDirection (PeopleMovingScript.DirectionsAllowed.Straight | PeopleMovingScript.DirectionsAllowed.AllDiagonals);
			
			infectionScript.infection = UnityEngine.Random.Range(currentInfectionMinToSpawnedPeople, currentInfectionMaxToSpawnedPeople + 1);
			//Min + (Max - Min) * dotSaved / 30 desc
			durationBeforeSpawn = durationMinBeforeSpawnDecreased + (durationMaxBeforeSpawnDecreased - durationMinBeforeSpawnDecreased) * (spawnedPeople - diedPeople) / ObjectPool.instance.amountToBuffer[0];

			// Below a time scale of 1.7 the gap is stretched: at 1.0 it is multiplied by 2.1, and
			// from about 1.37 upward the factor is 1, so slow starts and slow motion spawn less
			// often.
			durationBeforeSpawn *= Mathf.Max(1f, (1.7f - Time.timeScale) * 3f);

			break;
		case Mode.WorstRandomized:
			int side = people.SetRandomPosition ();
			people.CreateRandomDirection (PeopleMovingScript.DirectionsAllowed.Straight | PeopleMovingScript.DirectionsAllowed.AllDiagonals);
			
			int random;
			
			//position endings
			if (side == 0 || side == 2 || side == 4) {
				//infection one or two
				random = UnityEngine.Random.Range (0, 2);
				
				if (random == 0) {
					infectionScript.infection = 1;
				} else {
					infectionScript.infection = 2;
				}
			}
			//similarly
			else if (side == 1 || side == 3 || side == 5) {
				//infection zero or three
				random = UnityEngine.Random.Range (0, 2);
				
				if (random == 0) {
					infectionScript.infection = 0;
				} else {
					infectionScript.infection = 3;
				}
			}
			else if (side == 6) {
				//infection one or three, like above
				random = UnityEngine.Random.Range (0, 2);
				
				if (random == 0) {
					infectionScript.infection = 1;
				} else {
					infectionScript.infection = 3;
				}
			}
			else {
				//infection two or zero
				random = UnityEngine.Random.Range (0, 2);
				
				if (random == 0) {
					infectionScript.infection = 2;
				} else {
					infectionScript.infection = 0;
				}
			}
			
			durationBeforeSpawn = durationMinBeforeSpawnDecreased + (durationMaxBeforeSpawnDecreased - durationMinBeforeSpawnDecreased) * (spawnedPeople - diedPeople) / ObjectPool.instance.amountToBuffer[0];

			break;
		case Mode.StraightLine:
			people.SetFixedPosition (spawnPosition);
			
			infectionScript.infection = second ? infectionStraightB : infectionStraightA;
			
			// The flag alternates the two colours; it carries over, so switching from StraightLine
			// into a bicolor mode can start with the second half of a pair.
			second = !second;
			durationBeforeSpawn = durationBeforeSpawnStraight;
			
			break;
		case Mode.StraightBicolor:
		case Mode.WorstStraightBicolor:
			//first of the pair
			if (!second) {
				second = true;
				
				people.SetFixedPosition (9);
				infectionScript.infection = infectionStraightA;
				
				people.infectionScript.Initialize();
			
				Spawn ();
				
				return;
			}
			
			//second of the pair
			second = false;
			
			people.SetFixedPosition (8);
			infectionScript.infection = infectionStraightB;
			
			durationBeforeSpawn = durationBeforeSpawnStraight;

			break;
		}

		people.infectionScript.Initialize();
	}
	
	public void KillPeopleInOrbit(){
		GameObject people = peopleInOrbit.Count > 0 ? peopleInOrbit [0] : null;
		
		if (people == null) {
			return;
		}

		// A dot still animating stays in the list, and because only the first entry is tried, it
		// blocks freeing the ones behind it.
		if (people.GetComponent<PeopleMovingScript> ().anim) {
			return;
		}
		
		peopleInOrbit.Remove (people);
		
		Transform peopleParent = people.transform.parent;
		
		ObjectPool.instance.PoolObject(people);
		
		if (peopleParent != null) {
			ObjectPool.instance.PoolObject(peopleParent.gameObject);
		}
	}

	private PeopleMovingScript SpawnPeople() {
		if (ObjectPool.instance == null) {
			return null;
		}

		GameObject people = ObjectPool.instance.GetObjectForType ("People", true);
		
		// When the pool is empty, free one dot from orbit and retry once; if the oldest orbiting
		// dot is still animating nothing is freed and no dot spawns.
		if (people == null) {
			KillPeopleInOrbit();
			
			people = ObjectPool.instance.GetObjectForType ("People", true);
			
			if (people == null) {
				return null;
			}
		}
		
		PeopleMovingScript moving = people.GetComponent<PeopleMovingScript> ();
		moving.Initialize ();
		
		moving.exitCubeScripts [0] = exitRed;
		moving.exitCubeScripts [1] = exitYellow;
		moving.exitCubeScripts [2] = exitBlue;
		moving.exitCubeScripts [3] = exitGreen;

		InfectionScript infectionScript = moving.infectionScript;

		infectionScript.collider.enabled = true;
		infectionScript.rigidbody.isKinematic = false;
		infectionScript.rigidbody.detectCollisions = true;

		// The collision child at index 1 of the dot's parent has its physics turned back on
		// alongside the dot's own.
		Transform collisionDetection = infectionScript.transform.parent.GetChild (1);

		collisionDetection.GetComponent<Collider> ().enabled = true;
		collisionDetection.GetComponent<Rigidbody> ().isKinematic = false;
		collisionDetection.GetComponent<Rigidbody> ().detectCollisions = true;
		
		// Pooled dots are reset to face the camera at 270 degrees on X, then given a random
		// heading around Y.
		people.transform.rotation = Quaternion.Euler (new Vector3 (270f, 0f, 0f));
		
		people.transform.Rotate (0f, UnityEngine.Random.Range (0, 360), 0f);

		spawnedPeople++;
		
		return moving;
	}
}
