/*
 * Drives the coin shop menu through host key and frame commands against a scene built from JSON.
 * One test checks that a purchase the store does not approve shows FAILED, keeps the shop open
 * while the answer is pending and leaves the coins unchanged. Another checks that an approved
 * purchase adds the pack's 500 coins and logs a coins_shop event on the server. The last checks
 * that offer-wall points turn into coins on resume only after the free offer has been opened.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CoinShopTests : GameTest
{
	/// <summary>
	/// Builds one button object with an mUIButton named after the object and a but_text child whose
	/// TextMesh starts with the given text; the leading comma lets calls be chained straight after
	/// the preceding element.
	/// </summary>
	static string B(string name, string action, string text) { return ",{'name':'" + name + "','components':[{'type':'mUIButton','but_name':'" + name + "','but_action':'" + action + "'}],'children':[{'name':'but_text','components':[{'type':'TextMesh','text':'" + text + "'}]}]}"; }

	/// <summary>
	/// Only shop_pack1 has a productPerkList entry, so shop_pack9 keeps its "keep" label and starts
	/// no purchase. The single quotes are turned into double quotes once, on the finished string,
	/// so the JSON can be written without escapes.
	/// </summary>
	static readonly string Shop = ("[{'name':'MainMenu','components':[{'type':'MainMenu'}],'children':[{'name':'Menu.CoinShop','active':false,"
		+ "'components':[{'type':'MenuPanelCoinShop','productPerkList':[{'productName':'shop_pack1','productID':'coins_pack_1','productPerk':'perk_coins_pack1'}]}],'children':["
		+ "{'name':'advice_ads_lbl'},{'name':'processing_bar','components':[{'type':'SpriteRenderer'}],'children':[{'name':'processing_txt','components':[{'type':'TextMesh'}]},{'name':'coin_icon_lt'},{'name':'coin_icon_rt'}]}"
		+ B("shop_pack1", "CoinShopBuy_click", "?") + B("shop_pack9", "CoinShopBuy_click", "keep") + B("shop_free", "CoinShopFree_click", "free") + B("shop_ok", "CoinShopAccept_click", "ok")
		+ "]}]},{'name':'cam','tag':'MainCamera','position':{'z':-10},'components':[{'type':'Camera'}]}]").Replace('\'', '"');

	Transform shop;
	/// <summary>
	/// Looked up on every use, so assertions always read the bar's current state.
	/// </summary>
	Transform Bar { get { return shop.FindChild("processing_bar"); } }
	string Text(string path) { return shop.FindChild(path).GetComponent<TextMesh>().text; }

	void Open()
	{
		shop = Scene(Shop).transform.FindChild("Menu.CoinShop");
		MainMenu.GoToMenu("Menu.CoinShop", false);
	}

	/// <summary>
	/// Counts logged coins_shop events whose parameters mention the product, holding the shared
	/// server lock while reading the log.
	/// </summary>
	static int Events(string product) { lock (server) return server.eventLog.Count(e => e["eventID"] == "coins_shop" && e["parameters"].Contains(product)); }

	[Fact]
	public void UnpaidPurchaseShowsFailedThenFreesInput()
	{
		Open();
		int coins = GameManager.game_user.coins;
		Assert.True(shop.FindChild("advice_ads_lbl").gameObject.activeSelf);
		Assert.False(Bar.gameObject.activeSelf);
		// The priced pack's placeholder "?" has been replaced by its price when the shop opens.
		Assert.Equal("$0.99", Text("shop_pack1/but_text"));
		Assert.Equal("keep", Text("shop_pack9/but_text"));
		Host.Command("key shop_pack9");
		Assert.False(Bar.gameObject.activeSelf);
		Host.Command("key shop_pack1");
		Assert.Equal("Processing", Text("processing_bar/processing_txt"));
		Host.Command("key shop_ok"); // blocked while the store answers
		// With approvePurchases not set by this test, the answer that arrives within this frame is
		// a failure.
		Host.Frames(1);
		Assert.True(MainMenu.IsMenuOpen("Menu.CoinShop"));
		Assert.Equal("FAILED", Text("processing_bar/processing_txt"));
		Assert.Equal(Color.red, Bar.GetComponent<SpriteRenderer>().color);
		Assert.False(shop.FindChild("processing_bar/coin_icon_lt").gameObject.activeSelf);
		// The failure bar is still up 41 frames after FAILED appears and gone 5 frames later; only
		// then does ok close the shop.
		Host.Frames(40);
		Assert.True(Bar.gameObject.activeSelf);
		Host.Frames(5);
		Assert.False(Bar.gameObject.activeSelf);
		Host.Command("key shop_ok");
		Host.Frames(1);
		Assert.False(MainMenu.IsMenuOpen("Menu.CoinShop"));
		Assert.Equal(coins, GameManager.game_user.coins);
	}

	[Fact]
	public void ApprovedPurchaseGivesThePacksCoins()
	{
		Open();
		// The count taken before buying lets the later wait pass only on a new event, whatever
		// earlier tests logged.
		int coins = GameManager.game_user.coins, before = Events("shop_pack1");
		MarketPlace.approvePurchases = true;
		Host.Command("key shop_pack1");
		Host.Frames(2);
		Assert.Equal("SUCCESS", Text("processing_bar/processing_txt"));
		Assert.Equal(Color.green, Bar.GetComponent<SpriteRenderer>().color);
		Assert.Equal(coins + 500, GameManager.game_user.coins);
		Assert.True(GameManager.game_user.money_buy_done);
		// Polls instead of asserting at once, since the event reaches the server log some time
		// after the purchase.
		WaitFor(() => Events("shop_pack1") > before);
	}

	[Fact]
	public void OfferWallPointsBecomeCoinsOnResume()
	{
		Open();
		int coins = GameManager.game_user.coins;
		// Points awarded before the offer wall is opened are not credited by the first pause and
		// resume.
		TapjoyPlugin.AwardTapPoints(30);
		Host.Command("pause");
		Host.Command("resume");
		Assert.Equal(coins, GameManager.game_user.coins); // no offer wall shown yet
		Host.Command("key shop_free");
		Host.Command("pause");
		Host.Command("resume");
		Assert.Equal(coins + 30, GameManager.game_user.coins);
	}
}
