using UnityEngine;

/// <summary>
/// Real (unscaled) time, the game's delta time, and countdown timers on either clock.
/// </summary>
static public class TimeManager {
	// unscaled seconds: runs while the game is paused (timeScale 0)
	static public float time { get { return Time.realtimeSinceStartup; } }
	// game delta, scaled by timeScale
	static public float game_dt { get { return Time.deltaTime; } }

	/// <summary>
	/// Countdown on real time or game time; while paused it does not run.
	/// </summary>
	public class Timer {
		private bool real_time;
		private float end_time;
		private bool paused;
		private float paused_remaining;

		public Timer(bool real_time, float seconds) {
			this.real_time = real_time;
			Reset(seconds);
		}

		private float Now() {
			return real_time ? TimeManager.time : Time.time;
		}

		public void Reset(float seconds) {
			end_time = Now() + seconds;
			paused = false;
		}

		public bool HasElapsed() {
			return Remaining() <= 0f;
		}

		public void Pause() {
			if (paused) return;
			paused_remaining = Remaining();
			paused = true;
		}

		public void Resume() {
			if (!paused) return;
			end_time = Now() + paused_remaining;
			paused = false;
		}

		public float Remaining() {
			return paused ? paused_remaining : end_time - Now();
		}
	}
}
