/*
 * Plays clips through AudioSource components on one GameObject that is made on first use and kept
 * across scene loads. There is one reusable source per sound category plus one music source.
 * Volume is read from category_values only when a clip starts, so a changed value reaches music
 * that is already playing only through SetCurrentMusicVolume.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays sounds and music through AudioSources on an "AudioManager" object, at the volume of
/// their category ("SFX", "Music"; 1 when unset).
/// </summary>
static public class AudioManager {
	static private Dictionary<string, float> category_values = new Dictionary<string, float>();
	static private Dictionary<string, AudioSource> sound_sources = new Dictionary<string, AudioSource>();
	static private GameObject audio_object;
	static private AudioSource music_source;
	static private string music_category;

	static private AudioSource NewSource() {
		// This is also true when the object was destroyed. Its sources then test false too, and
		// PlaySound and PlayMusic recreate them.
		if (!audio_object) {
			audio_object = new GameObject("AudioManager");
			Object.DontDestroyOnLoad(audio_object);
		}
		return audio_object.AddComponent<AudioSource>();
	}

	static private void Play(AudioSource source, AudioClip clip, bool loop, string category) {
		source.clip = clip;
		source.loop = loop;
		source.volume = GetAudioCategoryValue(category);
		source.Play();
	}

	// one source a category
	static public void PlaySound(AudioClip clip, bool loop, string category) {
		if (!clip) return;
		AudioSource source;
		// The category's source is reused, so a new sound in that category cuts off the previous
		// one.
		if (!sound_sources.TryGetValue(category, out source) || !source) {
			source = NewSource();
			sound_sources[category] = source;
		}
		Play(source, clip, loop, category);
	}

	static public void PlayMusic(AudioClip clip, string category, bool loop = true) {
		if (!clip) return;
		if (!music_source) music_source = NewSource();
		music_category = category;
		Play(music_source, clip, loop, category);
	}

	static public void SetAudioCategoryValue(string category, float value) {
		category_values[category] = value;
	}

	static public float GetAudioCategoryValue(string category) {
		float value;
		return category_values.TryGetValue(category, out value) ? value : 1f;
	}

	// reapplies the music category volume to the playing music
	static public void SetCurrentMusicVolume() {
		if (music_source) music_source.volume = GetAudioCategoryValue(music_category);
	}
}
