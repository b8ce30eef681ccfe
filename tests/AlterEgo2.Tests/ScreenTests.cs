/*
 * Runs the real game one RunOneFrame at a time and checks the screens a user reaches by keys, taps
 * and mouse: menu wrapping and quitting, saved options, gamepad rumble, credits, level choice,
 * death and level change. Screens are read from the ScreenManager's list, and WaitFor polls until
 * a lone screen of the wanted type is Active. Tests in the Game collection share one game, so
 * changed options are put back in finally.
 */
using System.Collections.Generic;
using System.IO;
using AlterEgo2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace AlterEgo2.Tests {
	// The screens as the game runs them, frame by frame, from the keys and taps a user gives
	[Collection("Game")]
	public class ScreenTests {
		readonly GameFixture fixture;

		public ScreenTests(GameFixture fixture) {
			this.fixture = fixture;
		}

		ScreenManager Manager { get { return fixture.Game.screenManager; } }
		List<Screen> Screens { get { return Input.Get<List<Screen>>(Manager, "screens"); } }

		void Frames(int count) {
			for (int i = 0; i < count; i++) fixture.Game.RunOneFrame();
		}

		/// <summary>
		/// One frame with the key held, then one with it released, so the game sees a single press
		/// and release.
		/// </summary>
		void Press(Keys key) {
			Input.Hold(key);
			Frames(1);
			Input.Hold();
			Frames(1);
		}

		// Runs the game until a T (other than old) is the one screen and active
		T WaitFor<T>(Screen old = null) where T : Screen {
			for (int i = 0; i < 300; i++) {
				// Requiring a lone, Active screen lets transitions finish first, and old skips the
				// screen being replaced. After 300 frames it fails and lists the screens it has.
				if (Screens.Count == 1 && Screens[0] is T && Screens[0] != old && Screens[0].screenState == Screen.ScreenState.Active) return (T)Screens[0];
				Frames(1);
			}
			throw new Xunit.Sdk.XunitException("waited for " + typeof(T).Name + ", have " + string.Join(", ", Screens));
		}

		T Open<T>(T screen) where T : Screen {
			// Loops over a copy, since RemoveScreen may change the list.
			foreach (Screen old in Screens.ToArray()) Manager.RemoveScreen(old);
			Manager.AddScreen(screen);
			return WaitFor<T>();
		}

		List<SimpleButton> Buttons(Screen screen) {
			return Input.Get<List<SimpleButton>>(screen, "buttons");
		}

		int Exiting() {
			// Reads the _isExiting counter on the game's Platform object; callers compare it
			// before and after to see a quit request.
			return Input.Get<int>(Input.Get<object>(fixture.Game, "Platform"), "_isExiting");
		}

		[Fact]
		public void TheGameStartsOnTheMainMenu() {
			Assert.Equal(new[] { "AlterEgo2.MenuScreen" }, fixture.FirstScreens);
			Assert.Equal(800, fixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
			Assert.Equal(480, fixture.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
			Assert.True(fixture.Game.IsMouseVisible);
		}

		[Fact]
		public void MenuSelectionWrapsAndEnterOrATapActivates() {
			MenuScreen menu = Open(new MenuScreen());
			List<SimpleButton> buttons = Buttons(menu);
			// Selection starts on button 0: Up wraps to the last, index 3, and Down wraps back to
			// 0.
			Press(Keys.Up);
			Assert.True(buttons[3].selected);
			Press(Keys.Down);
			Assert.True(buttons[0].selected);
			Press(Keys.Down);
			Assert.Equal(new[] { false, true, false, false }, buttons.ConvertAll(b => b.selected));

			Press(Keys.Down);
			Press(Keys.Down);
			// Two more Downs reach button 3, whose Enter asks the game to exit.
			int exiting = Exiting();
			Press(Keys.Enter);
			Assert.Equal(exiting + 1, Exiting());

			// A tap (or a mouse click) on Options
			Input.Touch(1, TouchLocationState.Pressed, new Vector2(300, 160));
			Frames(1);
			Input.Touch(1, TouchLocationState.Released, new Vector2(300, 160));
			WaitFor<OptionsScreen>();
		}

		[Fact]
		public void EscapeOnTheMenuQuits() {
			Open(new MenuScreen());
			int exiting = Exiting();
			Input.Hold(Keys.Escape);
			Frames(2);
			Input.Hold();
			Assert.True(Exiting() > exiting);
		}

		[Fact]
		public void OptionsAreSavedAndReadAtTheNextStart() {
			// Kept so the back buffer size can be set back to 800x480 at the end.
			GraphicsDeviceManager graphics = (GraphicsDeviceManager)fixture.Game.Services.GetService(typeof(IGraphicsDeviceManager));
			try {
				OptionsScreen options = Open(new OptionsScreen());
				List<SimpleButton> buttons = Buttons(options);
				Press(Keys.Enter);
				Assert.Equal("Music OFF", buttons[0].Text);
				Assert.True(MediaPlayer.IsMuted);
				Press(Keys.Down);
				Press(Keys.Enter);
				Assert.Equal("Sound OFF", buttons[1].Text);
				Assert.Equal(0, Manager.sound);
				Press(Keys.Down);
				// From 800x480, Right steps to 1200x720. One Left returns to 800x480 and the next
				// wraps backwards to 1600x960.
				Press(Keys.Right);
				Assert.Equal("Resolution: 1200x720", buttons[2].Text);
				Press(Keys.Left);
				Press(Keys.Left);
				Assert.Equal("Resolution: 1600x960", buttons[2].Text);
				Press(Keys.Escape);
				WaitFor<MenuScreen>();

				// A fresh ScreenManager reads the settings the options screen left and applies the
				// resolution to the graphics manager's preferred size.
				ScreenManager next = new ScreenManager(fixture.Game, graphics);
				Assert.Equal(0, next.music);
				Assert.Equal(0, next.sound);
				Assert.Equal("1600x960", next.GetCurrentResText());
				Assert.Equal(1600, graphics.PreferredBackBufferWidth);
				Assert.Equal(960, graphics.PreferredBackBufferHeight);
			} finally {
				// Deleting the file and reloading returns the shared manager to defaults; music,
				// sound, mute and resolution are then set back by hand for the tests that follow.
				File.Delete(Path.Combine(fixture.DataHome, "AlterEgo2", "settings.xml"));
				Manager.LoadSettings();
				Manager.music = Manager.sound = 1;
				Manager.UnMute();
				while (Manager.GetCurrentResText() != "800x480") Manager.NextResolution();
				graphics.PreferredBackBufferWidth = 800;
				graphics.PreferredBackBufferHeight = 480;
			}
		}

		[Fact]
		public void AGamepadRumblesOnCollectUnlessOptionsTurnItOff() {
			float[] rumble = Input.Get<float[]>(typeof(VibrationManager), "timeLeft");
			// The hero at 36 walks to 100 over the pixel at 84, collecting it and starting the
			// rumble; 60 game frames later the rumble time has run out.
			Play play = new Play(fixture, 12, 780, 36);
			play.Add(GameObject.GameObjectKind.Pixel, 84, 432, 2);
			play.Start(Level.PhantomKinds.Horizontal, 0).WalkTo(100);
			Assert.True(rumble[0] > 0);
			Frames(60);
			Assert.True(rumble[0] <= 0);

			// Options' third button turns the rumble off and on
			Open(new OptionsScreen());
			// Enter on the third button sets vibration to 0, and the same scene then collects its
			// pixel with rumble[0] left at 0.
			Press(Keys.Down);
			Press(Keys.Down);
			Press(Keys.Enter);
			Assert.Equal(0, Manager.vibration);
			play = new Play(fixture, 12, 780, 36);
			play.Add(GameObject.GameObjectKind.Pixel, 84, 432, 2);
			play.Start(Level.PhantomKinds.Horizontal, 0).WalkTo(100);
			Assert.Equal(0, play.PixelsLeft);
			Assert.Equal(0, rumble[0]);
			Press(Keys.Enter);
			Assert.Equal(1, Manager.vibration);
		}

		[Fact]
		public void CreditsRollOverLevel36WithTheOutroSong() {
			Open(new MenuScreen());
			Press(Keys.Down);
			Press(Keys.Down);
			Press(Keys.Enter);
			OutroScreen outro = WaitFor<OutroScreen>();
			// The credits play over level 36 with the song named outro; waterCount grows by one
			// per frame, so 30 frames add 30.
			Assert.Equal(36, Input.Get<Level>(outro, "level").levelNum);
			Assert.Equal("outro", MediaPlayer.Queue.ActiveSong.Name);
			int rolled = Input.Get<int>(outro, "waterCount");
			Frames(30);
			Assert.Equal(rolled + 30, Input.Get<int>(outro, "waterCount"));
			Press(Keys.Escape);
			WaitFor<MenuScreen>();
			Assert.Equal("menu", MediaPlayer.Queue.ActiveSong.Name);
		}

		[Fact]
		public void ALevelIsChosenPlayedAndLeft() {
			Open(new MenuScreen());
			Press(Keys.Enter);
			SelectLevelScreen select = WaitFor<SelectLevelScreen>();
			Assert.Equal(GameplayScreen.LastLevel, Buttons(select).Count);
			// Down then Enter picks level 2, which shows its IntroScreen before gameplay.
			Press(Keys.Down);
			Press(Keys.Enter);
			IntroScreen intro = WaitFor<IntroScreen>();
			Assert.Equal(2, Input.Get<int>(intro, "levelNum"));
			GameplayScreen play = WaitFor<GameplayScreen>();
			Level level = Input.Get<Level>(play, "level");
			Assert.Equal(2, level.levelNum);
			float x = level.player.position.X;
			Input.Hold(Keys.Right);
			Frames(20);
			Input.Hold();
			Assert.True(level.player.position.X > x + 20);

			Press(Keys.Escape);
			WaitFor<SelectLevelScreen>();
			Press(Keys.Escape);
			WaitFor<MenuScreen>();
		}

		[Fact]
		public void TheDeadHeroPlaysTheSameLevelAgain() {
			GameplayScreen play = Open(new GameplayScreen(1));
			Player hero = Input.Get<Level>(play, "level").player;
			// Pushing the hero to y 500, below the 480 high screen, kills it within 30 frames. The
			// dead screen stays until a new GameplayScreen for level 1 replaces it.
			hero.position.Y = 500;
			Frames(30);
			Assert.True(hero.isDead);
			Assert.Same(play, Screens[0]);
			GameplayScreen again = WaitFor<GameplayScreen>(play);
			Assert.Equal(1, Input.Get<Level>(again, "level").levelNum);
			Assert.False(Input.Get<Level>(again, "level").player.isDead);
		}

		[Fact]
		public void AFinishedLevelOpensTheNextAndTheLastTheOutro() {
			GameplayScreen play = Open(new GameplayScreen(1));
			// Setting levelCompleted by hand is enough: level 1 leads to level 2's intro and
			// gameplay, and the last level leads to the outro.
			Input.Get<Level>(play, "level").levelCompleted = true;
			Assert.Equal(2, Input.Get<int>(WaitFor<IntroScreen>(), "levelNum"));
			Assert.Equal(2, Input.Get<Level>(WaitFor<GameplayScreen>(), "level").levelNum);

			play = Open(new GameplayScreen(GameplayScreen.LastLevel));
			Input.Get<Level>(play, "level").levelCompleted = true;
			WaitFor<OutroScreen>();
			Press(Keys.Escape);
			WaitFor<MenuScreen>();
		}
	}
}
