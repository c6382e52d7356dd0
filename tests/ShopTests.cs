/*
 * Exercises the shop and pre-game shop through clicks and PlayerPrefs. Comets stored per planet
 * buy bonuses whose cost doubles per level, coins buy comets, and store purchases go through
 * OpenIAB. Short funds open the matching tab instead of buying. Costs are shown shortened and
 * coloured by whether the player can pay.
 */
using System.Linq;
using OnePF;
using UnityEngine;
using Xunit;

public class ShopTests : GameTest
{
	/// <summary>
	/// Looks up a UI text by name; First throws if none matches.
	/// </summary>
	static string Text(string name) { return Scene.texts.First(t => t.name == name).text; }
	static ShopItemScript Entry(string name) { return Shop.entries.First(e => e.name == name); }

	/// <summary>
	/// Waits for home to take input, opens the shop and waits until the shop takes input.
	/// </summary>
	void OpenShop()
	{
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("shop");
		Until(() => TakesInput(Pause.shopCanvasGroup));
	}

	[Fact]
	public void J13_ShopOpensFromHomeShowsEachEntryAndReturns()
	{
		Start(() => { PlayerPrefs.SetInt("powerearth", 2); PlayerPrefs.SetInt("earth", 30); });
		OpenShop();
		Assert.Same(Pause.startCanvasGroup, Pause.canvasShopOrigin);
		Assert.False(Pause.startCanvasGroup.gameObject.activeSelf);
		Assert.Equal("Earth bonus", Text("bonusEarth.title"));
		// A base cost of 5 doubled twice for power level 2 gives 20; with 30 Earth comets it shows
		// in white.
		Assert.Equal("20", Text("bonusEarth.cost"));
		Assert.Equal("2", Host.Digits(Entry("bonusEarth").itemCount));
		Assert.False(Entry("bonusPluto").itemCountHolder.activeSelf);
		Assert.Equal(Color.white, Entry("bonusEarth").itemCost.color);
		// With no coins the comet entry shows its cost in the not-enough colour.
		Assert.Equal(Entry("cometEarth").notEnoughColor, Entry("cometEarth").itemCost.color);
		Assert.Equal("25k", Text("cometPack.cost"));
		Assert.Equal("N/A", Text("coins.cost"));
		Assert.Equal("30", Host.Digits(Shop.cometsScore));
		Assert.True(Entry("bonusEarth").gameObject.activeSelf);
		Assert.False(Entry("cometEarth").gameObject.activeSelf);
		Click("back");
		Until(() => TakesInput(Pause.startCanvasGroup));
		Assert.False(Pause.shopCanvasGroup.gameObject.activeSelf);
		Assert.Contains("mixpanel: view_presented {view_name: Home}", ServiceLog.lines.Skip(2));
	}

	[Fact]
	public void J13_ShopOpenedFromTheEndScreenReturnsThere()
	{
		Start(() => FastPlanets(0));
		Play();
		LoseRound();
		Click("shop");
		Until(() => TakesInput(Pause.shopCanvasGroup));
		Click("back");
		Until(() => TakesInput(Pause.endCanvasGroup));
	}

	[Fact]
	public void J14_TooFewCoinsUnlockTheTabsAndEnoughCoinsBuy()
	{
		Start();
		OpenShop();
		Assert.All(Shop.tabs, t => Assert.False(t.gameObject.activeSelf));
		// Buying a bonus without comets buys nothing and reveals the comets tab.
		Click("bonusEarth");
		Assert.True(Shop.tabComets.gameObject.activeSelf);
		Click("cometEarth");
		// Buying a comet without coins sets the ShopCoins and ShopBonus flags and switches to the
		// coins tab.
		Assert.Equal(1, PlayerPrefs.GetInt("ShopCoins"));
		Assert.Equal(1, PlayerPrefs.GetInt("ShopBonus"));
		Assert.True(Shop.tabCoins.gameObject.activeSelf);
		Assert.True(Entry("coins").gameObject.activeSelf);
		Assert.False(Entry("cometEarth").gameObject.activeSelf);
		PlayerPrefs.SetInt("coins", 60);
		Click("tabComets");
		Click("cometEarth");
		// With 60 coins one Earth comet costs 50, leaving 10 coins and 1 comet, and both scores
		// refresh.
		Assert.Equal(10, PlayerPrefs.GetInt("coins"));
		Assert.Equal(1, PlayerPrefs.GetInt("earth"));
		Assert.Equal("10", Host.Digits(Shop.coinsScore));
		Assert.Equal("1", Host.Digits(Shop.cometsScore));
	}

	[Fact]
	public void J15_CometsAreSpreadOverThePlanetsAndTooFewOpenTheCometsTab()
	{
		Start(() => { foreach (string p in new[] { "earth", "pluton", "moon", "mars" }) PlayerPrefs.SetInt(p, 2); });
		OpenShop();
		Click("bonusEarth");
		// Eight comets, two per planet: the Earth bonus at cost 5 takes 2, 1, 1 and 1, leaving 3,
		// and the next Earth level costs 10.
		Assert.Equal(new[] { 0, 1, 1, 1 }, new[] { "earth", "pluton", "moon", "mars" }.Select(p => PlayerPrefs.GetInt(p)));
		Assert.Equal(1, PlayerPrefs.GetInt("powerearth"));
		Assert.Equal("10", Text("bonusEarth.cost"));
		Click("bonusMars");
		// The Mars bonus also costs 5, but only 3 comets remain, so nothing is bought and the
		// comets tab opens.
		Assert.Equal(0, PlayerPrefs.GetInt("powermars"));
		Assert.Equal(3, new[] { "earth", "pluton", "moon", "mars" }.Sum(p => PlayerPrefs.GetInt(p)));
		Assert.Same(Shop.tabComets.activeSprite, Shop.tabComets.image.sprite);
		Assert.True(Entry("cometEarth").gameObject.activeSelf);
	}

