/*
 * Daily souls panel. On enable it fills the progress bar and counter from the saved souls and
 * today's target, shows the souls time string and the current day's icon, and styles five day rows
 * by comparing each day with the current day. Update refreshes the time string every frame.
 */
using UnityEngine;

public class MenuPanelDailyKills : MenuPanel {
	
	public Color okDayIconColor;
	public Color okDayTextColor;
	public Color currentDayIconColor;
	public Color currentDayTextColor;
	public Color normalDayTextColor;
	public Sprite[] soulsDayIcons;
	
	private TextMesh souls_time;
	
	private void OnEnable() {
		base.OnEnable();
		
		// full bar
		Material m = transform.FindChild("souls_saved_panel/souls_bar_fill").renderer.material;
		if (m){
			// The value is minus the clamped missing fraction; 1f forces float division. Example:
			// target 200 and 50 saved give -0.75, and reaching the target gives 0.
			m.SetFloat("_LimitX", -Mathf.Clamp( 1f*(GameManager.game_user.SoulsTargetForToday() - GameManager.game_user.saved_souls) / GameManager.game_user.SoulsTargetForToday(), 0, 1f));
		}
		
		// text lbl
		TextMesh tm =  transform.FindChild("souls_saved_panel_lbl").GetComponent<TextMesh>();
		if (tm){
			// The "0000" format pads to four digits, e.g. "0050 / 0200".
			tm.text = GameManager.game_user.saved_souls.ToString("0000")+" / "+GameManager.game_user.SoulsTargetForToday().ToString("0000");
		}
		
		// timerbar
		souls_time = transform.FindChild("souls_saved_timebar_lbl").GetComponent<TextMesh>();
		if (souls_time){
			souls_time.text = GameManager.game_user.SoulsTimeString();
		}
		
		// icon bar
		SpriteRenderer t =  transform.FindChild("souls_saved_panel/souls_bar_day").renderer as SpriteRenderer;
		if (t){
			// souls_current_day is 1-based, so day 1 uses element 0 of soulsDayIcons.
			t.sprite = soulsDayIcons[GameManager.game_user.souls_current_day-1];
		}
		
		// perks
		int current_day = GameManager.game_user.SoulsCurrentDay();
		
		for (int d = 1; d <= 5; d++){
			
			// information
			bool perk_done = (current_day > d) ||
				(current_day == d && GameManager.game_user.saved_souls >= GameManager.game_user.SoulsTargetForToday());
			Transform dt = transform.FindChild("panel_day"+d+"_perk");
			// Example: day 3 gives "perk_daily_day3"; the tooltip describes the next grade, one
			// above the user's current grade.
			string perkreward = "perk_daily_day"+d.ToString("0");
			
			(dt.FindChild("day_perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(perkreward);
			dt.FindChild("panel_info_text").GetComponent<TextMesh>().text = GameManager.GetPerkTooltip( perkreward, GameManager.game_user.UserPerkGrade(perkreward) + 1 );
			
			// icon perk
			Color iconColor = current_day > d || perk_done ? 
				okDayIconColor : 
					current_day == d ? 
						currentDayIconColor : 
						new Color(0,0,0,0);
			
			foreach (Transform t1 in dt.FindChild("panel_perk")){
				(t1.renderer as SpriteRenderer).color = iconColor;
			}
			
			Color textColor = current_day > d || perk_done ?
				okDayTextColor : 
					current_day == d ? 
						currentDayTextColor : 
						normalDayTextColor;
			
			foreach (Transform t1 in dt.FindChild("panel_info_bg")){
				(t1.renderer as SpriteRenderer).color = textColor;
			}
			
			dt.FindChild("day_tittle").GetComponent<TextMesh>().color = current_day > d || perk_done ?
				okDayTextColor : 
					current_day == d ? 
					currentDayTextColor : 
					normalDayTextColor;
			
			dt.FindChild("day_perk_done").gameObject.SetActive(perk_done);
		}
	}
	
	public new void Update(){
		base.Update();
		
		// update clock
		if (souls_time){
			souls_time.text = GameManager.game_user.SoulsTimeString();
		}
	}
	
	void DailyKillAccept_click(){
		HidePanel();
	}
}
