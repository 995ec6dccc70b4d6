using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using WeldaTor;

public class GameManager : MonoBehaviour {
	
	//-- Internal Classes: ----------------------------------------
	[System.Serializable]
	public class RelicInfo {
	  public string name;
	  public Sprite icon;
	  [HideInInspector]
	  public int list_idx;
	  public int collection;
	  public int price;
	  
	  static public int orderRelicCollectionFunc(RelicInfo a, RelicInfo b) {
	    if (a.collection == b.collection) return a.list_idx - b.list_idx;
	    return a.collection - b.collection;
	  }
	}

	// used for perk / relic icons, usually for relic wizard, etc
	[System.Serializable]
	public class PerkIcon
	{
	  // load list -> same perk name BUT with diferent icon because of the level
		public string name;
		public Sprite icon;
		
	}

	[System.Serializable]
  public class PlayerPerk 
	{
	  [System.Serializable]
	  public class PerkGrade {
		  public enum PerkEffectAccumType
		  {
		    Override,
				Additive,
				Multiply,
			  Gift,
		    Unlock
		  }
      
		  public string name;
		  public int price;
		  public int level;
		  public PerkEffectAccumType effectAccumType = PerkEffectAccumType.Additive;
      public Dictionary<string, float> effects = new Dictionary<string, float>();
      public Dictionary<string, string> info = new Dictionary<string, string>();
      
      public bool isUnlock {get {return effectAccumType == PerkEffectAccumType.Unlock;}}
      public bool isImmediate { get { return effectAccumType == PerkEffectAccumType.Gift; } }
      public bool isAccum { get { return effectAccumType == PerkEffectAccumType.Additive || effectAccumType == PerkEffectAccumType.Multiply; } }
      
      static public int orderPerkGradeFunc(PerkGrade a, PerkGrade b) {
        return a.level - b.level;
      }
	  }

	  public string name;
    [SerializeField] public List<PerkGrade> perk_grades = new List<PerkGrade>();
	}


	//-- Inspector fields: ----------------------------------------
	[SerializeField]
	public List<PerkIcon> perkIcons;
	
	public List<string> perks_json_list;

  public List<PoolManager.CachePoolData> gameObjectPoolGenericList;

  
  
  //-- PROPERTIES: ----------------------------------------------
	// relics
	public List<RelicInfo> relicList = new List<RelicInfo>();
	static public List<RelicInfo> relic_list { get { return _instance? _instance.relicList : new List<RelicInfo>(); } }
  // get sprite from relic name
  static public Sprite GetRelicSprite(string relicName) {
    for (int i = 0; i < _instance.relicList.Count; i++) {
      if (_instance.relicList[i].name == relicName) return _instance.relicList[i].icon;
    }
    return null;
  }
	
	public List<string> relicCollectionPerksList = new List<string>();
  static public List<string> relic_collection_list { get { return _instance? _instance.relicCollectionPerksList : new List<string>(); } }
	
	public List<int> dailyKillsCountList = new List<int>();
	static public List<int> daily_kills_count_list { get { return _instance? _instance.dailyKillsCountList : new List<int>(); } }
  
  static public Sprite GetPerkIcon(string perk_name) {
    // do the search
    if (_instance.perkIcons == null || string.IsNullOrEmpty(perk_name)) return null;
    int level = 1 + (GameManager.game_user.user_perks.ContainsKey(perk_name) ? GameManager.game_user.user_perks[perk_name] : 999);
    Sprite found_sprite = null;
    for (int i = 0; i < _instance.perkIcons.Count; i++) {
      if (_instance.perkIcons[i].name == perk_name && found_sprite == null) found_sprite = _instance.perkIcons[i].icon; //base one
      else if (_instance.perkIcons[i].name == (perk_name + ".lvl" + level)) found_sprite = _instance.perkIcons[i].icon;
    }
    return found_sprite;
  }
  
	Dictionary<string, PlayerPerk> perks_dict = new Dictionary<string, PlayerPerk>();
  
  static public PlayerPerk.PerkGrade GetPerkGrade(string _perk_name, int _grade) {
    
    
    if(!_instance || string.IsNullOrEmpty(_perk_name) ) {
      return null;
    }
    
    PlayerPerk perk_item = null;
    _instance.perks_dict.TryGetValue(_perk_name, out perk_item);
    if (perk_item != null && perk_item.perk_grades != null && perk_item.perk_grades.Count > 0) {
      _grade = Mathf.Clamp(_grade, 0, perk_item.perk_grades.Count-1);
      return perk_item.perk_grades[_grade];
    }
    return null;
  }
  
  static public string GetPerkTooltip(string _perk_name, int _grade = 0) {
    if(!_instance || string.IsNullOrEmpty(_perk_name)) {
      return null;
    }
	// master json -> int -> localizationmanager
	
    string perk_text = LocalizationManager.GetText("tooltip."+_perk_name+".lvl"+_grade);
    if (perk_text == ("tooltip."+_perk_name+".lvl"+_grade)) {
      perk_text = LocalizationManager.GetText("tooltip."+_perk_name);
    }
    
    float perk_accum = 0;
    for (int i=0; i<=_grade; i++) {
      PlayerPerk.PerkGrade grade = GetPerkGrade(_perk_name, i);
      // no such perk, or past its last grade (which GetPerkGrade repeats)
      if (grade == null || (i > 0 && grade == GetPerkGrade(_perk_name, i-1))) break;
      foreach(string key in grade.effects.Keys) {
        switch (grade.effectAccumType) {
          case PlayerPerk.PerkGrade.PerkEffectAccumType.Override:
            perk_accum = grade.effects[key];
          break;
          case PlayerPerk.PerkGrade.PerkEffectAccumType.Multiply:
            perk_accum = (perk_accum==0?1:perk_accum) * grade.effects[key];
          break;
          default:
            perk_accum += grade.effects[key];
          break;            
        }
      }
    }
    return perk_text.Replace("__0__", ((int)(perk_accum*100)).ToString("0"));
  }
  
  class GiftCandidate {
    public int price;
    public string name;
  }
  
