/*
 * Keeps one countdown per gamepad. Vibrate starts the rumble and sets its seconds, and Update,
 * called each frame by ScreenManager, subtracts the elapsed time and stops the pad when its
 * countdown reaches zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AlterEgo2 {
	// The gamepads' rumble, stopped again after the time asked for
	public static class VibrationManager {
		static float[] timeLeft = new float[4];
		static bool enabled = true;

		public static void Vibrate(PlayerIndex playerIndex, float left, float right, float seconds) {
			// While disabled, no rumble starts and no timer is set.
			if (!enabled) return;
			GamePad.SetVibration(playerIndex, left, right);
			timeLeft[(int)playerIndex] = seconds;
		}

		public static void Update(GameTime gameTime) {
			for (int i = 0; i < timeLeft.Length; i++) {
				if (timeLeft[i] <= 0) continue;
				timeLeft[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (timeLeft[i] <= 0) GamePad.SetVibration((PlayerIndex)i, 0, 0);
			}
		}

		public static void CancelAll() {
			for (int i = 0; i < timeLeft.Length; i++) {
				timeLeft[i] = 0;
				GamePad.SetVibration((PlayerIndex)i, 0, 0);
			}
		}

		public static void Disable() {
			// Rumble already running keeps going until its timer stops it.
			enabled = false;
		}

		public static void Enable() {
			enabled = true;
		}
	}
}
