/*
 * Bonus end panel: on enable it grants a random perk from the level's bonus gift list and shows
 * its icon and name. It hides the three stars, swaps the normal dim layer for the bonus one and
 * saves a level record with zero points and 3 minus the zombie duel score as stars. OnShow lights
 * that many stars, and disabling restores the normal dim layer.
 */
using UnityEngine;

public class MenuPanelBonusEndPrize : MenuPanel {
	private GameObject star0;
	private GameObject star1;
	private GameObject star2;
	
	public new void OnEnable(){
		base.OnEnable();

		// select bonus prize
		int prize_idx = UnityEngine.Random.Range(0, GameManager.current_level_data.bonusPerksGifts.Length);
		string prize_perk = GameManager.current_level_data.bonusPerksGifts[prize_idx];
		DebugConsole.Log("Selected BONUS PRIZE: "+prize_perk);	
		
		// give prize
		GameManager.game_user.GivePerk(prize_perk, -1);
		
		// set icon
		(transform.FindChild("panel_bonusprice/perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(prize_perk);
		transform.FindChild("panel_bonusprice/bonus_price_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name."+prize_perk);
		
		star0 = transform.FindChild("panel_stars/star_0").gameObject;
		star0.SetActive(false);
		
		star1 = transform.FindChild("panel_stars/star_1").gameObject;
		star1.SetActive(false);
		
		star2 = transform.FindChild("panel_stars/star_2").gameObject;
		star2.SetActive(false);

		// menus
		MainMenu.HideMenu("Menu.DimLayer");
		MainMenu.GoToMenu("Menu.DimLayerBonus", false);
		MainMenu.GoToMenu("Menu.CoinCounter", false);		
		MainMenu.GoToMenu("Menu.StarCounter", false);
		
		// get stars
		GameManager.UserData.LevelRecord rec = new GameManager.UserData.LevelRecord();
		// Example: a duel score of 1 gives 2 stars, the value stored here and lit again in OnShow.
		int stars = (3 - LevelManager.duel_score_zombie);
		
		rec.level_id = GameManager.game_level_id;
		rec.points = 0;
		rec.stars = stars;
		GameManager.game_user.SetLevelRecord(rec);
	}
	
	private void OnDisable(){
		MainMenu.HideMenu("Menu.DimLayerBonus");
		MainMenu.GoToMenu("Menu.DimLayer", false);
		base.OnDisable();
	}
	public new void OnShow(){
		base.OnShow();
		int stars = (3 - LevelManager.duel_score_zombie);
		// check award
		if (stars >= 1 && !star0.activeSelf){star0.SetActive(true);}
		if (stars >= 2 && !star1.activeSelf){star1.SetActive(true);}
		if (stars >= 3 && !star2.activeSelf){star2.SetActive(true);}
	}
	
	void BonusPrizeContinue_click(){		
		GameManager.LoadMenu(true);
	}
}
