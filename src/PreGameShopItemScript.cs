/*
 * Links a pre-game shop button to the enabled ShopScript entry whose itemName matches
 * shopItemName, and opens the shop through PauseScript when the player can't afford that item.
 */
using UnityEngine;

public class PreGameShopItemScript : MonoBehaviour {

	public string shopItemName;
	public ShopItemScript shopItemScript;
	
	// If it's the same item as the listed on shopScript.shopItems
	void Start () {
		for(int i = 0; i < ShopScript.instance.shopItems.Length; i++ ){
			ShopScript.ShopItem shopItem = ShopScript.instance.shopItems[i];
			if(!shopItem.itemEnabled)
				continue;
			if(!shopItem.itemName.Equals(shopItemName))
				continue;
			shopItemScript.shopItem = shopItem;
		}
	}




	
	public void CheckEnoughComets () {

		int cost = shopItemScript.shopItem.itemCost;
		int level = PlayerPrefs.GetInt(shopItemScript.shopItem.playerPrefName,0);
		if(shopItemScript.shopItem.itemType.Equals("Bonus")){
			// Bonus items double in price for each owned level: a cost of 10 at level 3 becomes 10
			// * 2^3 = 80.
			cost *= (int)Mathf.Pow(2,level);	
		}


		bool enoughComets = shopItemScript.PlayerHaveEnoughToBuy(cost);
		
		if(enoughComets)
			return;
		PauseScript.instance.Shop();
	
	}
	void Update () {
	
	}
}
