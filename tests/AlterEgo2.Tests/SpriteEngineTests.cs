/*
 * Checks the SpriteEngine without a level: which sheet cell a Sprite draws, and how an Animation
 * advances, loops or stops over game time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteEngine;
using Xunit;

namespace AlterEgo2.Tests {
	[Collection("Game")]
	public class SpriteEngineTests {
		readonly GameFixture fixture;

		public SpriteEngineTests(GameFixture fixture) {
			this.fixture = fixture;
		}

		[Fact]
		public void ASpriteDrawsTheCellOfItsAnimation() {
			GraphicsDevice device = fixture.Game.GraphicsDevice;
			// Four 2x2 cells, two to a row, each its own colour
			Color[] colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow };
			Color[] data = new Color[16];
			// Pixel i lies in row i / 4 and column i % 4, so its cell is (i / 8) * 2 + (i % 4) /
			// 2. For i = 10 that gives 1 * 2 + 1 = 3, which is yellow.
			for (int i = 0; i < 16; i++) data[i] = colours[(i / 8) * 2 + (i % 4) / 2];
			Texture2D texture = new Texture2D(device, 4, 4);
			texture.SetData(data);
			// Animation(3) selects cell 3, so the whole 2x2 target must come out yellow.
			Sprite sprite = new Sprite(new SpriteSheet(texture, 2, 2, 2), new Animation(3));

			RenderTarget2D target = new RenderTarget2D(device, 2, 2);
			SpriteBatch batch = new SpriteBatch(device);
			device.SetRenderTarget(target);
			batch.Begin();
			sprite.Draw(batch, new Vector2(1, 1));
			batch.End();
			device.SetRenderTarget(null);
			Color[] drawn = new Color[4];
			target.GetData(drawn);
			Assert.All(drawn, c => Assert.Equal(Color.Yellow, c));
		}

		[Fact]
		public void AnimationsLoopOrStopOnTheirLastCell() {
			SpriteSheet sheet = new SpriteSheet(null, 24, 48, 8);
			Sprite looping = new Sprite(sheet, new Animation(1f, 2, 4, true));
			Sprite once = new Sprite(sheet, new Animation(1f, 2, 4, false));
			GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.5));
			// Three 1.5 s steps leave the looping animation on cell 3 and hold the other on its
			// last cell, 4.
			for (int i = 0; i < 3; i++) {
				looping.Update(step);
				once.Update(step);
			}
			Assert.Equal(3, looping.animation.currentFrame);
			Assert.Equal(4, once.animation.currentFrame);

			looping.PlayAnimation(new Animation(0, 7, 7, false));
			looping.Update(step);
			Assert.Equal(7, looping.animation.currentFrame);
		}
	}
}
