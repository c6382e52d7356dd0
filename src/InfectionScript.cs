/*
 * Marks each person with an infection value that picks its material. When two people with
 * different values touch, both are knocked off their paths.
 */
using UnityEngine;

public class InfectionScript : MonoBehaviour {
	public float infectionTime;

	public Material infected;
	public Material healing;
	public Material healed;
	public Material blue;
	public float infection;
	public float percentGainedFromContact;


	public PeopleMovingScript peopleMovingScript;

	private bool haveNewInfectionValue;
	private float newInfectionValue;

	private Transform transformCached;
	private MeshRenderer meshRenderer;

	void Awake () {
		transformCached = GetComponent<Transform>();
		// Expects a parent that carries PeopleMovingScript, and throws if there is no parent.
		peopleMovingScript = transformCached.parent.GetComponent<PeopleMovingScript>();
		meshRenderer = GetComponent<MeshRenderer>();
	}

	public void Initialize(){
		// Values other than 0 to 3 leave the current material in place.
		if (infection == 0f) { meshRenderer.sharedMaterial = healed; }
		else if (infection == 1f) { meshRenderer.sharedMaterial = healing; }
		else if (infection == 2f) { meshRenderer.sharedMaterial = infected; }
		else if (infection == 3f) { meshRenderer.sharedMaterial = blue; }
	}

	void OnTriggerEnter(Collider other)
	{
		var otherInfection = other.gameObject.GetComponent<InfectionScript>();
		// Colliders without this component, or with an equal value, cause no reaction.
		if (otherInfection == null || otherInfection.infection == this.infection) {
			return;
		}

		var otherPeopleMovingScript = otherInfection.peopleMovingScript;
		otherPeopleMovingScript.ClearPath();
		// Both people drop their path and head off in a random straight, up or down direction.
		otherPeopleMovingScript.CreateRandomDirection(PeopleMovingScript.DirectionsAllowed.Straight | PeopleMovingScript.DirectionsAllowed.Up | PeopleMovingScript.DirectionsAllowed.Down);
		// If the player is drawing this person's path, the drawing is released and stopped.
		if (otherPeopleMovingScript == PathDrawingScript.instance.peopleMovingScript) {
			PathDrawingScript.instance.peopleMovingScript = null;
			otherPeopleMovingScript.StopDrawing();
		}
		// Marks the next waypoint as a first one, so any new path starts fresh.
		otherPeopleMovingScript.firstWaypoint = true;


		peopleMovingScript.ClearPath();
		peopleMovingScript.CreateRandomDirection(PeopleMovingScript.DirectionsAllowed.Straight | PeopleMovingScript.DirectionsAllowed.Up | PeopleMovingScript.DirectionsAllowed.Down);
		if (peopleMovingScript == PathDrawingScript.instance.peopleMovingScript) {
			PathDrawingScript.instance.peopleMovingScript = null;
			peopleMovingScript.StopDrawing();
		}
		peopleMovingScript.firstWaypoint = true;
        AudioManagerScript.instance.Collision();
	}
}
