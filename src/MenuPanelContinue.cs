/*
 * Continue-or-quit panel. On enable it shows the illustration for the selected character, labels
 * the continue button with the level's continue price and starts a one-second delay. After that
 * delay, Update runs a countdown of time seconds, writing the remaining whole seconds, and treats
 * time-out as a decline. ContinueYes_click pauses the countdown. Without enough coins it opens the
 * coin shop, and Update resumes the timer once that shop is inactive. Otherwise it charges the
 * price, logs analytics, triggers the continue animation, waits a second, then resumes the level
 * and hides the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuPanelContinue : MenuPanel {
	
	private TextMesh continueTime;
	private TimeManager.Timer waitForSeconds;
	private TimeManager.Timer delay;
	
	public float time = 9f;
	private bool timerIsPaused;
	private bool stopTime;
	private bool initDelay;
	
	private Transform menu_coinShop_t;
	
	private Animator anim;
	private int buttonPrice;
	
	private void OnEnable() {
		base.OnEnable();
		menu_coinShop_t = transform.parent.FindChild("Menu.CoinShop");
		
		Transform ptrans;
		// A char_selected of 0 shows the jesus illustration and any other value the judas one;
		// anim keeps that child's Animator for the ContinueYES trigger.
		if (GameManager.game_user.char_selected == 0) {
			transform.Find("panel_ilust_judas").gameObject.SetActive(false);
			ptrans = transform.Find("panel_ilust_jesus");
			ptrans.gameObject.SetActive(true);
			anim = ptrans.GetComponent<Animator>();
		} else {
			transform.Find("panel_ilust_jesus").gameObject.SetActive(false);
			ptrans = transform.Find("panel_ilust_judas");
			ptrans.gameObject.SetActive(true);
			anim = ptrans.GetComponent<Animator>();
		}
		
		continueTime = transform.Find("panel_time_lbl").GetComponent<TextMesh>();
		
		// price
		buttonPrice = GameManager.current_level_data.continuePrice;
		mUIButton but = transform.Find("panel_continue_bt").GetComponent<mUIButton>();
		but.ChangeButtonText(but.but_text, buttonPrice.ToString());

		timerIsPaused = false;
		stopTime = false;
		initDelay = true;
		// The label shows the full time during the first delay, e.g. "9".
		continueTime.text = time.ToString();
		// The same field first holds the one-second delay and is replaced by the countdown timer
		// once that delay has elapsed.
		waitForSeconds = new TimeManager.Timer(true, 1f);
	}
	
	void Update(){
			
		base.Update();
			
			// stopTime is set after paying, so the countdown cannot expire during the animation
			// wait in ContinueYes_click.
			if (stopTime){
				return;
			} 
			
		// The countdown (or its first delay) was paused when the shop opened and resumes once the
		// shop is inactive.
		if (menu_coinShop_t && !menu_coinShop_t.gameObject.activeInHierarchy && timerIsPaused){
				timerIsPaused = false;
				waitForSeconds.Resume();
		}

			if (initDelay){
				if (waitForSeconds.HasElapsed()){
					initDelay = false;
					waitForSeconds = new TimeManager.Timer(true, time);
				}
				return;
			}
		
			if (!waitForSeconds.HasElapsed()){
		
				// Example: 4.7 seconds remaining is floored and shown as "4".
				continueTime.text = Mathf.Floor(waitForSeconds.Remaining()).ToString();
		
			} else {
				ContinueNo_click();
			}
	}
	
	/// <summary>
	/// Being an iterator, this body runs only when it is started as a coroutine.
	/// </summary>
	IEnumerator ContinueYes_click(){
		waitForSeconds.Pause();
		timerIsPaused = true;
		
		// Here the timer stays paused with timerIsPaused set, so Update resumes it once the coin
		// shop closes.
		if(GameManager.game_user.user_coins<buttonPrice) {
			MainMenu.GoToMenu("Menu.CoinShop", false);
			
		} else {
			// data to analytics
			Dictionary<string, string> params_continue = new Dictionary<string, string>();								
			params_continue["userID"] = GameManager.game_user._id;
			params_continue["level"] = GameManager.game_level_data.levelID.ToString();
			params_continue["time_left"] = LevelManager.level_time_remaining.ToString();
			params_continue["coins_earned"] = LevelManager.level_coins.ToString();
			params_continue["price"] = buttonPrice.ToString();
			params_continue["continue"] = "YES";
			
			FlurryAgent.Instance.fLogEvent("level_continue", params_continue);
				
			Dictionary<string, string> params_buy = new Dictionary<string, string>();								
			params_buy["userID"] = GameManager.game_user._id;
			// Example: level 12 gives the code "continue_lvl_12".
			params_buy["buy_code"] = "continue_lvl_"+GameManager.game_level_data.levelID.ToString();
			params_buy["game_time"] = GameManager.game_user.game_time.ToString();
			params_buy["coins_earned"] = GameManager.game_user.user_coins.ToString();
			params_buy["price"] = buttonPrice.ToString();
			
			FlurryAgent.Instance.fLogEvent("buy_done", params_buy);
			// Coins are deducted after the events are built, so coins_earned in buy_done logs the
			// balance before payment.
			GameManager.game_user.user_coins -= buttonPrice;
			
			anim.SetTrigger("ContinueYES");
			waitForSeconds.Pause();
			
			stopTime = true;

			// wait for animation
			delay = new TimeManager.Timer(true, 1f);
			while (!delay.HasElapsed()){
				yield return null;
			}
			
			LevelManager.ResumeLevel();
			MainMenu.LeaveMenus(false);
			HidePanel();
		}
	}
	
	void ContinueNo_click(){
		// data to analytics
		Dictionary<string, string> params_continue = new Dictionary<string, string>();								
		params_continue["userID"] = GameManager.game_user._id;
		params_continue["level"] = GameManager.game_level_data.levelID.ToString();
		params_continue["time_left"] = LevelManager.level_time_remaining.ToString();
		params_continue["coins_earned"] = LevelManager.level_coins.ToString();
		params_continue["price"] = buttonPrice.ToString();
		params_continue["continue"] = "NO";
		
		FlurryAgent.Instance.fLogEvent("level_continue", params_continue);
		LevelManager.NextStep();
	}
}
