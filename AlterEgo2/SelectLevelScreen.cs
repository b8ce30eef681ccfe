/*
 * Lists one button per shipped level over level 0, which runs with its free camera behind them. Up
 * and Down move the single selection with wrap-around, Enter or a tap opens a level, and Escape or
 * Back returns to the menu. Each choice plays a sound, sets nextScreen and fades out; once the
 * screen is Hidden, the next screen replaces it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace AlterEgo2 {
	class SelectLevelScreen : Screen {
		/// <summary>
		/// Its own content manager, unloaded with the screen, holds the button texture.
		/// </summary>
		ContentManager content;
		Level level;
		Texture2D buttonTexture;
		List<SimpleButton> buttons = new List<SimpleButton>();
		Screen nextScreen;

		public SelectLevelScreen() {}

		public override void Unload() {
			level.Dispose();
			content.Unload();
		}

		public override void LoadContent() {
			content = new ContentManager(ScreenManager.Game.Services, "Content");
			buttonTexture = content.Load<Texture2D>("buttonTexture1");

			// One button a shipped level
			for (int n = 1; n <= GameplayScreen.LastLevel; n++) {
				// A fresh copy on each pass, because the for variable is shared by every delegate;
				// without it, every button would open level 4.
				int levelNum = n;
				// The buttons are staggered: level 1 at (250, 80), level 2 at (230, 180), level 3
				// at (250, 280).
				SimpleButton button = new SimpleButton(new Vector2(n % 2 == 0 ? 230 : 250, n * 100 - 20), "Level " + n, buttonTexture);
				button.Tapped += delegate { OpenLevel(levelNum); };
				buttons.Add(button);
			}
			// Exactly one button must stay selected, because the arrow and Enter handling look it
			// up and fail when none is.
			buttons[0].selected = true;

			level = new Level(ScreenManager.Game.Services, ScreenManager);
			level.LoadLevel(0, false);
			level.worldY = 300;
			ScreenManager.PlaySong("music/menu", "menu");

			// Drops taps queued before the screen opened, so the tap that led here can't press a
			// button.
			while (TouchPanel.IsGestureAvailable) {
				TouchPanel.ReadGesture();
			}
			ScreenManager.Game.ResetElapsedTime();
		}

		public override void Update(GameTime gameTime) {
			level.UpdateFreeCamera(gameTime);
			level.player.localPM.Update(gameTime);

			if (screenState == ScreenState.Hidden) {
				ScreenManager.AddScreen(nextScreen);
				ScreenManager.RemoveScreen(this);
				return;
			}
			if (screenState != ScreenState.Active) return;

			if (ScreenManager.KeyPressed(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) {
				level.swapSound.Play(ScreenManager.sound, 0, 0);
				screenState = ScreenState.FadeOut;
				nextScreen = new MenuScreen();
				return;
			}

			int step = ScreenManager.KeyPressed(Keys.Down) ? 1 : ScreenManager.KeyPressed(Keys.Up) ? -1 : 0;
			if (step != 0) {
				level.bridgeSound.Play(ScreenManager.sound, -1, 0);
				int n = buttons.FindIndex(b => b.selected);
				buttons[n].selected = false;
				// With 3 buttons, Down on the last wraps to (2 + 1 + 3) % 3 = 0, and Up on the
				// first wraps to 2.
				buttons[(n + step + buttons.Count) % buttons.Count].selected = true;
			}
			if (ScreenManager.KeyPressed(Keys.Enter)) {
				buttons.Find(b => b.selected).Tap();
			}

			foreach (SimpleButton button in buttons) {
				button.Update(gameTime);
			}
			while (TouchPanel.IsGestureAvailable) {
				GestureSample gesture = TouchPanel.ReadGesture();
				if (gesture.GestureType == GestureType.Tap) {
					foreach (SimpleButton button in buttons) {
						button.CheckForTap(new Point((int)gesture.Position.X, (int)gesture.Position.Y));
					}
				}
			}
		}

		public override void Draw(GameTime gameTime) {
			ScreenManager.GraphicsDevice.Clear(Color.Blue * 0.2f);
			SpriteBatch batch = ScreenManager.SpriteBatch;
			level.Draw(batch, false);

			batch.Begin();
			foreach (SimpleButton button in buttons) { button.Draw(batch, ScreenManager.BlankTexture, ScreenManager.Font, 0.6f); }
			batch.End();
		}

		private void OpenLevel(int levelNum) {
			// Once a target is set, further taps during the fade neither change it nor replay the
			// sound.
			if (nextScreen != null) return;
			level.swapSound.Play(ScreenManager.sound, 0, 0);
			screenState = ScreenState.FadeOut;
			nextScreen = new IntroScreen(levelNum);
		}
	}
}
