/*
 * Shows the reward particles only while the canvas group is interactable, toggling the holder just
 * when that flag differs from the last state seen.
 */
using UnityEngine;

public class RewardScript : MonoBehaviour {

	public CanvasGroup canvasGroup;
	public GameObject rewardParticlesHolder;
	private bool oldState;

	void Start () {
		oldState = false;
		rewardParticlesHolder.SetActive(false);
	}

	// Enables if canvas is interactible
	void Update () {
		if(canvasGroup.interactable == oldState)
			return;

		rewardParticlesHolder.SetActive( canvasGroup.interactable);
		oldState = canvasGroup.interactable;
	}

}
