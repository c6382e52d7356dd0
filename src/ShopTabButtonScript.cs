/*
 * Swaps a tab's image between two sprites and, on each enable after Start, stores a flag under
 * "Shop" plus tabName in PlayerPrefs, then has ShopScript reload.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopTabButtonScript : MonoBehaviour {
	public Sprite activeSprite;
	public Sprite inactiveSprite;
	public string tabName;
	public Image image;
	public bool started = false;
	// Use this for initialization
	void Start () {
		image.sprite = inactiveSprite;
		gameObject.SetActive (false);
		// Set only after hiding, so the OnDisable that hiding triggers returns early.
		started = true;
	}
	
	public void Active()
	{
		image.sprite = activeSprite;
	}
	public void Inactive() {
		image.sprite = inactiveSprite;
	}
	protected void OnEnable(){
		if (!started)
			return;
		PlayerPrefs.SetInt ("Shop" + tabName, 1);
		PlayerPrefs.Save ();
		if (ShopScript.instance != null) {
			ShopScript.instance.Load();
		}
	}
	protected void OnDisable(){
		if (!started)
			return;
	}
}
