/*
 * Holds difficulty presets and copies a chosen one into the spawner and the movement script. On
 * Start it downloads JSON settings from url. A response whose version is at least the stored one
 * is saved to persistent storage, and a network error falls back to the saved copy. LoadDifficulty
 * then reads that saved file into preset 0 and applies it through PickDifficulty. PickDifficulty
 * writes through the SpawnPeopleScript reference cached in Start, so that instance must exist by
 * then.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyScript : MonoBehaviour {
	[Serializable]
	public class Difficulty {
		public string name;
		public float distanceDanger;
		public float durationMinBeforeSpawn;
		public float durationMaxBeforeSpawn;
		public float decreaseDurationBeforeSpawn;
		public int nbPeopleToBeSaved;
		public int nbPeopleCanBeSpawned;
		public int nbPeopleVisible;
		public float minTimeScale;
		public float normalTimeScale;
		public float increaseTimeScale;
		public float[] modeDuration;
		public float[] modeChance;
		public float[] modeReducingPercentage;
		public float speedStar;
		public float speedStarWithPath;
	}
	/// <summary>
	/// Points to the last instance whose Awake ran; each Awake overwrites it.
	/// </summary>
	public static DifficultyScript instance;

	public Difficulty[] difficultyList;
    public PeopleMovingScript peopleMovingScript;
	public List<DifficultyPickScript> difficultyPickScripts;
	public string url;

	private SpawnPeopleScript gameplayScript;

	void Awake () {
		instance = this;
		// Replaces any list assigned on the component with an empty one.
		this.difficultyPickScripts = new List<DifficultyPickScript>();

	}

	void Start () {
		// Read in Start, after the scene's Awake calls. PickDifficulty fails if this is null.
		gameplayScript = SpawnPeopleScript.instance;
		StartCoroutine(DownloadDifficulty(true));
	}

	/// <summary>
	/// Ignores its argument and reads the persisted file. A missing file or unparseable JSON leaves
	/// every preset unchanged, and a missing key throws. Only preset 0 is overwritten.
	/// </summary>
	public void LoadDifficulty(string difficultyString){
		if (File.Exists(Application.persistentDataPath+"/difficulty.json")) {
			var difficultyContent = File.ReadAllText(Application.persistentDataPath+"/difficulty.json");
			var data = MiniJSON.Json.Deserialize(difficultyContent) as Dictionary<string, object>;
			if (data == null) {
				return;
			}

			// MiniJSON numbers arrive as long or double, and going through decimal turns either
			// into a float.
			this.difficultyList[0].distanceDanger = (float) System.Convert.ToDecimal(data["distanceDanger"]);
			this.difficultyList[0].durationMinBeforeSpawn = (float) System.Convert.ToDecimal (data ["durationMinBeforeSpawn"]);
			this.difficultyList[0].durationMaxBeforeSpawn = (float) System.Convert.ToDecimal (data ["durationMaxBeforeSpawn"]);
			this.difficultyList[0].decreaseDurationBeforeSpawn = (float) System.Convert.ToDecimal (data ["decreaseDurationBeforeSpawn"]);
			this.difficultyList[0].nbPeopleToBeSaved = System.Convert.ToInt32 (data ["nbPeopleToBeSaved"]);
			this.difficultyList[0].nbPeopleCanBeSpawned = System.Convert.ToInt32 (data ["nbPeopleCanBeSpawned"]);
			this.difficultyList[0].nbPeopleVisible = System.Convert.ToInt32 (data ["nbPeopleVisible"]);
			this.difficultyList[0].minTimeScale = (float) System.Convert.ToDecimal (data ["minTimeScale"]);
			this.difficultyList[0].normalTimeScale = (float) System.Convert.ToDecimal (data ["normalTimeScale"]);
			this.difficultyList[0].increaseTimeScale = (float) System.Convert.ToDecimal (data ["increaseTimeScale"]);
			this.difficultyList[0].speedStar = (float) System.Convert.ToDecimal (data ["speedStar"]);
			this.difficultyList[0].speedStarWithPath = (float) System.Convert.ToDecimal (data ["speedStarWithPath"]);

			List<object> modeDurationList = (List<object>)data["modeDuration"];
			// Copies only as many entries as the preset array already holds. With 3 slots and 5
			// JSON entries, the first 3 are taken. With 2 entries, only slots 0 and 1 change.
			for (int i = 0; i < Math.Min(this.difficultyList[0].modeDuration.Length, modeDurationList.Count); i++) {
				Dictionary<string, object> details = (Dictionary<string, object>)modeDurationList[i];
				this.difficultyList[0].modeDuration[i] = (float)System.Convert.ToDecimal (details ["duration"]);
			}

			List<object> modeChanceList = (List<object>)data["modeChance"];
			for (int i = 0; i < Math.Min(this.difficultyList[0].modeChance.Length, modeChanceList.Count); i++) {
				Dictionary<string, object> details = (Dictionary<string, object>)modeChanceList[i];
				this.difficultyList[0].modeChance[i] = (float)System.Convert.ToDecimal (details ["chance"]);
			}

			List<object> modeReducingPercentageList = (List<object>)data["modeReducingPercentage"];
			for (int i = 0; i < Math.Min(this.difficultyList[0].modeReducingPercentage.Length, modeReducingPercentageList.Count); i++) {
				Dictionary<string, object> details = (Dictionary<string, object>)modeReducingPercentageList[i];
				this.difficultyList[0].modeReducingPercentage[i] = (float)System.Convert.ToDecimal (details ["reducingPercentage"]);
			}

			// Applies the freshly loaded preset at once.
			PickDifficulty(0);
		}
	}

	public IEnumerator DownloadDifficulty(bool loadAfter) {
		var headers = new Dictionary<string, string>();
		// A random query value makes each request URL distinct, so a cached copy isn't returned.
		// No extra headers are sent.
		var www = new WWW(url+"?t="+UnityEngine.Random.value, null, headers);
		yield return www;
        string json = null;

		// On error, use the saved file if there is one, or stop without loading.
		if (www.error != null && www.error.Length > 0) {
			if (!File.Exists(Application.persistentDataPath+"/difficulty.json")) {
				Debug.Log("download error and no json file : "+www.error);
				yield break;
			} else {
				json = File.ReadAllText(Application.persistentDataPath+"/difficulty.json");
			}
        } else {
            json = www.text;
			// An unparseable response stops without saving or loading.
			var difficulty = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			if (difficulty == null) {
				yield break;
			}

			// The stored version defaults to 0. For example, with stored 3, a download of 3 or 4
			// overwrites the file, and a download of 2 keeps it.
			var actualVersion = PlayerPrefs.GetInt("versionDifficulty");
			var internetVersion = System.Convert.ToInt32(difficulty["version"]);
			if (internetVersion >= actualVersion) {
				PlayerPrefs.SetInt("versionDifficulty", internetVersion);
				PlayerPrefs.Save();
				File.WriteAllText(Application.persistentDataPath+"/difficulty.json", www.text);
			}
			
		}

		// LoadDifficulty reads the file, so when a download is older, the saved newer settings are
		// still the ones applied.
		if (loadAfter) {
			LoadDifficulty(json);
		}
	}

	public void DisableAllPickers(){
		// Sets every picker image in the list back to white.
		for (int i = 0; i < difficultyPickScripts.Count; i++) {
			difficultyPickScripts[i].image.color = Color.white;
		}
	}

	public void PickDifficulty(int difficultyIndex) {
		// Out-of-range indices are ignored, leaving the current settings in place.
		if (difficultyIndex < 0 || difficultyIndex >= difficultyList.Length) {
			return;
		}

		gameplayScript.distanceDanger = difficultyList[difficultyIndex].distanceDanger;
		gameplayScript.durationMinBeforeSpawn = difficultyList[difficultyIndex].durationMinBeforeSpawn;
		gameplayScript.durationMaxBeforeSpawn = difficultyList[difficultyIndex].durationMaxBeforeSpawn;
		gameplayScript.decreaseDurationBeforeSpawn = difficultyList[difficultyIndex].decreaseDurationBeforeSpawn;
		gameplayScript.nbPeopleToBeSaved = difficultyList[difficultyIndex].nbPeopleToBeSaved;
		gameplayScript.nbPeopleCanBeSpawned = difficultyList[difficultyIndex].nbPeopleCanBeSpawned;
		gameplayScript.nbPeopleVisible = difficultyList[difficultyIndex].nbPeopleVisible;
		gameplayScript.minTimeScale = difficultyList[difficultyIndex].minTimeScale;
		gameplayScript.normalTimeScale = difficultyList[difficultyIndex].normalTimeScale;
		gameplayScript.increaseTimeScale = difficultyList[difficultyIndex].increaseTimeScale;

		// Arrays are assigned by reference, so the spawner shares the preset's arrays. Later
		// element writes by LoadDifficulty reach it without another pick.
		gameplayScript.modeDuration = difficultyList[difficultyIndex].modeDuration;
		gameplayScript.modeChance = difficultyList[difficultyIndex].modeChance;
		gameplayScript.modeReducingPercentage = difficultyList[difficultyIndex].modeReducingPercentage;

        peopleMovingScript.speed = difficultyList[difficultyIndex].speedStar;
        peopleMovingScript.speedWithPath = difficultyList[difficultyIndex].speedStarWithPath;
	}
}
