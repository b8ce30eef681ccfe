using System;
using System.Collections.Generic;
using AlterEgo2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpriteEngine;
using Xunit;

namespace AlterEgo2.Tests {
	// A level played frame by frame through Level.Update, as the gameplay screen plays it
	public class Play {
		/// <summary>
		/// Every update is told 1/60 s has passed. Total time stays zero.
		/// </summary>
		static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
		public readonly Level Level;

		// A shipped level
		public Play(GameFixture fixture, int levelNum) {
			Level = new Level(fixture.Game.Services, fixture.Game.screenManager);
			Level.LoadLevel(levelNum, false);
		}

		// A scene: a floor from x0 to x1 and the hero at heroX above it; Add more, then Start
		public Play(GameFixture fixture, int x0, int x1, float heroX, float heroY = 420) {
			Level = new Level(fixture.Game.Services, fixture.Game.screenManager);
			Level.levelNum = 2;
			// Floor blocks every 24 pixels at y 456, so 12 to 780 gives 33 blocks.
			for (int x = x0; x <= x1; x += 24) Add(GameObject.GameObjectKind.SolidBlock, x, 456, 0);
			Add(GameObject.GameObjectKind.Hero, heroX, heroY, 1, 0, 3);
		}

		public GameObject Add(GameObject.GameObjectKind kind, float x, float y, int tileSet, int id = 0, int depth = 1) {
			GameObject go = new GameObject(new Vector2(x, y), new Sprite(Level.tileSets[tileSet], new Animation(0)), kind, depth, tileSet, new Random());
			go.id = id;
			Level.AddObject(go);
			return go;
		}

		public Play Start(Level.PhantomKinds phantomKind, int swaps) {
			Level.phantomKind = phantomKind;
			Level.phantomsCount = swaps;
			// Runs after every object and the phantom settings are in place. The 5 frames let the
			// hero settle on the floor.
			Level.PreLevel();
			Step(5);
			return this;
		}

		public Player Hero { get { return Level.player; } }
		public List<GameObject> Objects { get { return Input.Get<List<GameObject>>(Level, "gameObjects"); } }
		public List<GameObject> Enemies { get { return Input.Get<List<GameObject>>(Level, "enemiesList"); } }
		public float PixelsLeft { get { return Input.Get<float>(Level, "totalPixels"); } }

		public void Step(int frames, params Keys[] keys) {
			Input.Hold(keys);
			for (int i = 0; i < frames; i++) Level.Update(frame);
			// Releases every key, so nothing carries into the next call.
			Input.Hold();
		}

		// Holds the keys until done, at most max frames
		public void Until(Func<bool> done, int max, params Keys[] keys) {
			Input.Hold(keys);
			for (int i = 0; i < max && !done(); i++) Level.Update(frame);
			Input.Hold();
			// Fails when max frames pass without done, naming the hero's position.
			Assert.True(done(), "not done in " + max + " frames, hero at " + Hero.position);
		}

		public void Press(Keys key) {
			// The key is down one frame and up the next, so each call counts as a new press.
			Step(1, key);
			Step(1);
		}

		public void Talk() {
			// At most 10 presses, in case a dialog never closes.
			for (int i = 0; i < 10 && Level.dialogManager.active; i++) Press(Keys.Enter);
		}

		// Walks to x, hearing out whoever talks on the way
		public void WalkTo(float x) {
			Keys key = Hero.position.X < x ? Keys.Right : Keys.Left;
			Func<bool> there = () => key == Keys.Right ? Hero.position.X >= x : Hero.position.X <= x;
			while (!there()) {
				// Each leg stops at a dialog, a death or 600 frames. The dialog is talked out and
				// the walk goes on.
				Until(() => there() || Level.dialogManager.active || Hero.isDead, 600, key);
				Assert.False(Hero.isDead, "died at " + Hero.position);
				Talk();
			}
			// Lets the hero come to rest after the key is released.
			Step(10);
		}

		// A running jump to the right from x
		public void JumpFrom(float x) {
			Until(() => Hero.position.X >= x, 200, Keys.Right);
			// Space is held for one frame only. The next 40 frames are meant to cover the flight
			// and landing.
			Step(1, Keys.Space, Keys.Right);
			Step(40, Keys.Right);
			Assert.False(Hero.isDead, "died at " + Hero.position);
		}

		public void Swap() {
			Press(Keys.Z);
			// Waits up to 120 frames for the teleport to end, then 20 more to settle.
			Until(() => !Hero.teleporting, 120);
			Step(20);
		}
	}
}
