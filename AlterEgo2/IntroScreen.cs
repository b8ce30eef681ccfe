/*
 * Shows "Level n" centred on black for 90 frames, then fades out and, once Hidden, replaces itself
 * with the GameplayScreen for that level.
 */
using Microsoft.Xna.Framework;

namespace AlterEgo2 {
	// Shows the level's number, then hands on to the screen that plays it
	class IntroScreen : Screen {
		const int ShowTime = 90;
		int levelNum;
		int count = 0;

		public IntroScreen(int levelNum) {
			this.levelNum = levelNum;
		}

		public override void Update(GameTime gameTime) {
			count++;
			// The equality fires once, because count keeps growing during the fade.
			if (count == ShowTime) {
				screenState = ScreenState.FadeOut;
			}
			if (screenState == ScreenState.Hidden) {
				ScreenManager.AddScreen(new GameplayScreen(levelNum));
				ScreenManager.RemoveScreen(this);
			}
		}

		public override void Draw(GameTime gameTime) {
			ScreenManager.GraphicsDevice.Clear(Color.Black);
			ScreenManager.SpriteBatch.Begin();
			ScreenManager.DrawShadowStringOutro(new Vector2(400, 220), "Level " + levelNum, Color.White);
			ScreenManager.SpriteBatch.End();
		}
	}
}