	[Fact]
	public void J16_AStorePurchaseIsAskedAndAnsweredUnpaid()
	{
		// With ShopCoins already set, the coins tab is shown and the comets tab hidden from the
		// first opening.
		Start(() => PlayerPrefs.SetInt("ShopCoins", 1));
		OpenShop();
		Click("back");
		OpenShop();
		Assert.True(Shop.tabCoins.gameObject.activeSelf);
		Assert.False(Shop.tabComets.gameObject.activeSelf);
		Click("tabCoins");
		Click("coins");
		Assert.Contains("mixpanel: item_buy_click {name: coins, sku: coins_pack}", ServiceLog.lines);
		// An unpaid store answer leaves no payment in progress and adds no coins.
		Assert.False(Shop._processingPayment);
		Assert.Equal(0, PlayerPrefs.GetInt("coins"));
		// Marks the next purchase as paid, so the second click credits one coin.
		OpenIAB.PayNextPurchaseForTest();
		Click("coins");
		Assert.Equal(1, PlayerPrefs.GetInt("coins"));
	}

	[Fact]
	public void J17_PreGameShopShowsTheBonusesAndTotalsAndOpensTheShopWhenShort()
	{
		// Once tutorialSeen is set, play leads to the pre-game screen with its comet and coin
		// totals.
		Start(() => { PlayerPrefs.SetInt("tutorialSeen", 1); PlayerPrefs.SetInt("earth", 3); PlayerPrefs.SetInt("coins", 7); });
		Until(() => TakesInput(Pause.startCanvasGroup));
		Click("play");
		Until(() => TakesInput(Pause.preGameCanvasGroup));
		Assert.Equal("3", Host.Digits(PreGameShopScript.instance.cometsScore));
		Assert.Equal("7", Host.Digits(PreGameShopScript.instance.coinsScore));
		Assert.Equal("Moon bonus", Text("moon.title"));
		Assert.Same(Shop.shopItems[3], PreGameShopScript.instance.itemMoon.shopItem);
		// Three Earth comets are too few for the Earth bonus, so clicking it opens the shop from
		// the pre-game screen and keeps the comets.
		Click("earth");
		Until(() => TakesInput(Pause.shopCanvasGroup));
		Assert.Same(Pause.preGameCanvasGroup, Pause.canvasShopOrigin);
		Assert.Equal(3, PlayerPrefs.GetInt("earth"));
		Click("back");
		Until(() => TakesInput(Pause.preGameCanvasGroup));
	}

	[Fact]
	public void CometSpreadTakesTheRoundedUpShareFirstAndMovesOnFromAnEmptyPlanet()
	{
		Start();
		Host.Frames(1);
		ShopItemScript bonus = PreGameShopScript.instance.itemEarth;
		string[] planets = { "earth", "pluton", "moon", "mars" };
		// Power level 0 and cost 10 hold for each case, so 10 comets must be taken from the four
		// planets.
		bonus.shopItem.itemCost = 10;
		int[][] cases = { new[] { 5, 5, 5, 5 }, new[] { 1, 5, 5, 5 }, new[] { 1, 1, 1, 1 } };
		// Comets left after each case: from 5 each, the 10 are taken as 3, 3, 2 and 2; with only 4
		// comets in all, Buy takes none and the level stays 0.
		int[][] left = { new[] { 2, 2, 3, 3 }, new[] { 0, 1, 2, 3 }, new[] { 1, 1, 1, 1 } };
		for (int i = 0; i < cases.Length; i++) {
			PlayerPrefs.SetInt("powerearth", 0);
			for (int p = 0; p < 4; p++) PlayerPrefs.SetInt(planets[p], cases[i][p]);
			Assert.Equal(i < 2, bonus.PlayerHaveEnoughToBuy(10));
			bonus.Buy();
			Assert.Equal(left[i], planets.Select(p => PlayerPrefs.GetInt(p)));
			Assert.Equal(i < 2 ? 1 : 0, PlayerPrefs.GetInt("powerearth"));
		}
	}

	[Fact]
	public void BonusCostDoublesPerLevelAndLargeCostsAreShortened()
	{
		Start();
		Host.Frames(1);
		ShopItemScript bonus = Entry("bonusEarth");
		PlayerPrefs.SetInt("powerearth", 3);
		int[] costs = { 5, 2000, 200000 };
		// At level 3 each cost is multiplied by 8: 40 stays whole, 16000 shows as 16k and 1600000
		// as 1M, all in the not-enough colour with no funds.
		string[] shown = { "40", "16k", "1M" };
		for (int i = 0; i < costs.Length; i++) {
			bonus.shopItem.itemCost = costs[i];
			Shop.RefreshShop();
			Assert.Equal(shown[i], bonus.itemCost.text);
			Assert.Equal(bonus.notEnoughColor, bonus.itemCost.color);
		}
		PlayerPrefs.SetInt("coins", 16000);
		Entry("cometPack").shopItem.itemCost = 16000;
		Shop.RefreshShop();
		// Holding exactly the cost, 16000 coins, counts as enough and turns the cost white.
		Assert.Equal(Color.white, Entry("cometPack").itemCost.color);
	}
}
