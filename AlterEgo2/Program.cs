/*
 * Runs the game and disposes it when the loop ends.
 */
namespace AlterEgo2 {
	static class Program {
		static void Main() {
			using (AlterEgo2Game game = new AlterEgo2Game()) {
				game.Run();
			}
		}
	}
}
