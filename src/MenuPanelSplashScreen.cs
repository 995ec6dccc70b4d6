/*
 * Animation events play sounds, and the end event starts menu music and arms a key wait; the first
 * key press then loads the menu with ads off.
 */
using UnityEngine;

public class MenuPanelSplashScreen : MonoBehaviour 
{
	bool waiting_click = false;
	
	void OnEnable()
	{
		waiting_click = false;
		GameManager.UpdateMusicAndSFXConfiguration();
	}
	
	void Update()
	{
		if (waiting_click && Input.anyKeyDown)
		{
			waiting_click = false;
			GameManager.showAds = false;
            GameManager.LoadMenu(false);
		}	
	}
	
	public void SoundEvent(AnimationEvent evnt_data)
	{
		AudioClip audio_clip = evnt_data.objectReferenceParameter as AudioClip;
		AudioManager.PlaySound (audio_clip, false, "SFX");
	}
	
	public void EndSplashAnim()
	{
		waiting_click = true;
		AudioManager.PlayMusic(MainMenu.GetMainMenuMusic(), "Music", false);
	}
}