  // gets N gifts names to show
  static public string[] GetGiftImprovement(int num_of_gifts) {
	// list
	List<string> ret = new List<string>(num_of_gifts);
   if (!_instance) return ret.ToArray();
   
   List<GiftCandidate> gift_list = new List<GiftCandidate>();
   
   // loop over the perks and select the most likely to be a good gift
   foreach (PlayerPerk perk in _instance.perks_dict.Values) {
     int grade = game_user.UserPerkGrade(perk.name) + 1;
     PlayerPerk.PerkGrade pgrade = GetPerkGrade(perk.name, grade);
     int pgrade_price = pgrade != null ? pgrade.price : 0;
     int pgrade_level = pgrade != null ? pgrade.level : -1;
  
     // check if exist and check price to skip coins earn immediate perks
     if (pgrade != null && pgrade_price <= 0)
     {
      // check if is valid min/max level
      if ((pgrade_level > -1 && pgrade_level <= GameManager.game_user.level) || (pgrade.isImmediate && pgrade_level >= 0))
      {
        if(pgrade.effects.Count > 0 || grade == 0)
        { // has effects or level zero (some buy is zero?)
          while(pgrade.isImmediate && pgrade.level > 0 && pgrade.level < GameManager.game_user.level) {
            GameManager.game_user.user_perks[perk.name] = grade;
            
            grade++;
            // past the last grade GetPerkGrade repeats it
            PlayerPerk.PerkGrade next_grade = GetPerkGrade(perk.name, grade);
            if (next_grade == pgrade) break;
            pgrade = next_grade;
          }
          
          GiftCandidate new_row = new GiftCandidate();
          new_row.name = perk.name;
          new_row.price = pgrade_price;
          if (new_row.name != "perk_throw_jesus") gift_list.Add(new_row);
        }
      }
     }
   }
   
   int last_price = 9999;
   List<GiftCandidate> last_price_list = new List<GiftCandidate>();
   while (ret.Count < num_of_gifts && gift_list.Count > 0)
   {
      // select items cheapest one
      foreach (GiftCandidate the_gift in gift_list)
      {
        if (last_price_list.Count == 0 || the_gift.price <= last_price)
        {
          if (the_gift.price < last_price)
          { // find a cheaper one
           last_price_list.Clear(); 
          }
          last_price = the_gift.price;
          
          last_price_list.Add(the_gift);
        }
      }
      
      // remove items from chosen list
      foreach (GiftCandidate the_gift in last_price_list) gift_list.Remove(the_gift);
      
      for (int i=0; i< num_of_gifts && last_price_list.Count > 0; i++) {
        int id = Random.Range(0, last_price_list.Count);
        ret.Add(last_price_list[id].name);
        last_price_list.RemoveAt(id);
      }
   }
   
   // return
   return ret.ToArray();
   
  }
	
  
	//------------------------------------------------------------
  // options and other save data
	[SerializeField] private UserData _user = new UserData();
	static public UserData game_user { get { if(!_instance) Initialize(); return _instance._user; } }
  
  // contains Level data
  [SerializeField]
  public List<GameLevelData> levelsList = new List<GameLevelData>();
	static public List<GameLevelData> full_level_list { get { return _instance ? _instance.levelsList : null; } }
  // IS /TUT_*/ IN LEVEL NAME, SPECIAL LEVELS? GET IT! 
  static public GameLevelData GetLevelDataByName(string _level) {
    if (_level == "MainMenuScene") return null;
    if(!_instance) Initialize();
    for(int i = 0; i < _instance.levelsList.Count; i++) {
      if(_instance.levelsList[i].levelFile == _level)
        return _instance.levelsList[i];
    }
    GameLevelData tut_level = new GameLevelData();
    tut_level.levelID = 0;
    tut_level.levelFile = _level;
    tut_level.levelTime = 100.0f;
    tut_level.levelWinConditions = new List<GameLevelData.LevelWinCondition>(1);
    tut_level.levelWinConditions.Add(new GameLevelData.LevelWinCondition());
    return tut_level;
  }
  
	static public GameLevelData GetLevelData(int _level) {
    if(!_instance) Initialize();
		for(int i = 0; i < _instance.levelsList.Count; i++) {
			if(_instance.levelsList[i].levelID == _level)
				return _instance.levelsList[i];
		}
    GameLevelData tut_level = new GameLevelData();
    tut_level.levelID = _level;
    tut_level.levelFile = "iap_scene";
    tut_level.levelTime = 100.0f;
    tut_level.levelWinConditions = new List<GameLevelData.LevelWinCondition>(1);
    tut_level.levelWinConditions.Add(new GameLevelData.LevelWinCondition());
    return tut_level;
	}
  
  
  static public bool IsLevelOpen(int _level) {
    if (_level == 0) return true;
    else if (_level <= -1000) { // Tutorials
      GameLevelData level_data = GetLevelData(_level);
      switch(level_data.levelType) {
        case GameLevelData.MapSpotType.tut_charge: return game_user.HasPerkGrade("perk_chargeattack");
        case GameLevelData.MapSpotType.tut_throw: return game_user.HasPerkGrade("perk_throw_judas");
        case GameLevelData.MapSpotType.tut_fatality: return game_user.HasPerkGrade("perk_divine01") || game_user.HasPerkGrade("perk_divine02") || game_user.HasPerkGrade("perk_divine03") || game_user.HasPerkGrade("perk_divine04");
        case GameLevelData.MapSpotType.tut_kame: return game_user.HasPerkGrade("perk_specialkame_judas");
        case GameLevelData.MapSpotType.tut_ki: return game_user.HasPerkGrade("perk_specialki_judas");
        case GameLevelData.MapSpotType.tut_starsrain: return game_user.HasPerkGrade("perk_specialrain_judas");
        case GameLevelData.MapSpotType.tut_bread: return game_user.HasPerkGrade("perk_specialbreads_jesus");
        case GameLevelData.MapSpotType.tut_explosion: return game_user.HasPerkGrade("perk_specialexplosion_jesus");
        case GameLevelData.MapSpotType.tut_fire: return game_user.HasPerkGrade("perk_specialfire_jesus");
      }
      return false;
    }
    else if (_level <  0) return game_user.GetLevelRecord(Mathf.Abs(_level)).stars > 0;
    else return game_user.GetLevelRecord(_level-1).stars > 0;
  }
  
  //--------------------------------------
  static public bool IsInGame() {
    
    return current_level_data != null;
  }
  
  static public void LoadMenu(bool with_profile = false) {
    if(!_instance) return;
    _instance.StartCoroutine(_instance.DoLoadMenu(with_profile));
  }
  
  private string FLURRY_API = "APIKEY"; 
  
	static public bool showAds = true;
	static public string load_menu_panel = string.Empty;
  static public int last_relic_collection_award = -1;
  static public string selected_tab = string.Empty;
	static public int last_training_unlocked = -1;

  public IEnumerator DoLoadMenu(bool with_profile = false) {
    
    AudioManager.PlayMusic(MainMenu.GetMainMenuMusic(), "Music");
    // INST AND SET GLOBAL LOADING SCREEN
    GameObject new_loading = (GameObject)Object.Instantiate(Resources.Load("UI/loading_screen"));
    Object.DontDestroyOnLoad(new_loading);
    new_loading.name = "loading_screen";
    new_loading.transform.position = Camera.main.transform.position + 5.0f * Vector3.forward;
    
    // set
    current_loading_screen = new_loading;
    
    LoadingScreen load = new_loading.GetComponent<LoadingScreen>();
    while (!load.CanLoad()) yield return null;
    
    // Reset level data
    current_level_data = null;
    
    // CLEAN
    if(_instance) {
	    Destroy(_instance.GetComponent<LevelManager>());
      _instance.StartCoroutine(CleanLevel());
    }
    
    // No more input till menu appears
    InputTouchManager.ResetLayerBlock();
    
    // Back to menu scene layout
    MainMenu.LeaveMenus(false);
    
    // Load menu selection panel.. else default
    MainMenu.GoToMenu("Menu.MapGalilea", true);
    MainMenu.GoToMenu("Menu.CoinCounter", false);
    MainMenu.GoToMenu("Menu.StarCounter", false);
    MainMenu.GoToMenu("Menu.ProfileButton", false);
    MainMenu.GoToMenu("Menu.SettingsButton", false);
    MainMenu.GoToMenu("Menu.SoulsBar", false);
    
    // With profile?
    load_menu_panel = (with_profile ? "Menu.JudasProfile" : string.Empty);
    
    load.Disappear();
    while(load) {
      yield return null;
    }
	
	TryNotifEndGame();
    
    // Return time scale
    Time.timeScale = 1.0f;
  }
  
