/*
 * Swaps the tutorial hero's sprite between happy and sad. instance is set in Awake, and learning
 * is only stored here.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialScript : MonoBehaviour {
	public static TutorialScript instance;
	public bool learning;
	public Image heroImage;
	public Sprite happySprite;
	public Sprite sadSprite;

	void Awake () {
		instance = this;
	}

	public void Happy () {
		heroImage.sprite = happySprite;
	}

	public void Sad () {
		heroImage.sprite = sadSprite;
	}
}
