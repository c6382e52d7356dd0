/*
 * A singleton that plays the two scene-assigned sounds; instance is set only once Awake has run.
 */
using UnityEngine;

public class AudioManagerScript : MonoBehaviour {
	public static AudioManagerScript instance;
	public AudioSource collisionSound;
	public AudioSource boomSound;

	void Awake () {
		instance = this;
	}

	public void Collision () {
		collisionSound.Play();
	}

	public void Boom () {
		boomSound.Play();
	}
}
