/*
 * Fills a button's charge bar toward a target read from the player model and enables the button
 * with a blink once it is full. The charge is stored in the material's _LimitY as charge - 1, read
 * back each frame, and written to the model while the target isn't 1.
 */
using UnityEngine;

public class UIChargeButton : MonoBehaviour 
{
	public string chargeValueName;
	private float current_charge;
	private float destiny_charge;
	private Material charge_material;
    public float blinkOnTime = 0.1f;
    public float blinkOffTime = 0.1f;
    public int blinkMax = 3;
	private mUIButton _but;
    private bool boing = false;
    private Animator _anim;
    private float last_charge_speedup = 0f;

    public Color blinkColor;
    private int blinkCount = 0;
    private TimeManager.Timer blink_timer;
    private bool is_blinking;


    // Use this for initialization
    void Start () 
	{
        _anim = GetComponent<Animator>();
        _but = GetComponent<mUIButton>();
        current_charge = 0f;
		charge_material = transform.FindChild("sprites/b_charge_sprite").renderer.material;
        blink_timer = new TimeManager.Timer(false, -1f);
    }
	
	// Update is called once per frame
	void Update () 
	{
        if (!LevelManager.game_player) return;
        destiny_charge = LevelManager.game_player_model.GetFloat(chargeValueName);
		// Reads the charge back from the material, e.g. a _LimitY of -0.4 gives 0.6.
		current_charge = charge_material.GetFloat("_LimitY") + 1f;
        // A target of exactly 1 that is above the current charge starts the updating animation
        // once.
        if (!boing && current_charge < destiny_charge && destiny_charge == 1f)
        {
            boing = true;
            _anim.Play("button_updating");
        }
        else if (current_charge > destiny_charge && destiny_charge == 0f)
        {
            current_charge = destiny_charge;
        }
        
		float ft = LevelManager.game_player_model.GetFloat(chargeValueName + "_time");
		float speedup = LevelManager.game_player_model.GetFloat("special.charge_speedup");
		if (speedup > 0f)
		{
            ft *= 1f - speedup;
        }
		// The fill time is at least one second of game time; a speedup of 0.25 turns 8 seconds
		// into 6. A jump to full (boing) fills almost at once.
		ft = Mathf.Max(1f, ft);
        if (boing)
        {
            ft *= 0.0001f;
        }
		if (current_charge < 1f)
		{
			// The rate is game_dt/ft per frame, so an empty bar fills in ft seconds of game time.
			current_charge = Mathf.MoveTowards(current_charge, 1f, TimeManager.game_dt/ft);
		}
		
		if (current_charge >= 1f)
		{
            if (boing && _but.IsActive())
            {
                _anim.Play("button_stop_updating");
                boing = false;
            }

            // On first reaching full, the button is enabled and the first blink-on starts.
            if (!_but.IsActive())
			{
				_but.SetActiveButton(true);
				//Blink
                charge_material.SetColor("_Color", blinkColor);
                blink_timer.Reset(blinkOnTime);
                is_blinking = true;
				blinkCount = 0;
			}
			if (blink_timer.HasElapsed())
			{
				// A blinkMax of 0 or less blinks forever; otherwise each on-then-off pair counts
				// one, and the bar stops on black after blinkMax pairs, e.g. 3.
				if (blinkMax <= 0 || blinkCount < blinkMax)
                {
					if (!is_blinking)
					{
						charge_material.SetColor("_Color", blinkColor);
	                    blink_timer.Reset(blinkOnTime);
	                    is_blinking = true;
					}
					else
					{
						blinkCount++;
						charge_material.SetColor("_Color", Color.black);
						blink_timer.Reset(blinkOffTime);
						is_blinking = false;
					}
               }
            }
		} 
		else if (current_charge < 1f && _but.IsActive())
        {
			// Dropping below full disables the button and sets the color back to black.
			_but.SetActiveButton(false);
			charge_material.SetColor("_Color", Color.black);
		}
		
		
		charge_material.SetFloat("_LimitY", -1f + current_charge);
		if (destiny_charge != 1f)
		{
			LevelManager.game_player_model.SetFloat(chargeValueName, current_charge);
		}
	}
    
}
