using UnityEngine;

public class UIManagerScript : MonoBehaviour {
	public static UIManagerScript instance;
	public GameObject communityButton;

	// The community button is shown only when no recording or upload is going on.
	public bool showCommunity {
		get { return communityButton.activeSelf; }
		set { communityButton.SetActive(value); }
	}

	void Awake () {
		instance = this;
	}
}