	static public void TryNotifEndGame() {
    if(MainMenu.showEndGameScreen) {
      // block to not open pending notifications
      MainMenu.blockInput = true;
      MainMenu.showEndGameScreen = false;
      MainMenu.GoToMenu("Menu.EndGameScreen", false);
    }
    else {
      TryNotifRelic();
    }
	}

	static public void TryNotifDaily() {
	  if (GameManager.game_user.souls == -1) {
			GameManager.game_user.souls = -100; // notified
			GameManager.load_menu_panel = "Menu.DailyKills";
			MainMenu.GoToMenu("Menu.NotifDailyKills", false);
		}
		else TryNotifTraining();
	}

	static public void TryNotifRelic() {
	  last_relic_collection_award = -1;
		for (int i=0; i<relic_collection_list.Count; i++) {
		  if (GameManager.game_user.HasRelicCollection(i) 
		      && GameManager.game_user.UserPerkGrade(relic_collection_list[i]) < 0) {
		    // give gift!!! and notif
		    GameManager.game_user.GivePerk(relic_collection_list[i]);
        last_relic_collection_award = i;
		  }
		}
    if (last_relic_collection_award >= 0) MainMenu.GoToMenu("Menu.NotifRelicCollection", false);
	  else TryNotifDaily();
	}
	
	static public void TryNotifTraining() {
		if (last_training_unlocked < -1000) MainMenu.GoToMenu("Menu.NotifTrainingUnlock", false);
    else _instance.StartCoroutine(EndTryNotifications());
	}
  
  static public IEnumerator EndTryNotifications() {
    if (!string.IsNullOrEmpty(load_menu_panel)) {
      yield return null;
      MainMenu.GoToMenu(load_menu_panel, false);
    }
    load_menu_panel = string.Empty;
  }

  // -- Level to Load ------------------------------
  static public GameLevelData current_level_data;
  static public GameObject current_loading_screen;
  static public GameLevelData game_level_data { get { if(!_instance) Initialize(); return current_level_data; } }
  static public int game_level_id { get { if(!_instance) Initialize(); return current_level_data != null ? current_level_data.levelID : 0; } }
	static public IEnumerator LoadLevel(int _level) {
    
    if (_instance == null)
    {
            Initialize();
    }

    // set the internal LevelData
    current_level_data = GetLevelData(_level);
    
    DebugConsole.Log(":LOAD: try to level "+current_level_data.levelFile+" ("+current_level_data.levelID+")");
    
		if(Application.CanStreamedLevelBeLoaded(current_level_data.levelFile)) {
      LevelManager.is_level_ended = true;
      game_user.last_level_played = current_level_data.levelID;
      
    // INST AND SET GLOBAL LOADING SCREEN
    GameObject new_loading = (GameObject)Object.Instantiate(Resources.Load("UI/loading_screen"));
    Object.DontDestroyOnLoad(new_loading);
    new_loading.name = "loading_screen";
    new_loading.transform.position = Camera.main.transform.position + 5.0f * Vector3.forward;
    
    GameManager.current_loading_screen = new_loading;
      
    LoadingScreen load = new_loading.GetComponent<LoadingScreen>();
    while (!load.CanLoad()) yield return null;
      
      MainMenu.LeaveMenus(false);
      
      // WAIT!
      yield return _instance.StartCoroutine(CleanLevel());
			AsyncOperation async_load = Application.LoadLevelAdditiveAsync(current_level_data.levelFile);
			yield return async_load;
      
      _instance.OnLevelWasLoaded(current_level_data.levelID);
		}
	}
	
	// -- Clean level before load --------------------
	static public IEnumerator CleanLevel() {
    if (_instance == null) Initialize();
    yield return _instance.StartCoroutine(_instance.DoCleanLevel());
  }
	
  private IEnumerator DoCleanLevel() {
		
      // no chance! because next level will load pools and all variables are messed
      LevelManager.level_loaded = false;
      
      // find more personal objects
      Object.Destroy(GameObject.Find("GameUI"));
      Object.Destroy(GameObject.Find("LevelLoader"));
      Object.Destroy(GameObject.Find("LevelCollisionDown"));
      Object.Destroy(GameObject.Find("LevelCollisionLeft"));
      Object.Destroy(GameObject.Find("LevelCollisionUp"));
      Object.Destroy(GameObject.Find("LevelCollisionRight"));
      
      // destroy all pools
      PoolManager.FreePoolManager();
      Object.Destroy(GameObject.Find("PoolManager"));
      
      // destroy layers
      Object.Destroy(GameObject.Find("LevelLayers"));
      
      
      yield return Resources.UnloadUnusedAssets();
  }
  
  
  
  
  
  //--------------------------------------
	static public void Initialize() {
		if (!Application.isPlaying) return;
		
		if(_instance == null) {
			GameObject obj = (GameObject)Resources.Load("_MutantManagers");
			if (obj == null) {
				obj = new GameObject("_MutantManagers");
				_instance = obj.AddComponent<GameManager>();
			} else {
	      		obj = (GameObject)GameObject.Instantiate(obj);
	      		obj.name = "_MutantManagers";
	  		}
      
			_instance = obj.GetComponent<GameManager>();
			GameObject.DontDestroyOnLoad(obj);
		}
	}

	static public GameObject GetManagerObject() {
		if (_instance == null) Initialize();
		return _instance.gameObject;
	}
	//--------------------------------------
	static private GameManager _instance;
	// Awake and OnDestroy are managed by managers eg: GameManager.Initializer()!
	void Awake() {
    // first time + sure
    if (_instance == null) _instance = this;
   
    // FLURRY
    FlurryAgent.Instance.fOnStartSession(FLURRY_API);
    FlurryAgent.Instance.fSetLogEnabled(true); // debug
    FlurryAgent.SendEventFunction = SendEvent;
    
		// TAPJOY
		TapjoyStart();

		// Options
		_user.LoadUserFile();
    
    if (_user._id != "0") {
      Dictionary<string, string> session_results = new Dictionary<string, string>();
      session_results["userID"] = _user._id;
      session_results["session_num"] = _user.num_sessions.ToString();
      FlurryAgent.Instance.fLogEvent("session_init", session_results);
    }
    
    // first time perks
    if (!_user.user_perks.ContainsKey("perk_power_jesus")) _user.user_perks["perk_power_jesus"] = 0;
    if (!_user.user_perks.ContainsKey("perk_health_jesus")) _user.user_perks["perk_health_jesus"] = 0;
    if (!_user.user_perks.ContainsKey("perk_power_judas")) _user.user_perks["perk_power_judas"] = 0;
    if (!_user.user_perks.ContainsKey("perk_health_judas")) _user.user_perks["perk_health_judas"] = 0;
    
		// Start sync
		StartCoroutine(SyncPlayer());
		// the device's game service signs in at launch
		SocialManager.AuthenticatedService("steam");

		// Find out what language, change text later if needed
		if (string.IsNullOrEmpty(_user.user_language)) _user.user_language = Application.systemLanguage.ToString().ToLower();
		LocalizationManager.LoadLanguage(_user.user_language);
    
    ConfigManager.RequestServerConfigs();
		
    // Read .json files
    ReadPerks();
	}
  
  void OnDestroy() {
    FlurryAgent.Instance.onEndSession();
		TapjoyDestroy();
  }
  
