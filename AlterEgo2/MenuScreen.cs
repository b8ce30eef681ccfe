/*
 * Shows the main menu over an animated backdrop. LoadContent builds four buttons and loads level 0
 * as scenery. Update spawns drifting particles, moves the single selection with Up and Down, and
 * fires the selected button on Enter or any tapped button on touch. Draw layers the level, pulsing
 * flares and the buttons. Button handlers play a click, store the screen to open in nextScreen and
 * request a fade-out; once the state reads Hidden, Update adds that screen and removes this one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System.Xml.Linq;

namespace AlterEgo2 {
	class MenuScreen : Screen {
		ContentManager content;
		/// <summary>
		/// Frame counter, raised once per Update; it drives the particle spawn cycle and the flare
		/// pulse in Draw.
		/// </summary>
		int count = 0;
		Level level;
		Texture2D logo;
		Texture2D buttonTexture1, buttonTexture2;
		Texture2D blank;
		Texture2D flareTexture, flareTexture2;
		KeyboardState nowState, preState;
		List<SimpleButton> buttons = new List<SimpleButton>();
		Screen nextScreen;
		Random rnd = new Random();

		public MenuScreen() {}

		public override void Unload() {
			level.Dispose();
			content.Unload();
			blank.Dispose();
		}

		public override void LoadContent() {
			// Initialise content
			if (content == null) {
				content = new ContentManager(ScreenManager.Game.Services, "Content");
			}
			logo = content.Load<Texture2D>("logo");
			// A 1x1 white texture made in code rather than loaded, so Unload disposes it
			// separately from content.Unload.
			blank = new Texture2D(ScreenManager.GraphicsDevice, 1, 1);
			blank.SetData<Color>(new Color[] { Color.White });
			flareTexture = content.Load<Texture2D>("flare3");
			flareTexture2 = content.Load<Texture2D>("flare4");
			buttonTexture1 = content.Load<Texture2D>("buttonTexture1");
			buttonTexture2 = content.Load<Texture2D>("buttonTexture2");

			// Buttons are stacked 100 pixels apart at y 30, 130, 230 and 330. Only the first
			// starts selected, and the arrow-key code relies on exactly one being selected.
			int y = 30;
			SimpleButton button = new SimpleButton(new Vector2(230, y), "Start Game", buttonTexture1);
			button.selected = true;
			button.Tapped += StartGame;
			buttons.Add(button);
			y += 100;
			button = new SimpleButton(new Vector2(250, y), "Options", buttonTexture1);
			button.Tapped += Options;
			buttons.Add(button);
			y += 100;
			button = new SimpleButton(new Vector2(230, y), "Credits", buttonTexture2);
			button.Tapped += Credits;
			buttons.Add(button);
			y += 100;
			button = new SimpleButton(new Vector2(250, y), "Exit", buttonTexture2);
			button.Tapped += GameExit;
			buttons.Add(button);

			// Level 0 is loaded only to serve as the backdrop drawn behind the menu, with its
			// particle manager fed from Update.
			level = new Level(ScreenManager.Game.Services, ScreenManager);
			level.LoadLevel(0, false);
			level.worldY = 300;
			ScreenManager.LoadSettings();
			ScreenManager.PlaySong("music/menu", "menu");

			// Discards gestures queued before this screen appeared, so a tap left over from the
			// previous screen cannot press a menu button.
			while (TouchPanel.IsGestureAvailable) {
				TouchPanel.ReadGesture();
			}
			// Resetting elapsed time keeps the time spent loading from being seen as one long
			// frame by the next Update.
			ScreenManager.Game.ResetElapsedTime();
		}

		public override void Update(GameTime gameTime) {
			count++;
			// nowState has not been refreshed yet at this point, so the Escape check sees the
			// keyboard state read in the previous Update.
			GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
			// Exit the game when back is pressed.
			if (gamePadState.Buttons.Back == ButtonState.Pressed ||
							nowState.IsKeyDown(Keys.Escape)) {
				ScreenManager.Game.Exit();
			}

			preState = nowState;
			nowState = Keyboard.GetState();

			// Spawns one particle on three of every eight frames. Frame 0 spawns a white particle
			// rising from y 220, frame 1 a white one falling from y -300, and frame 2 a light blue
			// one rising. rnd.Next(-40, -10) yields -40 to -11, so the vertical speed is -3.2 to
			// -0.88, negated for the falling one; x lies from 0 to 799.
			if (count % 8 == 0) level.pm.SpawnParticle(new Particle(new Vector2(400 + rnd.Next(-400, 400), 220), new Vector2(0, rnd.Next(-40, -10) * 0.08f), Color.White, 500, 6, false));
			if (count % 8 == 1) level.pm.SpawnParticle(new Particle(new Vector2(400 + rnd.Next(-400, 400), -300), new Vector2(0, -rnd.Next(-40, -10) * 0.08f), Color.White, 500, 4, false));
			if (count % 8 == 2) level.pm.SpawnParticle(new Particle(new Vector2(400 + rnd.Next(-400, 400), 220), new Vector2(0, rnd.Next(-20, -10) * 0.08f), Color.LightBlue, 500, 2, false));
			level.UpdateFreeCamera(gameTime);
			level.player.localPM.Update(gameTime);

			// When the fade requested by a handler has reached Hidden, the queued nextScreen takes
			// this screen's place.
			if (screenState == ScreenState.Hidden) {
				ScreenManager.AddScreen(nextScreen);
				ScreenManager.RemoveScreen(this);
			}

			// Acting only when Down is held now but was up last frame makes one press move the
			// selection exactly one step. From the last of the four buttons the selection wraps to
			// the first.
			if (ScreenManager.keyState.IsKeyDown(Keys.Down) && ScreenManager.preKeyState.IsKeyUp(Keys.Down)) {
				level.bridgeSound.Play(ScreenManager.sound, -1, 0);
				for (int n = 0; n < buttons.Count; n++) {
					SimpleButton button = buttons[n];
					if (button.selected) {
						button.selected = false;
						if (n < buttons.Count - 1) {
							buttons[n + 1].selected = true;
						} else {
							buttons[0].selected = true;
						}
						// Without break the loop would reach the button just selected and advance
						// again, running the selection to the end of the list.
						break;
					}
				}
			}
			// Mirror of the Down case: Up on the first button wraps to the last.
			if (ScreenManager.keyState.IsKeyDown(Keys.Up) && ScreenManager.preKeyState.IsKeyUp(Keys.Up)) {
				level.bridgeSound.Play(ScreenManager.sound, -1, 0);
				for (int n = 0; n < buttons.Count; n++) {
					SimpleButton button = buttons[n];
					if (button.selected) {
						button.selected = false;
						if (n > 0) {
							buttons[n - 1].selected = true;
						} else {
							buttons[buttons.Count - 1].selected = true;
						}
						break;
					}
				}
			}
			// Taps whichever button is selected; its handler may start the fade to another screen.
			if (ScreenManager.keyState.IsKeyDown(Keys.Enter) && ScreenManager.preKeyState.IsKeyUp(Keys.Enter)) {
				foreach (SimpleButton button in buttons) {
					if (button.selected) button.Tap();
				}
			}

			foreach (SimpleButton button in buttons) {
				button.Update(gameTime);
			}
			// Reads every queued gesture so none carry over to the next frame, but only Tap
			// gestures are tested against the buttons.
			while (TouchPanel.IsGestureAvailable) {
				GestureSample gesture = TouchPanel.ReadGesture();
				Point point = new Point((int)gesture.Position.X, (int)gesture.Position.Y);
				if (gesture.GestureType == GestureType.Tap) {
					foreach (SimpleButton button in buttons) {
						button.CheckForTap(point);
					}
				}
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime) {
			ScreenManager.GraphicsDevice.Clear(Color.Blue * 0.2f);
			SpriteBatch batch = ScreenManager.SpriteBatch;
			level.Draw(batch, false);

			// Additive blending brightens the backdrop with four red flares at y 70, 170, 270 and
			// 370. They alternate left (x -450 to 350) and right (x 450 to 1250).
			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
			// Brightness follows the absolute cosine or sine of count * 0.01, which repeats about
			// every 314 frames. The constant phase offsets keep the four flares from pulsing in
			// step.
			batch.Draw(flareTexture, new Rectangle(-450, 70, 800, 40), Color.Red * (float)Math.Abs(Math.Cos(count * 0.01f)));
			batch.Draw(flareTexture2, new Rectangle(450, 170, 800, 40), Color.Red * (float)Math.Abs(Math.Sin(count * 0.01f + 160)));
			batch.Draw(flareTexture, new Rectangle(-450, 270, 800, 40), Color.Red * (float)Math.Abs(Math.Sin(count * 0.01f + 330)));
			batch.Draw(flareTexture2, new Rectangle(450, 370, 800, 40), Color.Red * (float)Math.Abs(Math.Cos(count * 0.01f + 540)));
			batch.End();

			// Begin Actual Drawing
			batch.Begin();

			foreach (SimpleButton button in buttons) { button.Draw(ScreenManager.SpriteBatch, blank, ScreenManager.Font, 0.6f); }
			batch.End();
		}
		/// <summary>
		/// StartGame, Options and Credits only queue the next screen and request FadeOut; the
		/// actual swap happens in Update once the state is Hidden.
		/// </summary>
		private void StartGame(object sender, EventArgs e) {
			screenState = ScreenState.FadeOut;
			nextScreen = new SelectLevelScreen();
			level.swapSound.Play(ScreenManager.sound, 0, 0);
		}
		private void Options(object sender, EventArgs e) {
			screenState = ScreenState.FadeOut;
			nextScreen = new OptionsScreen();
			level.swapSound.Play(ScreenManager.sound, 0, 0);

		}
		private void Credits(object sender, EventArgs e) {
			screenState = ScreenState.FadeOut;
			nextScreen = new OutroScreen();
			level.swapSound.Play(ScreenManager.sound, 0, 0);
		}
		/// <summary>
		/// Exits at once, without the fade the other buttons use.
		/// </summary>
		private void GameExit(object sender, EventArgs e) {
			level.swapSound.Play(ScreenManager.sound, 0, 0);
			ScreenManager.Game.Exit();
		}
		private void GameBuy(object sender, EventArgs e) {
			// ShowMarketplace is only called while the Guide is closed; the screen then fades to a
			// new IntroScreen.
			if (!Guide.IsVisible) {
				Guide.ShowMarketplace(PlayerIndex.One);
				level.swapSound.Play(ScreenManager.sound, 0, 0);
				screenState = ScreenState.FadeOut;
				nextScreen = new IntroScreen(24);
			}
		}
	}
}
