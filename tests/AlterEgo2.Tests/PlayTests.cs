/*
 * Plays the first three shipped levels to their end at the keyboard through Play, one Level.Update
 * per frame. Each route walks to fixed x positions and waits with Until for an enemy or lift to
 * reach a set place. It then jumps, climbs or swaps, and the numbers belong to each level's own
 * layout.
 */
using AlterEgo2;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AlterEgo2.Tests {
	// Every shipped level finished at the keyboard: walk, jump, climb, talk, swap
	[Collection("Game")]
	public class PlayTests {
		readonly GameFixture fixture;

		public PlayTests(GameFixture fixture) {
			this.fixture = fixture;
		}

		[Fact]
		public void Level1TheTutorialIsFinished() {
			Play play = new Play(fixture, 1);
			Assert.False(play.Level.showSwapButton);
			play.WalkTo(150);
			GameObject skull = play.Enemies[0];
			// The jump from 176 waits until the skull is moving left and is already left of x 260.
			play.Until(() => skull.velocity.X < 0 && skull.position.X < 260, 600);
			play.JumpFrom(176);
			play.WalkTo(340);
			Assert.True(play.Level.showSwapButton);
			play.Swap();
			Assert.Equal(1, play.Level.phantomsCount);
			play.WalkTo(564);
			// Holding Up climbs until y is under 292, since y grows downward.
			play.Until(() => play.Hero.position.Y < 292, 300, Keys.Up);
			play.WalkTo(680);
			Assert.Equal(0, play.PixelsLeft);
			// With every pixel taken the level is still not complete; it completes only after the
			// walk on to 756.
			Assert.False(play.Level.levelCompleted);
			play.WalkTo(756);
			play.Step(30);
			Assert.True(play.Level.levelCompleted);
		}

		[Fact]
		public void Level2WithPhantomPixelsBridgeLiftAndTeleportIsFinished() {
			Play play = new Play(fixture, 2);
			play.WalkTo(140);
			Assert.Equal(4, play.PixelsLeft);
			GameObject phantomSkull = play.Enemies[0];
			play.Until(() => phantomSkull.velocity.X > 0 && phantomSkull.position.X > 560, 900);
			play.WalkTo(180);
			play.JumpFrom(184);
			play.WalkTo(500);
			Assert.DoesNotContain(play.Objects, go => go.kind == GameObject.GameObjectKind.Platform && go.tag == 1);
			// The lift is the platform with vertical speed. The hero boards at 545 after it sinks
			// past 450 and rides it until it rises above 316.
			GameObject lift = play.Objects.Find(go => go.kind == GameObject.GameObjectKind.Platform && go.velocity.Y != 0);
			play.Until(() => lift.position.Y > 450, 900);
			play.WalkTo(545);
			play.Until(() => lift.position.Y < 316, 300);
			play.WalkTo(756);
			Assert.True(play.Level.onTeleport);
			play.Swap();
			play.WalkTo(132);
			Assert.True(play.Level.levelCompleted);
		}

		[Fact]
		public void Level3UpsideDownIsFinished() {
			Play play = new Play(fixture, 3);
			play.WalkTo(120);
			play.JumpFrom(175);
			play.WalkTo(270);
			play.JumpFrom(300);
			play.WalkTo(380);
			GameObject big = play.Enemies[0];
			play.Until(() => big.velocity.X < 0 && big.position.X < 480, 900);
			play.JumpFrom(380);
			play.WalkTo(640);
			play.WalkTo(610);
			play.Until(() => !play.Enemies.Exists(go => go.kind == GameObject.GameObjectKind.BatEnemy), 400);
			play.WalkTo(760);
			play.Swap();
			// After the swap the hero stands near the top of the level, with y under 100.
			Assert.True(play.Hero.position.Y < 100);
			play.WalkTo(36);
			Assert.True(play.Level.levelCompleted);
		}
	}
}
