/*
 * Each test builds scenes through Play, runs them for some frames, and checks positions, counts
 * and flags against ranges that allow for a few frames of motion.
 */
using AlterEgo2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Kind = AlterEgo2.GameObject.GameObjectKind;

namespace AlterEgo2.Tests {
	// The rules of play, each on a small scene built with Level.AddObject and Level.PreLevel
	[Collection("Game")]
	public class LevelTests {
		readonly GameFixture fixture;

		public LevelTests(GameFixture fixture) {
			this.fixture = fixture;
		}

		[Fact]
		public void TheHeroStandsOnBlocksAndDiesWhenHeFallsOffTheBottom() {
			Play play = new Play(fixture, 12, 204, 36).Start(Level.PhantomKinds.Horizontal, 0);
			play.Step(30);
			// After 30 frames the hero rests between 419 and 421.5; after the fatal fall he is
			// below 480, the bottom of the screen.
			Assert.InRange(play.Hero.position.Y, 419f, 421.5f);
			play.Until(() => play.Hero.isDead, 300, Keys.Right);
			Assert.True(play.Hero.position.Y > 480);
		}

		[Fact]
		public void PixelsAreCollectedByTheirOwnWorldAndThenTheExitEndsTheLevel() {
			Play play = new Play(fixture, 12, 780, 36);
			play.Add(Kind.Pixel, 84, 432, 2);
			GameObject phantomPixel = play.Add(Kind.Pixel, 300, 432, 2, 10, 2);
			play.Add(Kind.Exit, 420, 420, 3, 0, 0);
			play.Start(Level.PhantomKinds.Horizontal, 0);
			Assert.Equal(2, play.PixelsLeft);

			// Walking to 424 collects only the pixel at 84; the one at 300 stays, and the exit
			// does nothing yet.
			play.WalkTo(424);
			Assert.Equal(1, play.PixelsLeft);
			Assert.Contains(phantomPixel, play.Objects);
			Assert.False(play.Level.levelCompleted);

			// The phantom, at 792 - x, meets it
			play.WalkTo(500);
			// At 500 the phantom is at 792 - 500 = 292, on the pixel at 300.
			Assert.Equal(0, play.PixelsLeft);
			play.WalkTo(420);
			Assert.True(play.Level.levelCompleted);
		}

		[Fact]
		public void AStompedEnemyComesBackAndEnemiesAndDeadKillOnTouch() {
			Play play = new Play(fixture, 12, 780, 190, 340);
			GameObject skull = play.Add(Kind.EnemyLeft, 200, 432, 6, 0, 2);
			play.Start(Level.PhantomKinds.Horizontal, 0);
			play.Until(() => !play.Enemies.Contains(skull), 60);
			Assert.False(play.Hero.isDead);
			// 300 frames matches EnemySpawner's RespawnTime; the range of 190 to 200 allows a few
			// frames of walking left at 1.5 from the start at 200.
			play.Step(300);
			Assert.Contains(skull, play.Enemies);
			Assert.Equal(new Vector2(-1.5f, 0), skull.velocity);
			Assert.InRange(skull.position.X, 190f, 200f);

			play = new Play(fixture, 12, 780, 36);
			play.Add(Kind.EnemyLeft, 120, 432, 6, 0, 2);
			play.Start(Level.PhantomKinds.Horizontal, 0);
			play.Until(() => play.Hero.isDead, 120);

			play = new Play(fixture, 12, 780, 36);
			play.Add(Kind.Dead, 120, 432, 8, 0, 2);
			play.Start(Level.PhantomKinds.Horizontal, 0);
			// Death comes between 60 and 100, before the hero reaches the Dead object's x of 120.
			play.Until(() => play.Hero.isDead, 120, Keys.Right);
			Assert.InRange(play.Hero.position.X, 60f, 100f);
		}

