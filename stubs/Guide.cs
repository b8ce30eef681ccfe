// Stand-in for the XNA marketplace (Microsoft.Xna.Framework.GamerServices.Guide), which MonoGame
// does not have: no store opens and nothing is ever bought.
namespace Microsoft.Xna.Framework.GamerServices {
	public static class Guide {
		public static bool IsVisible { get { return false; } }

		public static void ShowMarketplace(PlayerIndex player) { }
	}
}
