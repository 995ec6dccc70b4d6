using UnityEngine;

/// <summary>
/// State of the level being played, on the manager object while a level runs.
/// </summary>
public class LevelManager : MonoBehaviour {

	static public GameObject game_player;
	static public ModelInfo game_player_model;
	static public bool is_level_ended;
	static public bool level_loaded;
	static public int level_points;
	static public int level_coins;
	static public float level_time_remaining;
	static public int duel_score_zombie;
	static public int char_begin_level;

	/// <summary>
	/// Starts the loaded level with fresh state; a level scene opened directly finds its data by
	/// the scene name.
	/// </summary>
	static public void BeginNewLevel(){
		GameObject manager = GameManager.GetManagerObject();
		if (!manager.GetComponent<LevelManager>()) manager.AddComponent<LevelManager>();

		GameManager.GameLevelData gld = GameManager.game_level_data;
		if (gld == null){
			gld = GameManager.GetLevelDataByName(Application.loadedLevelName);
			GameManager.current_level_data = gld;
		}
		level_points = 0;
		level_coins = 0;
		level_time_remaining = gld.levelTime;
		foreach (GameManager.GameLevelData.LevelWinCondition wc in gld.levelWinConditions) wc.winCount = 0;
		duel_score_zombie = 0;
		is_level_ended = false;
		level_loaded = true;
		Time.timeScale = 1f;
		char_begin_level = GameManager.game_user.char_selected;

		// the loading screen of GameManager.LoadLevel goes once the level begins
		if (GameManager.current_loading_screen) GameManager.current_loading_screen.GetComponent<LoadingScreen>().Disappear();
		game_player = GameObject.Find("Player");
		// 0 = jesus, 1 = judas; both get the user's perks and the selected one is kept.
		ModelInfo jesus = new ModelInfo();
		ModelInfo judas = new ModelInfo();
		GameManager.game_user.ApplyUserPerks(jesus, judas);
		game_player_model = char_begin_level == 0 ? jesus : judas;
	}

	/// <summary>
	/// After a paid continue: the level goes on.
	/// </summary>
	static public void ResumeLevel(){
		is_level_ended = false;
		Time.timeScale = 1f;
	}

	/// <summary>
	/// After a declined or expired continue: the game-over panel.
	/// </summary>
	static public void NextStep(){
		MainMenu.GoToMenu("Menu.GameOver", true);
	}

	static public bool IsDuelLevel(){
		return GameManager.game_level_data.levelType == GameManager.GameLevelData.MapSpotType.duel;
	}

	/// <summary>
	/// Judged as LevelWinCondition.ToString does: points, coins, else the win count.
	/// </summary>
	static public bool IsObjectiveCompleted(int i){
		GameManager.GameLevelData.LevelWinCondition wc = GameManager.game_level_data.levelWinConditions[i];
		switch (wc.winCondition){
			case GameManager.GameLevelData.WinConditionType.GetPoints: return level_points >= wc.winValue;
			case GameManager.GameLevelData.WinConditionType.GetCoins: return level_coins >= wc.winValue;
			default: return wc.winCount >= wc.winValue;
		}
	}

	static public void UnpauseGamePlay(){
		Time.timeScale = 1f;
	}
}
