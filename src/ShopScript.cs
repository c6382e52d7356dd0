using System;
using System.Collections.Generic;
using UnityEngine;
using OnePF;

/// <summary>
/// The shop: its items, the entries showing them, the tabs, the totals and the store purchases.
/// </summary>
public class ShopScript : MonoBehaviour {
	[Serializable]
	public class ShopItem {
		public bool itemEnabled;
		public string itemName;
		public string itemTitleFr;
		public string itemTitleDefault;
		public int itemCost;
		public string itemType; // the tabName of its tab
		public string itemTypeCost; // "Coin", "Comet" or "Dollar"
		public string playerPrefName;
		public string itemSku = ""; // "" when not sold by the store
		public bool itemBuyOneTime;
		public Sprite itemSprite;
		public Sprite itemCostSprite;
	}

	public static ShopScript instance;
	public ShopItem[] shopItems;
	public ShopItemScript[] entries;
	public ScoreScript coinsScore;
	public ScoreScript cometsScore;
	public ShopTabButtonScript tabBonus;
	public ShopTabButtonScript tabComets;
	public ShopTabButtonScript tabCoins;
	public ShopTabButtonScript[] tabs;
	public bool _processingPayment;
	public Inventory shopInventory;

	void Awake () {
		instance = this;
	}

	void Start () {
		OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
		OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
		OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;

		List<string> skus = new List<string>();
		for (int i = 0; i < shopItems.Length; i++) {
			if (!String.IsNullOrEmpty(shopItems[i].itemSku)) {
				skus.Add(shopItems[i].itemSku);
			}
		}
		OpenIAB.queryInventory(skus.ToArray());

		SetEntries();
		TabClicked(tabs[0]);
	}

	// Each entry shows the next enabled item, in order.
	void SetEntries () {
		int e = 0;
		for (int i = 0; i < shopItems.Length && e < entries.Length; i++) {
			if (shopItems[i].itemEnabled) {
				entries[e].SetShopItem(shopItems[i]);
				e++;
			}
		}
	}

	public void RefreshShop () {
		SetEntries();

		// The comet total adds the four planets; the Pluto key is spelled "pluton".
		int comets = PlayerPrefs.GetInt("earth", 0) + PlayerPrefs.GetInt("pluton", 0)
			+ PlayerPrefs.GetInt("moon", 0) + PlayerPrefs.GetInt("mars", 0);
		cometsScore.Repool();
		cometsScore.SetString(comets.ToString());

		coinsScore.Repool();
		coinsScore.SetString(PlayerPrefs.GetInt("coins", 0).ToString());

		Load();
	}

	// Shows the tabs already visited. A tab is enabled only when hidden, since its OnEnable
	// calls Load again.
	public void Load () {
		for (int i = 0; i < tabs.Length; i++) {
			if (PlayerPrefs.GetInt("Shop" + tabs[i].tabName, 0) == 1 && !tabs[i].gameObject.activeSelf) {
				tabs[i].gameObject.SetActive(true);
			}
		}
	}

	public void Bought (ShopItem item) {
		PlayerPrefs.SetInt(item.playerPrefName, PlayerPrefs.GetInt(item.playerPrefName, 0) + 1);
		PlayerPrefs.Save();
		RefreshShop();
	}

	// Shows only the entries of the clicked tab.
	public void TabClicked (ShopTabButtonScript tab) {
		for (int i = 0; i < tabs.Length; i++) {
			if (tabs[i] != tab) {
				tabs[i].Inactive();
			}
		}
		tab.Active();

		for (int i = 0; i < entries.Length; i++) {
			ShopItem item = entries[i].shopItem;
			entries[i].gameObject.SetActive(item != null && item.itemType == tab.tabName);
		}
	}

	void OnQueryInventorySucceeded (Inventory inventory) {
		shopInventory = inventory;
	}

	// Only a payment this shop started grants the item of that SKU.
	void OnPurchaseSucceeded (Purchase purchase) {
		bool processing = _processingPayment;
		_processingPayment = false;
		if (!processing) {
			return;
		}
		for (int i = 0; i < shopItems.Length; i++) {
			if (shopItems[i].itemSku == purchase.Sku) {
				Bought(shopItems[i]);
				return;
			}
		}
	}

	void OnPurchaseFailed (int errorCode, string message) {
		_processingPayment = false;
		Debug.Log("Purchase failed: " + errorCode + " " + message);
	}
}
