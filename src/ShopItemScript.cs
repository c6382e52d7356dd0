/*
 * Shows one shop entry and buys it, with the cost paid in coins, in comets split across four
 * planet balances kept in PlayerPrefs, or through an app-store purchase when the item has a SKU.
 * SetShopItem fills the texts and images, scales the price of Bonus items by how many are already
 * held, and tints the price when the player cannot afford it. PlayerHaveEnoughToBuy and Buy run
 * the same comet-splitting loop, one only to test whether it works and the other to deduct the
 * result, so the two copies must be changed together. Buy hands results back to
 * ShopScript.instance, through Bought or by opening a currency tab.
 */
using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemScript : MonoBehaviour
{
    public Text itemName;
    public Text itemCost;
    public Image itemImage;
    public Image itemCostImage;
    /// <summary>
    /// An empty string marks an item paid in game currency; any other value sends Buy and the
    /// affordability check down the store-purchase path instead.
    /// </summary>
    public String itemSku;
    public GameObject itemCountHolder;
    public ScoreScript itemCount;
    public ShopScript.ShopItem shopItem;
    public Color notEnoughColor;

    // Use this for initialization
    void Start()
    {
        // Overwrites whatever color was set in the Inspector each time Start runs.
        notEnoughColor = new Color(0.27058825f, 0.13333334f, 0.36470589f);
        // An item assigned before Start is laid out here; otherwise the shop calls SetShopItem
        // itself later.
        if(shopItem != null){
            SetShopItem(shopItem);
        }
    }
    // Update is called once per frame
    void Update ()
    {
	}

    /// <summary>
    /// Stores the item and lays out its entry; it is safe to call again after a purchase to refresh
    /// the price, the tint and the held count.
    /// </summary>
    public void SetShopItem(ShopScript.ShopItem newShopItem)
    {
        shopItem = newShopItem;
        if(Application.systemLanguage == SystemLanguage.French)
        {
            itemName.text = shopItem.itemTitleFr;
        }
        else
        {
            itemName.text = shopItem.itemTitleDefault;
        }

        // itemHold stays 0 when the item has no PlayerPrefs key, so such items show no count and
        // keep their base price.
        int cost = shopItem.itemCost;
        int itemHold = 0;
        if (shopItem.playerPrefName != null && !shopItem.playerPrefName.Equals(String.Empty))
        {
            itemHold = PlayerPrefs.GetInt(shopItem.playerPrefName, 0);
        }
        else { }

        // Each Bonus already owned doubles the price, for example a base of 100 with 3 held costs
        // 100 * 2^3 = 800; Buy repeats this so both agree.
        if(shopItem.itemType.Equals("Bonus"))
        {
            cost = cost * (int)Mathf.Pow(2, itemHold);
        }
        
        itemCost.text = cost.ToString();
        itemImage.sprite = shopItem.itemSprite;
        itemCostImage.sprite = shopItem.itemCostSprite;

        itemSku = shopItem.itemSku;

        // Store items show "N/A" until the inventory has loaded and returns a localized price
        // string for the SKU.
        if(!itemSku.Equals(String.Empty))
        {
            itemCost.text = "N/A";

            if(ShopScript.instance != null && ShopScript.instance.shopInventory != null)
            {
                var skuDetail = ShopScript.instance.shopInventory.GetSkuDetails(shopItem.itemSku);
                if(skuDetail != null)
                {
                    itemCost.text = skuDetail.Price;
                }
            }
        }
        else if (cost >= 10000 && cost < 1000000)
        {
            float t = cost / 1000f;
            itemCost.text = t.ToString() + "k";
        }
        else if (cost >= 1000000)
        {
            int t = cost / 1000000;
            itemCost.text = t.ToString() + "M";
        }


        // The tint uses the scaled cost computed above, not the base itemCost.
        if(PlayerHaveEnoughToBuy(cost))
        {
            itemCost.color = Color.white;
        }
        else
        {
            itemCost.color = notEnoughColor;
        }

        // The count badge is shown for any nonzero held count, but for a one-time item held once
        // the method returns before writing a number into it.
        itemCountHolder.SetActive(!(itemHold == 0));
        if (itemHold > 0)
        {
            if(itemHold == 1 && newShopItem.itemBuyOneTime)
            {
                return;
            }
            itemCount.Repool();
            itemCount.SetString(itemHold.ToString());
        }
    }

    /// <summary>
    /// Returns true for store items and Dollar items without checking anything, and false for an
    /// unrecognized cost type; Coin and Comet are checked against the saved balances.
    /// </summary>
    public bool PlayerHaveEnoughToBuy(int cost)
    {
        if (itemSku.Equals(String.Empty))
        {
            switch (shopItem.itemTypeCost)
            {
                case "Coin":
                    int coin = PlayerPrefs.GetInt("coins", 0);
                    return coin >= cost;
                // Comets can be paid from any mix of the four planet balances, so the cost is
                // spread as evenly as possible and each planet is capped at what it holds.
                case "Comet":
                    int cometEarth = 0;
                    int cometPluton = 0;
                    int cometMoon = 0;
                    int cometMars = 0;

                    // Saved balances per planet; the matching names in the list below are only
                    // labels for planets that can still take part of the cost.
                    int cometEarthGet = PlayerPrefs.GetInt("earth", 0);
                    int cometPlutonGet = PlayerPrefs.GetInt("pluton", 0);
                    int cometMoonGet = PlayerPrefs.GetInt("moon", 0);
                    int cometMarsGet = PlayerPrefs.GetInt("mars", 0);

                    List<String> availableCommets = new List<string>();
                    availableCommets.Add("earth");
                    availableCommets.Add("pluto");
                    availableCommets.Add("moon");
                    availableCommets.Add("mars");

                    int copyCost = cost;
                    int tempCost = 0;
                    int loopCount = 0;

                    // Each pass splits what is still unpaid across the planets left in the list
                    // and stops when the cost is covered, when every planet is used up, or after
                    // 100 passes.
                    while (cost > cometEarth + cometPluton + cometMoon + cometMars && availableCommets.Count > 0 && loopCount < 100)
                    {
                        loopCount += 1;
                        copyCost = cost - tempCost;
                        int remainingType = availableCommets.Count;

                        if (availableCommets.Contains("earth"))
                        {
                            // A remainder rounds the share up by one and takes one off copyCost,
                            // so later planets in the same pass split a little less.
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            // A planet that reaches or passes its balance is dropped from later
                            // passes, and its total is capped at that balance.
                            if (cometEarth + toDistribute >= cometEarthGet)
                            {
                                availableCommets.Remove("earth");
                            }
                            cometEarth = Mathf.Min(cometEarth + toDistribute, cometEarthGet);
                        }

                        if (availableCommets.Contains("pluto"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometPluton + toDistribute >= cometPlutonGet)
                            {
                                availableCommets.Remove("pluto");
                            }
                            cometPluton = Mathf.Min(cometPluton + toDistribute, cometPlutonGet);
                        }

                        if (availableCommets.Contains("moon"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometMoon + toDistribute >= cometMoonGet)
                            {
                                availableCommets.Remove("moon");
                            }
                            cometMoon = Mathf.Min(cometMoon + toDistribute, cometMoonGet);
                        }

                        if (availableCommets.Contains("mars"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometMars + toDistribute >= cometMarsGet)
                            {
                                availableCommets.Remove("mars");
                            }
                            cometMars = Mathf.Min(cometMars + toDistribute, cometMarsGet);
                        }

                        // Worked example, cost 10 with earth 5, pluton 1, moon 10 and mars 10.
                        // Pass one splits 10 over four as 3, 3 capped to 1, 2 and 2, making 8, and
                        // pluto is dropped. Pass two splits the remaining 2 over three as 1, 1 and
                        // 0, so the totals become 4, 1, 3 and 2, which sum to 10.
                        tempCost = cometEarth + cometPluton + cometMoon + cometMars;
                    }

                    // Reaching the pass limit saves the player name, the item key and the four
                    // balances as a BugShopResolution object through Parse; SaveAsync is not
                    // awaited.
                    if (loopCount == 100)
                    {
                        var c = new ParseObject("BugShopResolution");
                        c["player"] = ParseUser.CurrentUser.Username;
                        c["name"] = shopItem.playerPrefName;
                        c["earth"] = cometEarthGet;
                        c["pluton"] = cometPlutonGet;
                        c["moon"] = cometMoonGet;
                        c["mars"] = cometMarsGet;
                        c.SaveAsync();
                    }

                    // Only an exact match counts as affordable: if clamping leaves the sum short
                    // of the cost, the answer is false.
                    return cost == cometEarth + cometPluton + cometMoon + cometMars;

                case "Dollar":
                    return true;
                default:
                    break;
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recomputes the scaled cost itself instead of trusting the displayed text, then spends
    /// currency or starts a store purchase.
    /// </summary>
    public void Buy()
    {
        int cost = shopItem.itemCost;
        if (shopItem.itemType.Equals("Bonus"))
        {
            int itemHold = PlayerPrefs.GetInt(shopItem.playerPrefName, 0);
            cost = cost * (int)Mathf.Pow(2, itemHold);
        }

        // Items with a SKU skip every balance check and go straight to the store branch at the
        // end.
        if (itemSku.Equals(String.Empty))
        {

            switch (shopItem.itemTypeCost)
            {
                case "Coin":
                    int coin = PlayerPrefs.GetInt("coins", 0);

                    // A successful purchase saves the new coin total before
                    // ShopScript.instance.Bought runs.
                    if (coin >= cost)
                    {
                        coin -= cost;
                        PlayerPrefs.SetInt("coins", coin);
                        PlayerPrefs.Save();
                
                        ShopScript.instance.Bought(shopItem);
                    }
                    else
                    {
                        // When coins run short, the three currency tab flags are saved as 1, the
                        // tabs are shown, and the coins tab is opened so the player can top up.
                        Debug.Log("not enough coins");
                        PlayerPrefs.SetInt("ShopBonus", 1);
                        PlayerPrefs.SetInt("ShopComets", 1);
                        PlayerPrefs.SetInt("ShopCoins", 1);
                        PlayerPrefs.Save();
                        ShopScript.instance.tabBonus.gameObject.SetActive(true);
                        ShopScript.instance.tabComets.gameObject.SetActive(true);
                        ShopScript.instance.tabCoins.gameObject.SetActive(true);
                        ShopScript.instance.TabClicked(ShopScript.instance.tabCoins);
                    }
                    break;
                case "Comet":
                    // Same splitting loop as in PlayerHaveEnoughToBuy; here the per-planet totals
                    // it produces are what actually gets deducted.
                    int cometEarth = 0;
                    int cometPluton = 0;
                    int cometMoon = 0;
                    int cometMars = 0;

                    int cometEarthGet = PlayerPrefs.GetInt("earth", 0);
                    int cometPlutonGet = PlayerPrefs.GetInt("pluton", 0);
                    int cometMoonGet = PlayerPrefs.GetInt("moon", 0);
                    int cometMarsGet = PlayerPrefs.GetInt("mars", 0);

                    List<String> availableCommets = new List<string>();
                    availableCommets.Add("earth");
                    availableCommets.Add("pluto");
                    availableCommets.Add("moon");
                    availableCommets.Add("mars");

                    int copyCost = cost;
                    int tempCost = 0;
                    int loopCount = 0;
                    
                    while (cost > cometEarth + cometPluton + cometMoon + cometMars && availableCommets.Count > 0 && loopCount < 100)
                    {
                        loopCount += 1;
                        copyCost = cost - tempCost;
                        int remainingType = availableCommets.Count;

                        if (availableCommets.Contains("earth"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometEarth + toDistribute >= cometEarthGet)
                            {
                                availableCommets.Remove("earth");
                            }
                            cometEarth = Mathf.Min(cometEarth + toDistribute, cometEarthGet);
                        }

                        if (availableCommets.Contains("pluto"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometPluton + toDistribute >= cometPlutonGet)
                            {
                                availableCommets.Remove("pluto");
                            }
                            cometPluton = Mathf.Min(cometPluton + toDistribute, cometPlutonGet);
                        }

                        if (availableCommets.Contains("moon"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometMoon + toDistribute >= cometMoonGet)
                            {
                                availableCommets.Remove("moon");
                            }
                            cometMoon = Mathf.Min(cometMoon + toDistribute, cometMoonGet);
                        }

                        if (availableCommets.Contains("mars"))
                        {
                            int toDistribute = copyCost / remainingType;
                            if (toDistribute != ((float)copyCost / remainingType))
                            {
                                toDistribute += 1;
                                copyCost -= 1;
                            }

                            if (cometMars + toDistribute >= cometMarsGet)
                            {
                                availableCommets.Remove("mars");
                            }
                            cometMars = Mathf.Min(cometMars + toDistribute, cometMarsGet);
                        }

                        tempCost = cometEarth + cometPluton + cometMoon + cometMars;
                    }

                    if (loopCount == 100)
                    {
                        var c = new ParseObject("BugShopResolution");
                        c["player"] = ParseUser.CurrentUser.Username;
                        c["name"] = shopItem.playerPrefName;
                        c["earth"] = cometEarthGet;
                        c["pluton"] = cometPlutonGet;
                        c["moon"] = cometMoonGet;
                        c["mars"] = cometMarsGet;
                        c.SaveAsync();
                    }
                    
                    // A split that does not match the cost exactly is treated as too few comets:
                    // the bonus and comets tabs are unlocked and the comets tab is opened.
                    if (cost != cometEarth + cometPluton + cometMoon + cometMars)
                    {
                        PlayerPrefs.SetInt("ShopBonus", 1);
                        PlayerPrefs.SetInt("ShopComets", 1);
                        PlayerPrefs.Save();
                        ShopScript.instance.tabBonus.gameObject.SetActive(true);
                        ShopScript.instance.tabComets.gameObject.SetActive(true);
                        ShopScript.instance.TabClicked(ShopScript.instance.tabComets);
                    }
                    else
                        {
                        // Each planet loses exactly its share from the split; the clamping in the
                        // loop keeps every result at zero or above.
                        PlayerPrefs.SetInt("earth", cometEarthGet - cometEarth);
                        PlayerPrefs.SetInt("pluton", cometPlutonGet - cometPluton);
                        PlayerPrefs.SetInt("moon", cometMoonGet - cometMoon);
                        PlayerPrefs.SetInt("mars", cometMarsGet - cometMars);
                        PlayerPrefs.Save();

                        ShopScript.instance.Bought(shopItem);
                    }
                    break;
                case "Dollar":
                    // Dollar items are expected to carry a SKU, so reaching this branch buys
                    // nothing and only logs.
                    Debug.Log("Should have a sku : " + shopItem.itemName);
                    break;
                default:
                    break;
            }
        }
        else
        {
            // The flag is set before the purchase request, so ShopScript can tell that a store
            // payment is in progress when the result comes back.
            ShopScript.instance._processingPayment = true;

            OnePF.OpenIAB.purchaseProduct(itemSku, String.Empty);

            // The same click event, with the item name and SKU, is sent to both Mixpanel and Unity
            // Analytics; it records the attempt, not whether the purchase succeeded.
            string eventName = "item_buy_click";
            Dictionary<string, object> eventProperties = new Dictionary<string, object>();
            eventProperties.Add("name", shopItem.itemName);
            eventProperties.Add("sku", shopItem.itemSku);
            Mixpanel.SendEvent(eventName, eventProperties);
            
            String analyticsTitle = "item_buy_click";
            Dictionary<string, object> analyticsData = new Dictionary<string, object>();
            analyticsData.Add("name", shopItem.itemName);
            analyticsData.Add("sku", shopItem.itemSku);
            UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(analyticsTitle, analyticsData);

        }

    }
}
