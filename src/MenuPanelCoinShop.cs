/*
 * Coin shop panel. On enable it hides the ads hint once a purchase has been made, hides the
 * progress bar, and writes the store price onto each child button whose but_name matches a
 * productPerkList entry. A buy click starts DoPurchase, which finds the offer, blocks input, shows
 * the bar and waits for the store purchase. On success it grants the offer's perk, logs an
 * analytics event and sets the first-purchase flag; on failure it hides the coin icons. Either
 * result stays on screen for 1.5 seconds before the bar hides.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuPanelCoinShop : MenuPanel {

	[Serializable]
	public class ProductPerk {
		public string productName;
		public string productID;
		public string productPerk;
	}
	
    [SerializeField]
	public List<ProductPerk> productPerkList;
	public AudioClip purchaseOkSound;
	
	private TextMesh processing_txt;
	private SpriteRenderer processing_bar;
	public Color waitingBarColor = Color.yellow;
	public Color failBarColor = Color.red;
	public Color okBarColor = Color.green;
	
	private void OnEnable() {
		base.OnEnable();
		transform.FindChild("advice_ads_lbl").gameObject.SetActive(!GameManager.game_user.money_buy_done);
		
        processing_bar = transform.FindChild("processing_bar").renderer as SpriteRenderer;
		processing_txt = transform.FindChild("processing_bar/processing_txt").GetComponent<TextMesh>();
		processing_txt.transform.parent.gameObject.SetActive(false);
		
		// Buttons with no matching entry keep their text; the inner loop takes the first entry
		// whose name matches.
		foreach (mUIButton but in GetComponentsInChildren<mUIButton>()){
			ProductPerk product_sel = null;
			foreach (ProductPerk _p in productPerkList){
				if (_p.productName == but.but_name){
					product_sel = _p; break;
				}
			}
			if(product_sel != null){
				MarketPlace.Product prod = MarketPlace.GetProductByID(product_sel.productID);
				but.ChangeButtonText(prod.price, string.Empty);
			}
		}
	}
	
	public new void Update(){
		base.Update();
	}
	
	/// BUTTONS // BUTTONS // BUTTONS
	// BUTTONS // BUTTONS // BUTTONS
	
	void CoinShopAccept_click(){
		HidePanel();
	}
	
	void CoinShopFree_click(){
		GameManager.TapjoyShowOffers();
	}
	
	void CoinShopBuy_click(string _coin_offer){
		StartCoroutine(DoPurchase(_coin_offer));
	}
	
	IEnumerator DoPurchase(string _coin_offer){
		
		float init_time = TimeManager.time;
		
		ProductPerk product_sel = null;
		// With a null list or an unknown offer, product_sel stays null and the coroutine ends
		// without blocking input or showing the bar.
		if (productPerkList != null){
			foreach (ProductPerk _p in productPerkList){
				if (_p.productName == _coin_offer){
					product_sel = _p; break;
				}
			}
		}
		
		if (product_sel != null){
			
			ShowWait();
			
			// Yielding the started coroutine waits until the purchase finishes before
			// IsOKTransaction is read.
			yield return StartCoroutine(MarketPlace.PurchaseProduct(product_sel.productID, 1));
			
			
			if (MarketPlace.IsOKTransaction()){
				AudioManager.PlaySound(purchaseOkSound, false, "SFX");
				GameManager.game_user.GivePerk(product_sel.productPerk, -1);
				
				MarketPlace.Product market_prod_buy = MarketPlace.GetProductByID(product_sel.productID);
				
				// data to analytics
				Dictionary<string, string> params_buy = new Dictionary<string, string>();								
				params_buy["userID"] = GameManager.game_user._id;
				params_buy["money_spent"] = market_prod_buy.productValue.ToString();
				params_buy["coins_product"] = _coin_offer;
				
				FlurryAgent.Instance.fLogEvent("coins_shop", params_buy);				
				
				// first purchase done flag
				GameManager.game_user.money_buy_done = true;
				
				// OK operattion OK
				if (processing_txt){
					processing_bar.color = okBarColor;
					processing_txt.text = "SUCCESS";	
				}
				
				init_time = TimeManager.time;
				// Waits until 1.5 seconds of TimeManager.time have passed, yielding one frame per
				// loop.
				while ((TimeManager.time - init_time) < 1.5f) {
					yield return null;
				}
			} else {
				// OK operation FAILED
				transform.FindChild("processing_bar/coin_icon_lt").gameObject.SetActive(false);
				transform.FindChild("processing_bar/coin_icon_rt").gameObject.SetActive(false);
				
				if (processing_txt){
					processing_bar.color = failBarColor;
					processing_txt.text = "FAILED";	
				}
				
				init_time = TimeManager.time;
				while ((TimeManager.time - init_time) < 1.5f) {
					yield return null;
				}
			}
			
			HideWait();
		}
	}
	
	// wait for transaction
	void ShowWait(){
		// The "wait_marketplace" block stays in place for the whole purchase and is popped in
		// HideWait at the end of DoPurchase.
		InputTouchManager.PushLayerBlock("wait_marketplace");
		transform.FindChild("processing_bar/coin_icon_lt").gameObject.SetActive(true);
		transform.FindChild("processing_bar/coin_icon_rt").gameObject.SetActive(true);
		
		if (processing_txt){
			processing_bar.color = waitingBarColor;
			processing_txt.text = "Processing";
			processing_txt.transform.parent.gameObject.SetActive(true);
		}
	}
	
	// remove from input manager
	void HideWait(){
		InputTouchManager.PopLayerBlock();
		if (processing_txt){
			processing_txt.text = string.Empty;
			processing_txt.transform.parent.gameObject.SetActive(false);
		}
	}
}
