/*
 * Loads the level in LoadContent and runs it every frame. Only while the screen is Active does it
 * check Escape, then completion, then the hero's death, to pick the next screen and fade out. Once
 * the fade leaves the screen Hidden, the next screen is added and this one is removed, which stops
 * the walk and ladder sounds and disposes the level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AlterEgo2 {
	// Plays one level
	class GameplayScreen : Screen {
		// The last shipped level: after it comes the outro
		public const int LastLevel = 3;
		// Frames the hero's fall shows before the level starts again
		const int DeadTime = 60;

		int levelNum;
		Level level;
		Screen nextScreen;

		public GameplayScreen(int levelNum) {
			this.levelNum = levelNum;
		}

		public override void LoadContent() {
			level = new Level(ScreenManager.Game.Services, ScreenManager);
			level.LoadLevel(levelNum, false);
			// Keeps the loading time out of the first frame's elapsed time.
			ScreenManager.Game.ResetElapsedTime();
		}

		public override void Unload() {
			level.walkInstance.Stop();
			level.ladderInstance.Stop();
			level.Dispose();
		}

		public override void Update(GameTime gameTime) {
			if (screenState == ScreenState.Hidden) {
				ScreenManager.AddScreen(nextScreen);
				ScreenManager.RemoveScreen(this);
				return;
			}
			level.Update(gameTime);
			if (screenState != ScreenState.Active) return;

			if (ScreenManager.KeyPressed(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) {
				nextScreen = new SelectLevelScreen();
			} else if (level.levelCompleted) {
				// Level 2 leads to IntroScreen(3); level 3, LastLevel, leads to the outro.
				nextScreen = levelNum < LastLevel ? new IntroScreen(levelNum + 1) : new OutroScreen();
			} else if (level.player.isDead && level.player.deadCount > DeadTime) {
				nextScreen = new GameplayScreen(levelNum);
			}
			if (nextScreen != null) screenState = ScreenState.FadeOut;
		}

		public override void Draw(GameTime gameTime) {
			ScreenManager.GraphicsDevice.Clear(Color.Blue * 0.2f);
			level.Draw(ScreenManager.SpriteBatch, true);
		}
	}
}
