/*
 * Refreshes the pre-game shop by re-applying the four planet items to their ShopItemScripts and
 * redrawing the comet and coin counters from PlayerPrefs. Awake sets the static instance before
 * Start runs the first refresh, and other code can call RefreshShop again later.
 */
using UnityEngine;

public class PreGameShopScript : MonoBehaviour {
	public static PreGameShopScript instance;
	public ScoreScript coinsScore;
	public ScoreScript cometsScore;
	public ShopItemScript itemEarth;
	public ShopItemScript itemMars;
	public ShopItemScript itemPluto;
	public ShopItemScript itemMoon;
	
	// Refresh the scripts and the values
	void Awake () {
		instance = this;
	}
	void Start () {
		RefreshShop();
	}


	public void RefreshShop(){
		itemEarth.SetShopItem(itemEarth.shopItem);
		itemMars.SetShopItem(itemMars.shopItem);
		itemPluto.SetShopItem(itemPluto.shopItem);
		itemMoon.SetShopItem(itemMoon.shopItem);
		

		int earth = PlayerPrefs.GetInt("earth",0);
		int pluto = PlayerPrefs.GetInt("pluton",0);
		int moon = PlayerPrefs.GetInt("moon",0);
		int mars = PlayerPrefs.GetInt("mars",0);
		
		
		// The comet total is the sum of the four planet counts, and each count is 0 when its key
		// is unset.
		int comets =  earth + pluto + moon + mars;
		
		cometsScore.Repool ();
		cometsScore.SetString(comets.ToString());
		
		int coins = PlayerPrefs.GetInt("coins",0);
		
		coinsScore.Repool ();
		coinsScore.SetString(coins.ToString());
	}


	void Update () {
	
	}
}
