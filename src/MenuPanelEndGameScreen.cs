/*
 * End-of-game screen. On enable it moves the coin and star counters to z 0 and disables the coin
 * buy button. It fills the own-record panel with an authenticated social user's picture and first
 * name, sums the stored points over the first 50 levels and shows a random localized phrase. The
 * next-phrase click cycles through phraseCodes, and the continue click restores the counters to z
 * -2 and the buy button before hiding the panel.
 */
using UnityEngine;
using System;
using WeldaTor.Social;

public class MenuPanelEndGameScreen : MenuPanel {
	
	public string[] phraseCodes; 
	private int current_idx;
	
	private TextMesh phrase;
	private Transform coinCounter_t;
	private Transform starCounter_t;
	
	void Start(){
	}
	
	void OnEnable() {		
		base.OnEnable();
		coinCounter_t = transform.parent.FindChild("Menu.CoinCounter");
		coinCounter_t.localPosition = new Vector3(coinCounter_t.localPosition.x, coinCounter_t.localPosition.y, 0.0f);
		coinCounter_t.FindChild("coin_buy_bt").GetComponent<mUIButton>().SetActiveButton(false);
		starCounter_t = transform.parent.FindChild("Menu.StarCounter");
		starCounter_t.localPosition = new Vector3(starCounter_t.localPosition.x, starCounter_t.localPosition.y, 0.0f);
		
		
		// current user
		UnityEngine.SocialPlatforms.ILocalUser current_user = null;
		
		// Each authenticated user replaces the previous one, but the loop stops at the first one
		// with an image; if none has one, the last authenticated user is kept.
		foreach(GameManager.UserData.SocialUserInfo suser in GameManager.game_user.social_logins){
			if (SocialManager.GetPlatform(suser.service) == null){ continue; }
			UnityEngine.SocialPlatforms.ILocalUser luser = SocialManager.GetPlatform(suser.service).localUser;						
			if (luser != null && luser.authenticated){
				current_user = luser;
				if (current_user.image){
					break;
				}
			}
		}
		
		if (current_user != null && current_user.authenticated){
			Texture2D userimage = current_user.image;			
			if(userimage){
				SpriteRenderer rend = transform.FindChild("own_record_panel/menu_records_own_thumb").GetComponent<SpriteRenderer>();
				// The sprite uses a centred pivot at 180 pixels per unit. The scale of 51 divided
				// by the pixel size makes the shown size independent of the image's resolution; a
				// 102-pixel-wide image gets an x scale of 0.5.
				Sprite userimage_sprt = Sprite.Create(userimage, new Rect(0f,0f,userimage.width,userimage.height), new Vector2(0.5f,0.5f), 180.0f);
				rend.sprite = userimage_sprt;
				rend.color= Color.white;
				rend.transform.localScale = new Vector3(51f/userimage.width, 51f/userimage.height, 1f);
				rend.GetComponent<mUILayout>().SetDirty(false);
			}
			
			TextMesh tm =  transform.FindChild("own_record_panel/menu_records_own_name").GetComponent<TextMesh>();
			// An empty or all-space name falls back to "JUDAS"; otherwise only the first
			// space-separated word is shown, e.g. "Player One" becomes "Player".
			tm.text = string.IsNullOrEmpty(current_user.userName) || current_user.userName.Trim(' ') == "" ? "JUDAS" : current_user.userName.Split(new string[]{" "}, StringSplitOptions.RemoveEmptyEntries)[0];
		}	
			
		// calculo de la puntuacion total
		int total_points = 0;
		// Only the first 50 entries of full_level_list are summed.
		for (int i = 0; i < 50; i++){
			GameManager.UserData.LevelRecord rec = GameManager.game_user.GetLevelRecord(GameManager.full_level_list[i].levelID);
			total_points += rec.points;
		}

		Transform points_tt =  transform.FindChild("own_record_panel/menu_records_own_pts");
		points_tt.GetComponent<TextMesh>().text = total_points.ToString();
		points_tt.GetComponent<mUILayout>().SetDirty(false);
		
		phrase = transform.FindChild("end_phrase_lbl").GetComponent<TextMesh>();
		// The start index is random. NextPhrase_click shows the phrase at that index, then
		// advances with wrap-around: with 3 codes and index 2, it shows phrase 2 and the next
		// click shows phrase 0.
		current_idx = UnityEngine.Random.Range(0, phraseCodes.Length);
		NextPhrase_click();
	}
		
	void Update(){
		base.Update();
	}
	
	void NextPhrase_click(){
		phrase.text = LocalizationManager.GetText(phraseCodes[current_idx]);
		current_idx++;
		current_idx = current_idx % phraseCodes.Length;
	}
	
	void EndScreenContinue_click(){
		// Input is unblocked and the counters are restored before the panel starts hiding.
		MainMenu.blockInput = false;
		
		coinCounter_t.localPosition = new Vector3(coinCounter_t.localPosition.x, coinCounter_t.localPosition.y, -2.0f);
		coinCounter_t.FindChild("coin_buy_bt").GetComponent<mUIButton>().SetActiveButton(true);
		starCounter_t.localPosition = new Vector3(starCounter_t.localPosition.x, starCounter_t.localPosition.y, -2.0f);
		
		HidePanel();
		GameManager.TryNotifRelic();
	}
	
	void EndScreenPostFB_click(){
		SteamSocialPlatform st = (SteamSocialPlatform)SocialManager.GetPlatform("steam");
		st.ShowWindowsPost();
	}
}
