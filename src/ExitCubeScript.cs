/*
 * An exit that receives people. A person whose infection value matches goodInfectionValue is sent
 * into orbit and counted as saved, and each save is persisted per planetName. Any other value
 * kills the exit: effects play, orbiting people are pooled, and then either the round ends or the
 * tutorial reacts. A stored power count lets Power pull every matching person into orbit at once.
 * Initialize must run before Growth does anything. After death, Update shrinks the exit to nothing
 * over dyingDuration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ExitCubeScript : MonoBehaviour {
	public static int globalNbSaved;

	public int nbSaved;
	public float goodInfectionValue;
	public float dyingDuration;
	public ParticleSystem[] particleSystemsCached;

	public Transform transformExit;
	public Transform transformCached;
	public Transform orbitTransform;
	public bool dead;
	public string planetName;
	public PowerAnimScript powerAnimScript;
	public GameObject powerStar;

	public int nbPower;
	public string powerPlayerPref;
	private bool powerVisible;

	private float sqrDistanceDanger;

	private List<InfectionScript> listInfectionScript;

	private bool spikes;
	private float currentDyingDuration;

	static private int nbWrongDots;
	private int lastNbWrongDots;
	private Vector3 exitScale;
	private static DG.Tweening.Tweener timeTween;

	private bool initialized;

	void Awake() {
		// The chained assignment resets both the shared static counter and this instance's copy.
		nbWrongDots = 
		lastNbWrongDots = 0;

		exitScale = transformExit.localScale;
		// Hidden until activated elsewhere.
		gameObject.SetActive(false);
	}

	void Start()
	{
		// Detaches the star into world space, keeping its position, so it no longer follows this
		// object's transform.
		powerStar.transform.SetParent(null, true);
		if (SpawnPeopleScript.instance) 
		{
			listInfectionScript = SpawnPeopleScript.instance.infections;
			sqrDistanceDanger = SpawnPeopleScript.instance.distanceDanger * SpawnPeopleScript.instance.distanceDanger;
		}
	}

	public void Initialize() {
		dead = false;
		CheckForPowers();
		currentDyingDuration = 0f;
		transformExit.localScale = exitScale;
		initialized = true;
	}

	public void CheckForPowers(){
		// Reads the stored power count, defaulting to 0, and shows the power animation only when
		// some remain.
		nbPower = PlayerPrefs.GetInt(powerPlayerPref, 0);
		powerAnimScript.SetVisible(nbPower > 0);
		powerAnimScript.gameObject.SetActive(true);
	}

	void Update()
	{
		
		if (dead) {
			powerAnimScript.gameObject.SetActive(false);
			currentDyingDuration += Time.deltaTime;
			// This branch also covers a dyingDuration of 0, so the division below never divides by
			// zero.
			if (currentDyingDuration >= dyingDuration) {
				transformExit.localScale = Vector3.zero;
				return;
			}
			// Shrinks linearly. With dyingDuration 2 and 0.5 s elapsed, the scale is exitScale *
			// 1.5 / 2, which is 75%.
			transformExit.localScale = exitScale * (dyingDuration - currentDyingDuration) / dyingDuration;
			return;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		var infection = other.gameObject.GetComponent<InfectionScript>();
		if (infection == null) {
			return;
		}
		var peopleMovingScript = infection.peopleMovingScript;
		// People whose path is still being drawn are ignored.
		if (peopleMovingScript == null || peopleMovingScript.drawingPath) {
			return;
		}
		peopleMovingScript.ClearPath();
		// Uses exact float equality, so the values must match exactly.
		if (infection.infection != goodInfectionValue) {
			StartCoroutine(End());
		} else {
			peopleMovingScript.Orbit(orbitTransform);
			Saved(other.gameObject.transform.parent.gameObject);
			globalNbSaved++;
			nbSaved++;

			// Increments this planet's persistent saved count, starting from 0.
			var current = PlayerPrefs.GetInt(planetName, 0);
			current++;
			PlayerPrefs.SetInt(planetName, current);
			PlayerPrefs.Save();
		}
	}

	void Saved(GameObject dot)
	{
		SpawnPeopleScript.instance.Died(dot);
	}

	public void Power(){
		// Does nothing when no powers remain. The decremented count is saved at once, and the
		// animation is set to disable itself after the last use.
		if (nbPower == 0) {
			return;
		}
		nbPower--;
		PlayerPrefs.SetInt(powerPlayerPref, nbPower);
		PlayerPrefs.Save();
		powerAnimScript.SetActive(true);
		powerAnimScript.disableAfterActive = nbPower == 0;

		IList<InfectionScript> peoples = SpawnPeopleScript.instance.infections;
		for (int i = 0; i < peoples.Count; i++) {
			if (peoples[i].infection == goodInfectionValue) {
				peoples[i].peopleMovingScript.Orbit(transformCached);
			}
		}
	}

	IEnumerator End() {
		// Guards against replaying the effects when a second wrong person arrives after death.
		if (dead) {
			yield break;
		}
		dead = true;
		for (int i = 0; i < particleSystemsCached.Length; i++) {
			particleSystemsCached[i].Play();
		}
		AudioManagerScript.instance.Boom();
		// Runs once per child present at the start, each time taking the first child and pooling
		// it along with its person, if it has one.
		for (int i = orbitTransform.childCount - 1; i >= 0; i--) {
			var orbit = orbitTransform.GetChild(0);
			if (orbit == null) {
				continue;
			}

			if (orbit.childCount == 0) {
				ObjectPool.instance.PoolObject(orbit.gameObject);
				continue;
			}
			var people = orbit.GetChild(0);
			if (people == null) {
				ObjectPool.instance.PoolObject(orbit.gameObject);
				continue;
			}

			ObjectPool.instance.PoolObject(people.gameObject);
			ObjectPool.instance.PoolObject(orbit.gameObject);
			
		}
		// Ends the round unless a tutorial is in learning mode, in which case only its sad
		// reaction plays.
		if (TutorialScript.instance == null || !TutorialScript.instance.learning) {
			StartCoroutine(SpawnPeopleScript.instance.End());
		} else {
			TutorialScript.instance.Sad();
			yield return null;
		}
	}

	public void Growth() {
		if (dead || !initialized) {
			return; 
		}
		// Pops the object from zero back to its current scale over half a second.
		var oldScale = transformCached.localScale;
		transformCached.localScale = Vector3.zero;
		transformCached.DOScale(oldScale, 0.5f);
	}

}