  //-- TAPJOY: ------------------------------------------------------------------------
  #region Tapjoy API
  static private string ENABLE_LOGGING_IOS = "TJC_OPTION_ENABLE_LOGGING";
  static private string ENABLE_LOGGING_ANDROID = "enable_logging";

	void TapjoyStart()
	{
		Dictionary<string, object> connectFlags = new Dictionary<string, object>();
        if (Application.platform == RuntimePlatform.Android)
        {
            connectFlags.Add(ENABLE_LOGGING_ANDROID, true);
            TapjoyPlugin.RequestTapjoyConnect ("TAPJOY_ANDROID_APP_ID","TAPJOY_ANDROID_SECRET_KEY", connectFlags);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            connectFlags.Add(ENABLE_LOGGING_IOS, true);
            connectFlags.Add("TJC_OPTION_COLLECT_MAC_ADDRESS", "1");
            TapjoyPlugin.RequestTapjoyConnect("TAPJOY_IOS_APP_ID", "TAPJOY_IOS_SECRET_KEY", connectFlags);
        }
        TapjoyPlugin.getTapPointsSucceeded += HandleGetTapPointsSucceeded;
        TapjoyPlugin.getTapPointsFailed += HandleGetTapPointsFailed;
        TapjoyPlugin.spendTapPointsSucceeded += HandleSpendTapPointsSucceeded;
        TapjoyPlugin.spendTapPointsFailed += HandleSpendTapPointsFailed;
        TapjoyPlugin.tapPointsEarned += HandleTapPointsEarned;
        TapjoyPlugin.viewOpened += HandleViewOpened;
        TapjoyPlugin.viewClosed += HandleViewClosed;
		TapjoyPlugin.showOffersFailed += HandleShowOffersFailed;
	}
	
  void TapjoyDestroy()
  {
      TapjoyPlugin.getTapPointsSucceeded -= HandleGetTapPointsSucceeded;
      TapjoyPlugin.getTapPointsFailed -= HandleGetTapPointsFailed;
      TapjoyPlugin.spendTapPointsSucceeded -= HandleSpendTapPointsSucceeded;
      TapjoyPlugin.spendTapPointsFailed -= HandleSpendTapPointsFailed;
      TapjoyPlugin.tapPointsEarned -= HandleTapPointsEarned;
      TapjoyPlugin.viewOpened -= HandleViewOpened;
      TapjoyPlugin.viewClosed -= HandleViewClosed;
      TapjoyPlugin.showOffersFailed -= HandleShowOffersFailed;
  }
  
	static private bool tapjoyTransition = false;
	static public void TapjoyShowOffers()
	{
        tapjoyTransition = true;
        TapjoyPlugin.ShowOffers();
	}
	
    public void HandleViewOpened(TapjoyViewType viewType)
    {
        Debug.Log("C#: HandleViewOpened");
    }

    public void HandleViewClosed(TapjoyViewType viewType)
    {
        Debug.Log("C#: HandleViewClosed");
    }
 
    public void HandleShowOffersFailed()
    {
        Debug.Log("C#: HandleShowOffersFailed");
    }
 
    public void HandleTapPointsEarned(int _points)
    {
        Debug.Log("C#: CurrencyEarned: " + _points);
        GameManager.game_user.user_coins += _points;
    }
 
    public void HandleGetTapPointsSucceeded(int _points)
    {
        Debug.Log("C#: Get TapPoints Succeeded: " + _points);
        
        // CONVERT EVERYTHING INTO COINS!
        if (_points > 0) 
        TapjoyPlugin.SpendTapPoints(_points);
    }
 
    public void HandleGetTapPointsFailed()
    {
        Debug.Log("C#: Get TapPoints Failed: ");
    }
 
    public void HandleSpendTapPointsSucceeded(int _points)
    {
        Debug.Log("C#: Spend TapPoints Succeeded: " + _points);
        if (_points > 0)
          HandleTapPointsEarned(_points);
    }
 
    public void HandleSpendTapPointsFailed()
    {
        Debug.Log("C#: Spend TapPoints Failed: ");
    }
    #endregion    
    
    
	IEnumerator SyncPlayer()
	{
		WWWForm form = new WWWForm();
		form.AddField("cmd", "SyncProfile");
		form.AddField("user_profile", _user.SerializeToJson());
		WWW _sync = new WWW( "https://dataserver.example/", form);
		DebugConsole.Log(":SYNC: to url = "+_sync.url);
		yield return _sync;
		if(!string.IsNullOrEmpty(_sync.error)) {
			print( ":SYNC: Error -> "+_sync.error );
      yield break;
		}
		JSON parsed_json = new JSON();
		parsed_json.serialized = _sync.text;
    UserData _us = new UserData();
    _us.DeserializeFromJson(_sync.text);
    
    // server gives us an ID: _id { "$oid" : "..." }
    string sync_id = parsed_json.ToJSON("_id").ToString("$oid");
    if(sync_id != game_user._id) {
      game_user._id = sync_id;
      Dictionary<string, string> session_results = new Dictionary<string, string>();
      session_results["userID"] = game_user._id;
      session_results["session_num"] = game_user.num_sessions.ToString();
      FlurryAgent.Instance.fLogEvent("session_init", session_results);
    }
    game_user.promo_code = _us.promo_code;
    
    DebugConsole.Log(":SYNC: user received id: "+ sync_id+" : promo : "+game_user.promo_code);
	UpdateMusicAndSFXConfiguration();
	}
	
	// SFXMusicVol Configuration Change or Load
	static public void UpdateMusicAndSFXConfiguration() {
    AudioManager.SetAudioCategoryValue("SFX", game_user.sfxVol);
    AudioManager.SetAudioCategoryValue("Music", game_user.musicVol);
	}
  
  void SendEvent(string eventId,  Dictionary<string, string> parameters) {
    StartCoroutine(SendEventRoutine(eventId, parameters));
  }
  
  IEnumerator SendEventRoutine(string eventId,  Dictionary<string, string> parameters) {
		WWWForm form = new WWWForm();
		form.AddField("cmd", "LogEvent");
    form.AddField("eventID", eventId);
    
    if (parameters.ContainsKey("userID")) {
      Debug.Log(":LOGENT: _id = "+parameters["userID"]);
      form.AddField("userID", parameters["userID"]);
    }
		
    string device_platform = "pc";
    #if UNITY_ANDROID 
      device_platform = "android";
    #endif
    #if UNITY_IPHONE || UNITY_IPAD
      device_platform = "ios";
    #endif
    #if UNITY_WEBPLAYER 
      device_platform = "web";
    #endif
    #if UNITY_EDITOR
      device_platform = "pc";
    #endif
    
		form.AddField("platform", device_platform);
    
    // create json string
    string _parms = "{";
    if (parameters != null) {
      bool is_first = true;
      foreach(var kvp in parameters) {
        if (kvp.Key == "userID") continue;
        if (!is_first) _parms +=",";
        _parms += "\""+kvp.Key+"\":";
        bool is_num = int.TryParse(kvp.Value, out _) || float.TryParse(kvp.Value, out _);
        if (is_num) _parms += kvp.Value;
        else _parms += "\""+kvp.Value+"\"";
        is_first = false;
      }
      _parms +="}";
    }
    form.AddField("parameters", _parms);
    Debug.Log(":LOGENT: "+eventId+" => "+_parms);
		WWW _sync = new WWW( "https://dataserver.example/", form);
		yield return _sync;
		if(!string.IsNullOrEmpty(_sync.error)) {
			Debug.Log( "Error LOGEVNT: "+_sync.error );
      yield break;
		}
  }
  
