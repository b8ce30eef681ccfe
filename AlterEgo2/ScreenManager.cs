/*
 * Keeps the list of screens and drives them. Each update reads the keyboard, turns left mouse
 * button changes into touch events, advances gamepad rumble and updates every screen. Each draw
 * paints the screens in list order, each covered by black at its own alpha for fading, at 800x480,
 * stretched through an off-screen target when the window is larger. It also loads and saves the
 * settings file; the constructor applies the resolution and full-screen values before the device
 * exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace AlterEgo2 {
	public class ScreenManager : DrawableGameComponent {
		// Every screen draws in these coordinates; other window sizes stretch them
		public const int Width = 800, Height = 480;
		/// <summary>
		/// All three sizes are 5:3, so stretching the 800x480 frame scales both axes by the same
		/// factor: 1, 1.5 or 2.
		/// </summary>
		static readonly Point[] resolutions = { new Point(Width, Height), new Point(1200, 720), new Point(1600, 960) };

		// DesktopGL hands the mouse to no TouchPanel: a click goes on to it as a mouse touch, a Tap for the menus
		static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) });
		/// <summary>
		/// The last seen left-button state; only changes become touch events, so a held button
		/// sends one Pressed rather than one per frame.
		/// </summary>
		ButtonState mouseButton;

		List<Screen> screens = new List<Screen>();
		RenderTarget2D frame;
		string songName;
		/// <summary>
		/// An index into resolutions, 0 to 2; the constructor indexes with it, so a stored value
		/// outside that range throws there.
		/// </summary>
		int resolution;

		public SpriteBatch SpriteBatch;
		public SpriteFont Font;
		public Texture2D BlankTexture;
		public KeyboardState keyState, preKeyState;
		/// <summary>
		/// A value of 0 turns music and vibration off in LoadSettings; sound is passed as the
		/// volume of sound effects, so 1 plays them at full volume and 0 silences them.
		/// </summary>
		public int sound = 1, music = 1, vibration = 1;
		public bool fullScreen;

		public ScreenManager(Game game, GraphicsDeviceManager graphics) : base(game) {
			LoadSettings();
			graphics.PreferredBackBufferWidth = resolutions[resolution].X;
			graphics.PreferredBackBufferHeight = resolutions[resolution].Y;
			graphics.IsFullScreen = fullScreen;
		}

		static string SettingsFile {
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AlterEgo2", "settings.xml"); }
		}

		protected override void LoadContent() {
			SpriteBatch = new SpriteBatch(GraphicsDevice);
			Font = Game.Content.Load<SpriteFont>("font");
			BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
			BlankTexture.SetData(new Color[] { Color.White });
			frame = new RenderTarget2D(GraphicsDevice, Width, Height);
			TouchPanel.DisplayWidth = Width;
			TouchPanel.DisplayHeight = Height;
			TouchPanel.EnabledGestures = GestureType.Tap;
			TouchPanel.EnableMouseGestures = true;
			foreach (Screen screen in screens) {
				screen.LoadContent();
			}
		}

		public void AddScreen(Screen screen) {
			screen.ScreenManager = this;
			screen.screenState = Screen.ScreenState.FadeIn;
			// SpriteBatch is null until LoadContent runs, so a screen added earlier, such as the
			// first menu, has its content loaded in LoadContent instead.
			if (SpriteBatch != null) screen.LoadContent();
			screens.Add(screen);
		}

		public void RemoveScreen(Screen screen) {
			screen.Unload();
			screens.Remove(screen);
		}

		public override void Update(GameTime gameTime) {
			preKeyState = keyState;
			keyState = Keyboard.GetState();
			MouseState mouse = Mouse.GetState();
			if (mouse.LeftButton != mouseButton) {
				mouseButton = mouse.LeftButton;
				TouchLocationState touch = mouseButton == ButtonState.Pressed ? TouchLocationState.Pressed : TouchLocationState.Released;
				addTouch.Invoke(null, new object[] { 0, touch, new Vector2(mouse.X, mouse.Y), true });
			}
			VibrationManager.Update(gameTime);
			// Screens add and remove screens as they update
			foreach (Screen screen in screens.ToArray()) {
				// The pass walks a copy: a screen removed earlier in the same pass is skipped, and
				// one added during the pass first updates next frame.
				if (!screens.Contains(screen)) continue;
				screen.UpdateFades(gameTime);
				screen.Update(gameTime);
			}
		}

		public override void Draw(GameTime gameTime) {
			bool stretch = GraphicsDevice.PresentationParameters.BackBufferWidth != Width || GraphicsDevice.PresentationParameters.BackBufferHeight != Height;
			if (stretch) GraphicsDevice.SetRenderTarget(frame);
			foreach (Screen screen in screens) {
				screen.Draw(gameTime);
				SpriteBatch.Begin();
				// An alpha of 0 leaves the screen as drawn, 0.5 darkens it by half, and 1 hides it
				// along with everything drawn before it.
				SpriteBatch.Draw(BlankTexture, new Rectangle(0, 0, Width, Height), Color.Black * screen.alpha);
				SpriteBatch.End();
			}
			if (stretch) {
				GraphicsDevice.SetRenderTarget(null);
				SpriteBatch.Begin();
				SpriteBatch.Draw(frame, GraphicsDevice.Viewport.Bounds, Color.White);
				SpriteBatch.End();
			}
		}

		// The key went down this frame
		public bool KeyPressed(Keys key) {
			return keyState.IsKeyDown(key) && preKeyState.IsKeyUp(key);
		}

		public void DrawShadowString(Vector2 position, string text, Color color, float scale) {
			SpriteBatch.DrawString(Font, text, position + new Vector2(2, 2), Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			SpriteBatch.DrawString(Font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}

		public void DrawShadowStringOutro(Vector2 position, string text, Color color) {
			// Centres on position.X, with position.Y as the top: text 100 wide at x 400 starts at
			// 350.
			DrawShadowString(new Vector2(position.X - Font.MeasureString(text).X / 2, position.Y), text, color, 1f);
		}

		public void PlaySong(string asset, string name) {
			// Keyed by name, not by asset: screens that ask for the same song again leave it
			// playing instead of restarting it.
			if (songName == name) return;
			songName = name;
			MediaPlayer.IsRepeating = true;
			MediaPlayer.Play(Game.Content.Load<Song>(asset));
		}

		public void Mute() {
			MediaPlayer.IsMuted = true;
		}

		public void UnMute() {
			MediaPlayer.IsMuted = false;
		}

		public string GetCurrentResText() {
			return resolutions[resolution].X + "x" + resolutions[resolution].Y;
		}

		public void NextResolution() {
			// Only the index changes, wrapping from 2 to 0; nothing here resizes the back buffer.
			resolution = (resolution + 1) % resolutions.Length;
		}

		public void PreviousResolution() {
			// Adding the length first keeps the value positive: 0 becomes (0 + 3 - 1) % 3 = 2.
			resolution = (resolution + resolutions.Length - 1) % resolutions.Length;
		}

		public void LoadSettings() {
			string file = SettingsFile;
			if (File.Exists(file)) {
				XElement settings = XDocument.Load(file).Root;
				// Without a file the defaults stay (sound, music and vibration on, windowed,
				// 800x480); with one, all five elements must be present, because casting a missing
				// element throws.
				sound = (int)settings.Element("sound");
				music = (int)settings.Element("music");
				vibration = (int)settings.Element("vibration");
				fullScreen = (bool)settings.Element("fullScreen");
				resolution = (int)settings.Element("resolution");
			}
			// Applied whether or not the file existed, so MediaPlayer and VibrationManager match
			// the fields after loading.
			if (music == 0) Mute(); else UnMute();
			if (vibration == 0) VibrationManager.Disable(); else VibrationManager.Enable();
		}

		public void SaveSettings() {
			string file = SettingsFile;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			new XDocument(new XElement("settings",
				new XElement("sound", sound),
				new XElement("music", music),
				new XElement("vibration", vibration),
				new XElement("fullScreen", fullScreen),
				new XElement("resolution", resolution))).Save(file);
		}
	}
}