		[Fact]
		public void LiftsTurnBridgesDropFallingPlatformsSinkAndTeleportsPlaceThePhantom() {
			Play play = new Play(fixture, 156, 300, 120);
			GameObject lift = play.Add(Kind.LiftRight, 600, 300, 7);
			play.Add(Kind.StopPoint, 720, 300, 0, 0, -1);
			GameObject bridge = play.Add(Kind.Bridge, 120, 456, 9);
			GameObject sinking = play.Add(Kind.FallPlatform, 360, 456, 9);
			play.Start(Level.PhantomKinds.Horizontal, 0);
			// The lift heading right turns back between 670 and 675, short of the StopPoint at
			// 720.
			play.Until(() => lift.velocity.X < 0, 120);
			Assert.InRange(lift.position.X, 670f, 675f);

			play.WalkTo(200);
			Assert.DoesNotContain(bridge, play.Objects);
			play.WalkTo(360);
			float y = sinking.position.Y;
			play.Step(20);
			// The FallPlatform under the hero sinks exactly 1 pixel a frame, and the hero rides 35
			// to 37 pixels above it.
			Assert.Equal(y + 20, sinking.position.Y);
			Assert.InRange(play.Hero.position.Y - sinking.position.Y, -37f, -35f);

			play = new Play(fixture, 12, 780, 36);
			play.Add(Kind.Teleport, 120, 420, 4, 1, 0);
			play.Add(Kind.Teleport, 600, 420, 4, 2, 0);
			play.Start(Level.PhantomKinds.Horizontal, 1);
			play.WalkTo(120);
			Assert.True(play.Level.onTeleport);
			// Standing on the teleport at 120 puts the phantom 480 further right, at the teleport
			// at 600, and a swap brings the hero there.
			Assert.InRange(play.Hero.phantomPosition.X - play.Hero.position.X, 479f, 481f);
			play.Swap();
			Assert.InRange(play.Hero.position.X, 590f, 610f);
		}

		[Fact]
		public void ThePhantomMirrorsTheHeroAndSwapsWhileSwapsLast() {
			Play play = new Play(fixture, 12, 780, 100).Start(Level.PhantomKinds.Vertical, 0);
			Assert.Equal(play.Hero.position.X, play.Hero.phantomPosition.X);
			// Vertical mirroring keeps X and gives Y = 478 - hero Y: a hero at 420 puts the
			// phantom at 58.
			Assert.Equal(478f - play.Hero.position.Y, play.Hero.phantomPosition.Y, 2);

			// Upside down, the phantom's wall stops the hero and its ceiling holds him up
			play = new Play(fixture, 12, 780, 100);
			play.Add(Kind.SolidBlock, 300, 60, 0, 10);
			play.Start(Level.PhantomKinds.Vertical, 0);
			play.Step(120, Keys.Right);
			// The phantom's block at y 60 mirrors to 478 - 60 = 418, the hero's height, so it
			// stops him between 270 and 280.
			Assert.InRange(play.Hero.position.X, 270f, 280f);
			play = new Play(fixture, 1, 0, 100);
			// The phantom's row at y 36 mirrors to 442, just under the hero, who stays alive at
			// about 420.
			for (int x = 12; x <= 204; x += 24) play.Add(Kind.SolidBlock, x, 36, 0, 10);
			play.Start(Level.PhantomKinds.Vertical, 0);
			play.Step(60);
			Assert.False(play.Hero.isDead);
			Assert.InRange(play.Hero.position.Y, 419f, 421.5f);

			play = new Play(fixture, 12, 780, 100);
			GameObject wall = play.Add(Kind.SolidBlock, 692, 420, 0);
			play.Start(Level.PhantomKinds.Horizontal, 2);
			Assert.Equal(792f - play.Hero.position.X, play.Hero.phantomPosition.X, 2);
			play.Swap();
			// With the hero near 100, the mirrored spot is 792 - 100 = 692, where the wall stands,
			// so he stays put and both swaps remain.
			Assert.Equal(2, play.Level.phantomsCount);
			Assert.InRange(play.Hero.position.X, 95f, 105f);

			play.Objects.Remove(wall);
			play.Swap();
			Assert.Equal(1, play.Level.phantomsCount);
			Assert.InRange(play.Hero.position.X, 685f, 700f);
			play.Swap();
			play.Swap();
			// The first of these two swaps uses the last one and brings the hero back near 100;
			// the second finds none left and changes nothing.
			Assert.Equal(0, play.Level.phantomsCount);
			Assert.False(play.Level.showSwapButton);
			Assert.InRange(play.Hero.position.X, 90f, 110f);
		}
	}
}