  #region Handle PERKS: =========================================================================
  
  // used for unity editor only / we text items combinations UNITY EDITOR
  static public void ReloadConfigs() {
    if (_instance) {
      _instance.perks_dict.Clear();
      _instance.ReadPerks();
    }
  }
  
  private void ReadPerks() {
    foreach(string path_to_perk in ConfigManager.ListConfigsOnDir("perks")) {
      JSON cfg_json = JSON.ReadFromFile(path_to_perk);
      if (cfg_json.ContainsKey("perks_array")) {
        foreach(JSON perk in cfg_json.ToArray<JSON>("perks_array")) {
          PlayerPerk perk_item = new PlayerPerk();
          JSON.LoadFromJSON(perk_item, perk);
          perk_item.perk_grades.Sort(PlayerPerk.PerkGrade.orderPerkGradeFunc);
          if (!string.IsNullOrEmpty(perk_item.name)) {
            perks_dict[perk_item.name] = perk_item;
          }
        }
      }
      else {
          PlayerPerk perk_item = new PlayerPerk();
          JSON.LoadFromJSON(perk_item, cfg_json);
          perk_item.perk_grades.Sort(PlayerPerk.PerkGrade.orderPerkGradeFunc);
        if (!string.IsNullOrEmpty(perk_item.name)) {
          perks_dict[perk_item.name] = perk_item;
        }
      }
    }
    
    // once loaded, cache the items
    _user.CachePerksEffects();
    
    // relics list order by collection
    for (int i=0; i<relicList.Count; i++) relicList[i].list_idx = i;
    relicList.Sort(RelicInfo.orderRelicCollectionFunc);
  }
  #endregion
  
	// Start
	void Start () {
    
    // Get out of here if we are at the menu
    if(Application.loadedLevelName == "MainMenuScene") return;
    
    foreach(PoolManager.CachePoolData cpData in gameObjectPoolGenericList) {
 		  PoolManager.PrecachePool(cpData);
    }
    if(current_level_data != null && current_level_data.gameObjectPoolList != null) {
      foreach(PoolManager.CachePoolData cpData in current_level_data.gameObjectPoolList) {
 		    PoolManager.PrecachePool(cpData);
      }        
    }
    LevelManager.BeginNewLevel();
	}

  
  void OnApplicationPause(bool pause) {
    if(pause) {
      _user.SaveUser();
      StartCoroutine(SyncPlayer());
      MenuPanelSettings.SchedulePushNotifications();
    }	
        
    if(tapjoyTransition) {
      if(pause) {
        TapjoyPlugin.AppPause ();
        DebugConsole.Log (":TAPJOY: app pause : "+tapjoyTransition);
      } else {
          TapjoyPlugin.AppResume ();
          TapjoyPlugin.GetTapPoints ();
          tapjoyTransition = false;
        DebugConsole.Log (":TAPJOY: app resume : "+tapjoyTransition);
      }
    }
  }
  
  void OnApplicationQuit() {
    _user.SaveUser();
    StartCoroutine(SyncPlayer());
    MenuPanelSettings.SchedulePushNotifications();
  }
  
  void OnLevelWasLoaded(int levelID) {
    Debug.Log("===== LEVEL WAS LOADED ======= "+levelID);
    
    foreach(PoolManager.CachePoolData cpData in gameObjectPoolGenericList) {
 		  PoolManager.PrecachePool(cpData);
    }
    foreach(PoolManager.CachePoolData cpData in current_level_data.gameObjectPoolList) {
 		  PoolManager.PrecachePool(cpData);
    }
    
    // times played
    game_user.GetLevelRecord(levelID).times_played++;
    
    LevelManager.BeginNewLevel();
  }
	//----------------------------------------
	// Classes for Dialogue and More
	//----------------------------------------
  
  
	[System.Serializable]
	public class GameLevelData {
		
		public enum CharactersAvailableType {
		  BothCharacters,
		  OnlyJesus,
		  OnlyJudas
		}
		
		public string levelName;
		public string levelFile;
		public int levelID;
		
		
		public CharactersAvailableType charactersAvailable;
		public AudioClip levelMusic;
		public List<AudioClip> ambientSoundsList;
		[MinMax(0.0f, 10.0f)]
		public Vector2 SoundDelayRange;
		
		public enum MapSpotType {
			none, vila, market, cave, forest,
/* holy week */		miracle, duel, tut_charge, tut_throw, tut_fatality, 
/* tut specials */ tut_kame, tut_ki, tut_starsrain, 
/* war */		roman_fence, roman_banner, roman_cross, roman_tent, 
/* Piratas */ west_cactus, west_coffin, west_saloon, water_octopus, 
// tut special
								tut_bread, tut_fire, tut_explosion
		}
		
		public MapSpotType levelType; // just easy type
		public bool isBoss; // Battles
		public bool isBonus { // not a real level
		  get {return levelID < -1 && levelID > -1000;}
		}
		public bool isTutorial { // give any perk (usually levels with start char, etc)
		  get {return levelID <= -1000;}
		}
		public bool isMiracle { // level with stars gift
		  get {return miracleStars > 0;}
		}
		public int miracleStars;
		
		public int levelStarFull = 10000;
		public float levelStarMargin = 1.5F;
		public float levelTime;
		
		
		public enum WinConditionType {
		  JustSurvive,
		  NoMoreEnemies,
		  NoHit,
		  KillEnemiesType,
		  PickItems,
		  GetPoints,
		  GetCoins,
		  UseSpecialAttack,
		  DoFatality
		}
	  [System.Serializable]
		public class LevelWinCondition {
		  // UI can display this info
		  public WinConditionType winCondition;
		  // helper vars
		  public int winValue;
		  public string winTag; // anything
		  public float notifyPercentage;
		  
		  // properties
		  private float last_percentage;
		  public float lastPercentage { get { return last_percentage; } set { last_percentage = value; } }
		  
		  private int win_count;
		  public int winCount { get {return win_count; } set { win_count = value;  } }
      
