/*
 * Sets up graphics and content, registers the ScreenManager as a game component and opens the menu
 * screen first.
 */
using Microsoft.Xna.Framework;

namespace AlterEgo2 {
	public class AlterEgo2Game : Game {
		GraphicsDeviceManager graphics;
		public ScreenManager screenManager;

		public AlterEgo2Game() {
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
			IsMouseVisible = true;
			screenManager = new ScreenManager(this, graphics);
			Components.Add(screenManager);
			screenManager.AddScreen(new MenuScreen());
		}
	}
}