      public override string ToString() {
        // ui string
        switch(winCondition) {
          case WinConditionType.JustSurvive: return LocalizationManager.GetText("SURVIVE");
          case WinConditionType.NoMoreEnemies: return LocalizationManager.GetText("KILL ALL");
          case WinConditionType.NoHit: return LocalizationManager.GetText("NO HIT"); 
          case WinConditionType.KillEnemiesType: {
            // Kill Soldiers __1__/__2__
            string end_s = "";
            if (string.IsNullOrEmpty(winTag)) end_s = (winValue > 1) ? "Enemy_plural" : "Enemy";
            else end_s = (winValue > 1) ? winTag +"_plural" : winTag;
            if (winCount >= winValue)
              return LocalizationManager.GetText("objective_kill_type").Replace("__0__", LocalizationManager.GetText(end_s)).Replace("__1__/", string.Empty).Replace("__2__", winValue.ToString());
            return LocalizationManager.GetText("objective_kill_type").Replace("__0__", LocalizationManager.GetText(end_s)).Replace("__1__", winCount.ToString()).Replace("__2__", winValue.ToString());
          }
          case WinConditionType.PickItems: 
            if (winCount >= winValue)
              return LocalizationManager.GetText("objective_item_type").Replace("__0__", LocalizationManager.GetText(winTag)).Replace("__1__/", string.Empty).Replace("__2__", winValue.ToString());
            return LocalizationManager.GetText("objective_item_type").Replace("__0__", LocalizationManager.GetText(winTag)).Replace("__1__", winCount.ToString()).Replace("__2__", winValue.ToString());
          case WinConditionType.GetPoints:
            if (LevelManager.level_points >= winValue)
              return LocalizationManager.GetText("objective_points").Replace("__0__/", string.Empty).Replace("__1__", winValue.ToString());
            return LocalizationManager.GetText("objective_points").Replace("__0__", LevelManager.level_points.ToString()).Replace("__1__", winValue.ToString()); 
          case WinConditionType.GetCoins:
            if (LevelManager.level_coins >= winValue)
              return LocalizationManager.GetText("objective_coins").Replace("__0__/", string.Empty).Replace("__1__", winValue.ToString());
            return LocalizationManager.GetText("objective_coins").Replace("__0__", LevelManager.level_coins.ToString()).Replace("__1__", winValue.ToString());  
          case WinConditionType.UseSpecialAttack: {
            // Kill Soldiers __1__/__2__
            string end_s = "";
            if (string.IsNullOrEmpty(winTag)) end_s = "any_special_attack";
            else end_s = (winValue > 1) ? winTag +"_plural" : winTag;
            if (winCount >= winValue)
              return LocalizationManager.GetText("objective_special_attack").Replace("__0__", LocalizationManager.GetText(end_s)).Replace("__1__/", string.Empty).Replace("__2__", winValue.ToString());
            return LocalizationManager.GetText("objective_special_attack").Replace("__0__", LocalizationManager.GetText(end_s)).Replace("__1__", winCount.ToString()).Replace("__2__", winValue.ToString());
          }
          case WinConditionType.DoFatality: {
            string end_s = (winValue > 1) ? "divine_punishment_plural" : "divine_punishment";
            if (winCount >= winValue)
              return LocalizationManager.GetText("objective_fatality").Replace("__0__/", string.Empty).Replace("__1__", winValue.ToString());
            return LocalizationManager.GetText("objective_fatality").Replace("__0__", winCount.ToString()).Replace("__1__", winValue.ToString()); 
          }
          default: return "DONT KNOW??!?!";
        }
      }
      
      public string ToStringFormat2() {
        // ui string
        switch(winCondition) {
          case WinConditionType.JustSurvive: return LocalizationManager.GetText("SURVIVE");
          case WinConditionType.NoMoreEnemies: return LocalizationManager.GetText("KILL ALL");
          case WinConditionType.NoHit: return LocalizationManager.GetText("NO HIT"); 
          case WinConditionType.KillEnemiesType: {
            // Kill Soldiers __1__/__2__
            string end_s = "";
            if (string.IsNullOrEmpty(winTag)) {
              end_s = (winValue > 1) ? "Enemy_plural" : "Enemy";
              return LocalizationManager.GetText("objective_kill_type_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(end_s));
            }
            end_s = (winValue > 1) ? winTag +"_plural" : winTag;
            return LocalizationManager.GetText("objective_kill_type_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(end_s));
          }
          case WinConditionType.PickItems: 
            return LocalizationManager.GetText("objective_item_type_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(winTag));
          case WinConditionType.GetPoints:
            return LocalizationManager.GetText("objective_points_f2").Replace("__0__", winValue.ToString()); 
          case WinConditionType.GetCoins:
            return LocalizationManager.GetText("objective_coins_f2").Replace("__0__", winValue.ToString());  
          case WinConditionType.UseSpecialAttack: {
            // Kill Soldiers __1__/__2__
            string end_s = (winValue > 1) ? "special_attack_plural" : "special_attack";
            return LocalizationManager.GetText("objective_special_attack_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(end_s)).Replace("__2__", LocalizationManager.GetText(winTag));
          }
          case WinConditionType.DoFatality: {
            string end_s = (winValue > 1) ? "divine_punishment_plural" : "divine_punishment";
            return LocalizationManager.GetText("objective_fatality_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(end_s)); 
          }
          default: return "ToStringFormat2 :: DONT KNOW??!?!";
        }
      }
		}
    public List<LevelWinCondition> levelWinConditions;
		
		public Rect secureZone;
		public Rect collisionZone;
		
		public int continuePrice;
		[System.Serializable]
		public class WeaponOffer {
        public string waeponPath;
        public string weaponConfig;
        public int weaponPrice;
        public Sprite weaponThumb;
		}
    [SerializeField]
    public WeaponOffer[] weaponOffers;
		
		[System.Serializable]
		public class DialogueBox {
        public Sprite image;
        public string charName;
        public bool showOnTheRight;
        public string message;
		}
    public List<DialogueBox> beginLvlDialogue;
    public List<DialogueBox> endLvlDialogue;

    public int bonusPrice;
    public string[] bonusPerksGifts;

    public List<PoolManager.CachePoolData> gameObjectPoolList;
    
	}
  
	//----------------------------------------
	// Data Storage and Sync with Server
	//----------------------------------------
	
	[System.Serializable]
	public class UserData {
    public string _id = "0";
    public string user_name = "Judas";
    public int char_selected = 0;
    public int num_sessions;
    public float time_played;
    private float last_time_added = 0;
    
    public string config_version = "0";
    
    public bool money_buy_done = false;
    
    // coins
		public int coins = 0;
    [HideInInspector]
		public int gift_stars;
		
		public int souls = 0;
		public System.DateTime next_souls_date;
    public int souls_current_day = 1;
		public int free_weapon;
		
		private const int souls_hour_reset = 15; // ex.: 10 -> 10am on east?
				
	  public int xp;
	  public int level = 1; // KINGDOM RANKS LEVEL: New Heavenly Jerusalem;
		
		// -- level records: list
		[System.Serializable]
		public class LevelRecord {
			public int level_id;
			public int points;
			public int stars;
			public int times_played;
		}
    public List<LevelRecord> levelRecords = new List<LevelRecord>();
    
    [SerializeField]
    public List<SocialUserInfo> social_logins = new List<SocialUserInfo>();
    [SerializeField]
    public List<SocialUserInfo> social_friends = new List<SocialUserInfo>();
    
    public int last_level_played = -1; // -1 = continue, 0 = tutorial, N = last stage played
    public bool push_notif_active = true;
    
    // tutorials!
    public bool lvlUpTutorialFirstVisit = true;
    public bool upgradesTutorialFirstVisit = true;
    public bool reliquaeTutorialFirstVisit = true;
		
		// PERKS!
    public float sfxVol = 0.5f;
    public float musicVol = 0.5f;
    [SerializeField] public Dictionary<string, int> user_perks = new Dictionary<string, int>();
		
		// cached effects of the user perks
    private Dictionary<string,float> perk_effects = new Dictionary<string, float>();
    private Dictionary<string,string> perk_info = new Dictionary<string, string>();
    public void ApplyUserPerks(ModelInfo _model_jesus, ModelInfo _model_judas) {
      foreach(string perk_name in perk_effects.Keys) {
        // remove _judas from jesus model!
        int px_js = perk_name.IndexOf("_js");
        int px_jd = perk_name.IndexOf("_jd");
        if (px_js > -1) _model_jesus.SetFloat(perk_name.Remove(px_js), perk_effects[perk_name]);
        else if (px_jd > -1) _model_judas.SetFloat(perk_name.Remove(px_jd), perk_effects[perk_name]);
        else {
          _model_jesus.SetFloat(perk_name, perk_effects[perk_name]);
          _model_judas.SetFloat(perk_name, perk_effects[perk_name]);
        }
      }
      foreach(string perk_name in perk_info.Keys) {
        _model_jesus.SetString(perk_name, perk_info[perk_name]);
      }
    }

    // when user perk if changed
    public void CachePerksEffects() {
      perk_effects.Clear();
      perk_info.Clear();
      foreach(string perk_name in user_perks.Keys) {
        for (int grade = 0; grade <= user_perks[perk_name]; grade++) {
          GameManager.PlayerPerk.PerkGrade perk_grade = GameManager.GetPerkGrade(perk_name, grade);
          
          // return null safe
          if (perk_grade == null) continue;
          
          // cache accum effect values
          if (!perk_grade.isImmediate) //dont accum gift
          foreach(string perk_item in perk_grade.effects.Keys) {
            float accum_value;
            if (!perk_effects.TryGetValue(perk_item, out accum_value)) accum_value = 0;
            switch(perk_grade.effectAccumType) {
              case PlayerPerk.PerkGrade.PerkEffectAccumType.Override: 
                perk_effects[perk_item] = perk_grade.effects[perk_item];
              break;
              case PlayerPerk.PerkGrade.PerkEffectAccumType.Multiply:
                perk_effects[perk_item] = (accum_value == 0?1:accum_value) * perk_grade.effects[perk_item];
              break;
              default:
                perk_effects[perk_item] = accum_value + perk_grade.effects[perk_item];
              break;
            }
          }
          
          // cache acum info
          if (!perk_grade.isImmediate)
          foreach(string perk_item in perk_grade.info.Keys) {
            perk_info[perk_item] = perk_grade.info[perk_item];
          }
        }
      }
    }
    
    /// PURE INLINE. IMMEDIATE SO GIVE COINS, RELIC, FREE WEAPONS, STARS and any other immediate effect to PERK CFG!
    public void DoImmediatePerk(string perk_name) {    
      GameManager.PlayerPerk.PerkGrade perk_grade = GameManager.GetPerkGrade(perk_name, user_perks[perk_name]);
      if (perk_grade == null) return;
      if (perk_grade.isImmediate) {
        // Perk Type: Immediate, the effect key names what to give and its float value how much
        foreach(string key in perk_grade.effects.Keys) {
          switch(key) { 
            case "coins":
              user_coins += (int)perk_grade.effects[key];
              break;
            case "stars":
              gift_stars += (int)perk_grade.effects[key];
              SocialManager.ReportScore(GameManager.game_user.stars, "com.veldezo.fistofjesus.board.totalstars");
              break;
            case "free_weapon":
              free_weapon += (int)perk_grade.effects[key];
              break;
            case "relic":
              GiveRelic(GameManager.relic_list[(int)perk_grade.effects[key]].name);
              break;
          }
        }
        
        // secure!?
        if (perk_grade.level > level) user_perks[perk_name]--;
      }
    }
    
    public bool HasPerkGrade(string _perk_name, int _grade = 0) {
      return UserPerkGrade(_perk_name) >= _grade;
    }
    
    // -1 if the user doesn't own the perk
    public int UserPerkGrade(string _perk_name) {
      return user_perks.ContainsKey(_perk_name) ? user_perks[_perk_name] : -1;
    }
    
    // buys (or gives if free) the given grade, or the next one when grade is negative
    public bool GivePerk(string _perk_name, int _grade = -1) {
      int new_grade = _grade;
      if (new_grade < 0) new_grade = user_perks.ContainsKey(_perk_name) ? user_perks[_perk_name] + 1 : 0;
      GameManager.PlayerPerk.PerkGrade perk_grade = GameManager.GetPerkGrade(_perk_name, new_grade);
      if (perk_grade != null && (level >= perk_grade.level || perk_grade.isImmediate)) {
        if (user_coins >= perk_grade.price) {
          if (perk_grade.price > 0) {
            Dictionary<string, string> buy_results = new Dictionary<string, string>();
            buy_results["userID"] = GameManager.game_user._id;
            buy_results["buy_code"] = _perk_name;
            buy_results["game_time"] = GameManager.game_user.game_time.ToString();
            buy_results["coins_earned"] = GameManager.game_user.user_coins.ToString();
            buy_results["price"] = perk_grade.price.ToString();
            FlurryAgent.Instance.fLogEvent("buy_done", buy_results);
            user_coins -= perk_grade.price;
          }
          user_perks[_perk_name] = new_grade;
          CachePerksEffects();
          DoImmediatePerk(_perk_name);
          if (user_perks[_perk_name] < 0) user_perks.Remove(_perk_name);
          SaveUser();
          return true;
        }
        DebugConsole.Log("NO MONEY");
      }
      return false;
    }
		
	  #region Relics!
    public List<string> relicList = new List<string>();

	  public bool HasRelic(string relic_name) {
      return relicList.Contains(relic_name);
	  }
    
    public bool HasRelicCollection(int _collection) {
      if (GameManager.relic_list == null || GameManager.relic_list.Count <= 0) return false;
      foreach(GameManager.RelicInfo relic in GameManager.relic_list) {
        if (relic.collection == _collection) {
          if (!HasRelic(relic.name)) return false;
        }
      }
      return true;
    }

	  public bool GiveRelic(string relic_name) {
      if(!HasRelic(relic_name)) {
        relicList.Add(relic_name);
        // Relic0X achievement
        int unique_relics_number = relicList.Count;        
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.relic00", unique_relics_number);
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.relic01", unique_relics_number);
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.relic02", unique_relics_number);
        SaveUser();
        return true;
      }
      return false;
	  }
    
    public bool BuyRelic(string relic_name) {            
      if(!HasRelic(relic_name)) {
        // find relic info
        RelicInfo my_relic = null;
        foreach(RelicInfo r in GameManager.relic_list) {
          if (relic_name == r.name) { my_relic = r; break; }
        }
        if (my_relic == null) return false;
        
        // Check if user got money
        if(user_coins >= my_relic.price) {
          Dictionary<string, string> buy_results = new Dictionary<string, string>();
          buy_results["userID"] = GameManager.game_user._id;
          buy_results["buy_code"] = relic_name; // locale key
          buy_results["game_time"] = GameManager.game_user.game_time.ToString();
          buy_results["coins_earned"] = GameManager.game_user.user_coins.ToString();
          buy_results["price"] = my_relic.price.ToString();
          FlurryAgent.Instance.fLogEvent("buy_done", buy_results);
          // buy OK
          user_coins -= my_relic.price;
		      GiveRelic(relic_name);
          return true;
        } else DebugConsole.Log("NO MONEY");
      }
      return false;
    }
	  #endregion
    
    #region Miracles
    public bool IsMiracleWorked(int _level) {
      return miracles_worked.Contains(_level);
    }
    
    public void WorkMiracle(int _level) {
      if (!IsMiracleWorked(_level)) {
        miracles_worked.Add(_level);
        SaveUser();
      }
    }
    #endregion
    
    #region Level records
    public LevelRecord GetLevelRecord(int _id) {
      foreach(LevelRecord record in levelRecords) {
        if (record.level_id == _id) return record;
      }
      // not played yet
      LevelRecord new_record = new LevelRecord();
      new_record.level_id = _id;
      new_record.points = 0;
      new_record.stars = -1;
      return new_record;
    }
    
    public void SetLevelRecord(LevelRecord _new_record) {
      LevelRecord record = GetLevelRecord(_new_record.level_id);
      bool is_new = record.stars < 0;
      record.level_id = _new_record.level_id;
      record.points = Mathf.Max(record.points, _new_record.points);
      record.stars = Mathf.Max(record.stars, _new_record.stars);
      if (record.points > 0) SocialManager.UpdateOwnScore(record.level_id, record.points);
      if (is_new) {
        levelRecords.Add(record);
        Debug.Log("RECORD!!!! new record for level " + record.level_id);
      }
      
      // level won: report scores and achievements
      if (_new_record.stars > 0) {
        SocialManager.ReportScore(_new_record.points, "com.veldezo.fistofjesus.board.ptslvl" + (_new_record.level_id + 1).ToString("00"));
        
        int total_points = 0;
        foreach(LevelRecord level_record in levelRecords) {
          if (level_record.stars > 0) total_points += level_record.points;
        }
        SocialManager.ReportScore(total_points, "com.veldezo.fistofjesus.board.totalscore");
        
        int three_stars_levels = 0;
        foreach(LevelRecord level_record in levelRecords) {
          if (level_record.stars >= 3) three_stars_levels++;
        }
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.3starslvl00", three_stars_levels);
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.3starslvl01", three_stars_levels);
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.3starslvl02", three_stars_levels);
        
        SocialManager.ReportScore(stars, "com.veldezo.fistofjesus.board.totalstars");
      }
      SaveUser();
    }
    
    // highest level won, -1 if none
    public int LastLevelOpen() {
      int last_open = -1;
      foreach(LevelRecord record in levelRecords) {
        if (record.stars > 0 && record.level_id > last_open) last_open = record.level_id;
      }
      return last_open;
    }
    #endregion
    
    #region Game queries /System/
    public float game_time {
      get {
        time_played += TimeManager.time - last_time_added; // returns from server time (we cheat)
        last_time_added = TimeManager.time;
        return time_played;
      }
    }
    public int user_coins {
      get {return coins;}
      set {
                
        // Someone is buying somethink, var with negative value!
        int buyValue = coins - value;
        if (coins - buyValue > 0)
        {
            coins = value;
        }
        else
        {
            coins = 0;
        }
        if(buyValue < 0)
        {
            FX.SpawnNewFX("FX/buysomething_fx", MainMenu.GetMenuCoinIcon());
        }
        if (buyValue != 0) SaveUser();
      }
    }
    public int stars {
      get {
        if (levelRecords == null) return 0;
        int starTot = gift_stars;
        foreach(LevelRecord record in levelRecords) starTot += record.stars;
        return starTot;
      }
    }
    
    private void CheckSoulsDate() {
      // check for level
      if (souls >= SoulsTargetForToday()) {
        souls = -1;
				GivePerk("perk_daily_day"+souls_current_day.ToString("0"));
      }
      
      // retro!
      if ((next_souls_date-System.DateTime.Now).TotalSeconds < 0) {
        if (souls < 0) {
          souls_current_day++;
          if (souls_current_day > 5) {
            if (HasRelic("No8Ball")) {
							user_perks["perk_daily_day5"] = 0;
						}
            souls_current_day = 1;
          }
        } else {
          souls_current_day = 1;
        }
        souls = 0;
        next_souls_date = System.DateTime.Today.Date.AddDays(1).AddHours(souls_hour_reset);
      }
    }
    
    public int SoulsCurrentDay() {
      CheckSoulsDate();
      return souls_current_day;
    }
    
    public string SoulsTimeString() {
      System.TimeSpan ts = next_souls_date - System.DateTime.Now;
      return ts.Hours+"h "+ts.Minutes+"m "+ts.Seconds+"s";
    }
    
    public int SoulsTargetForToday() {
      if (souls_current_day > GameManager.daily_kills_count_list.Count) return 9999;
      return GameManager.daily_kills_count_list[souls_current_day-1];
    }
    
    // get cached sould for the day, usually we are always calling savedSouls, but even if something
    // goes wrong like somebody adding souls this returns the correct previous number (usually we save the level with it too)
    public int saved_souls {
      get {
        CheckSoulsDate();
        return (souls < 0 ? SoulsTargetForToday() : souls);
      }
      set {
        if (souls >= 0)
          souls = value;
        CheckSoulsDate();
      }
    }
    
    public int PointsForNextLevel() {
      return (13 * level) * (level +1);
    }
    #endregion
    
    #region Social extra
    [System.Serializable]
    public class SocialUserInfo {
      public string service;
      public string id;
    }
    
    public void CleanSocialFriends(string _platform) {
      for (int i = social_friends.Count-1; i>=0; i--) {
        if (social_friends[i].service == _platform) social_friends.RemoveAt(i);
      }
    }
    
    // same id must not be repeated
    public void AddSocialFriend(string _platform, string _id) {
      bool found = false;
      for (int i = social_friends.Count-1; i>=0; i--) {
        if (social_friends[i].service == _platform)
        if (social_friends[i].id == _id) {
          found = true;
          break;
        }
      }
      if (!found) {
        Debug.Log(":SOCIAL: new friend "+_platform+" : "+_id);
        SocialUserInfo item = new SocialUserInfo();
        item.service = _platform;
        item.id = _id;
        social_friends.Add(item);
      }
    }
    #endregion
    
    
		#region Miracles
    public List<int> miracles_worked = new List<int>(); // list of all miracles worked
    #endregion
        
		#region Achievements!
		//new ID system to be compatible with Cloud Services
		public List<SocialManager.MutantAchievement> achievementList = new List<SocialManager.MutantAchievement>();
		public SocialManager.MutantAchievement UserAchievement(string achievement_id)
		{
      for(int i = 0; i < achievementList.Count; i++) {
        if (achievementList[i].id == achievement_id) return achievementList[i];
      }
			return null;
		}
		#endregion
		
    // Language
    public string user_language = string.Empty;

    // Locating
    public string promo_code = string.Empty;

  	#region Serialize

    public string SerializeToJson() {
      return JSON.DumpToJSON(this).serialized;
    }

    public void DeserializeFromJson(string user_json) {
      JSON parsed_json = new JSON();
      parsed_json.serialized = user_json;
      JSON.LoadFromJSON(this, parsed_json);
    }

		/* SAVE */
		public void SaveUser()
		{	
			float app_time = game_time; // LAST TIME PLAYED SAVE
			string json_url = Application.persistentDataPath+"/FoJ_user.json";
			if (user_perks.Count <= 0) {
				Debug.Log(":USER: dont save, user cleaned!");
				return;
			}
			ConfigManager.SaveEncryptedConfig(json_url, SerializeToJson());
		}
    // SERIALIZE LOAD USER FILE HERE AND SERVER CAN LATER UPDATE
    public void LoadUserFile() {
      string user_json = null;
      
      string json_url = Application.persistentDataPath+"/FoJ_user.json";
      if (System.IO.File.Exists(json_url)) {
        user_json = ConfigManager.LoadEncryptedConfig(json_url);
      }
      
      // no user?
      if(string.IsNullOrEmpty(user_json)) {
        // empty user json
        user_json = "{\"end\" : \"KO\"}";
      }
      
      // get data from user FILE
      DeserializeFromJson(user_json);
      
      //num_session
      num_sessions++;
    }
		#endregion
  }
}
