/*
 * Plays scenes frame by frame through Play to check dialog, touch input and the level editor's
 * calls. Dialog is checked by reading the DialogManager's current message and, after a Draw, where
 * its box sits against the speaker. Touches go through Input.Touch with a new id per tap and are
 * all released at the end. The editor test works in a folder tree it creates under the fixture's
 * data home and restores the working directory afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AlterEgo2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SpriteEngine;
using Xunit;
using Kind = AlterEgo2.GameObject.GameObjectKind;

namespace AlterEgo2.Tests {
	// Talking, touch play and the level editor's calls
	[Collection("Game")]
	public class TalkAndTouchTests {
		readonly GameFixture fixture;

		public TalkAndTouchTests(GameFixture fixture) {
			this.fixture = fixture;
		}

		static string Shown(Level level) {
			return Input.Get<Message>(level.dialogManager, "message").text;
		}

		/// <summary>
		/// Draws the level, then checks that the speaker's x falls inside the message box and that
		/// the box top is 0 to 100 pixels above the speaker.
		/// </summary>
		void AssertShownAbove(Play play, Vector2 speaker) {
			play.Level.Draw(fixture.Game.screenManager.SpriteBatch, false);
			Message message = Input.Get<Message>(play.Level.dialogManager, "message");
			Assert.InRange(speaker.X, message.position.X, message.position.X + message.width);
			Assert.InRange(speaker.Y - message.position.Y, 0, 100);
		}

		[Fact]
		public void Level1sNpcsTalkNearTheirSpeakerAndNpc3TurnsTheSwapOn() {
			Play play = new Play(fixture, 1);
			play.Until(() => play.Level.dialogManager.active, 30, Keys.Right);
			Assert.Equal("Hey, do you see those jumping pixels?", Shown(play.Level));
			float x = play.Hero.position.X;
			play.Step(20, Keys.Right);
			// While the dialog is open, holding Right moves the hero at most 3 pixels.
			Assert.InRange(play.Hero.position.X, x - 1, x + 3);

			// The NPC's words by the phantom, the hero's by the hero
			AssertShownAbove(play, play.Hero.screenPhantomPosition);
			play.Press(Keys.Enter);
			Assert.Equal("Oh,those pinkish ones? Yep!", Shown(play.Level));
			AssertShownAbove(play, play.Hero.screenPlayerPosition);

			play.Press(Keys.Space);
			play.Press(Keys.Enter);
			Assert.Equal("Yes, Sir!", Shown(play.Level));
			play.Press(Keys.Enter);
			Assert.False(play.Level.dialogManager.active);
			// After the last Enter the dialog closes and afterDialog is set.
			Assert.True(play.Level.dialogManager.afterDialog);

			Assert.False(play.Level.showSwapButton);
			// Moving the hero straight to 330 starts NPC 3's words, which turn on the swap button.
			play.Hero.position.X = 330;
			play.Until(() => play.Level.dialogManager.active, 30);
			Assert.Equal("I can help you go further! Let's swap with me!", Shown(play.Level));
			Assert.True(play.Level.showSwapButton);
		}

		[Fact]
		public void TheStickWalksTheButtonsJumpAndSwapAndATapTakesOneMessage() {
			try {
				Play play = new Play(fixture, 12, 780, 100).Start(Level.PhantomKinds.Horizontal, 1);
				// A touch at (100, 380) dragged to (180, 380) works the left stick, and 20 frames
				// carry the hero past 140; on release the stick returns to zero.
				Input.Touch(1, TouchLocationState.Pressed, new Vector2(100, 380));
				play.Step(1);
				Input.Touch(1, TouchLocationState.Moved, new Vector2(180, 380));
				play.Step(20);
				Assert.True(play.Hero.position.X > 140);
				Input.Touch(1, TouchLocationState.Released, new Vector2(180, 380));
				play.Step(30);
				Assert.Equal(Vector2.Zero, VirtualThumbsticks.LeftThumbstick);

				float y = play.Hero.position.Y;
				// A touch at (680, 380) jumps, raising the hero more than 20 pixels, and one at
				// (550, 380) starts the swap.
				Input.Touch(2, TouchLocationState.Pressed, new Vector2(680, 380));
				play.Step(10);
				Input.Touch(2, TouchLocationState.Released, new Vector2(680, 380));
				Assert.True(play.Hero.position.Y < y - 20);
				play.Step(60);

				Input.Touch(3, TouchLocationState.Pressed, new Vector2(550, 380));
				play.Step(1);
				Input.Touch(3, TouchLocationState.Released, new Vector2(550, 380));
				Assert.True(play.Hero.teleporting);
				play.Step(60);

				DialogManager dialog = play.Level.dialogManager;
				// Three messages are queued and the first one is shown. A tap held for 10 frames
				// moves on exactly one message, to two.
				dialog.Reset();
				foreach (string text in new[] { "one", "two", "three" }) dialog.AddMessage(text, fixture.Game.screenManager.Font, true);
				dialog.NextMessage();
				Input.Touch(4, TouchLocationState.Pressed, new Vector2(680, 380));
				play.Step(10);
				Input.Touch(4, TouchLocationState.Released, new Vector2(680, 380));
				play.Step(2);
				Assert.Equal("two", Shown(play.Level));

				// The tap that closes the dialog does not jump too
				y = play.Hero.position.Y;
				// Two more taps show three and then close the dialog, and the hero's y stays
				// within 2 pixels.
				for (int id = 5; id <= 6; id++) {
					Input.Touch(id, TouchLocationState.Pressed, new Vector2(680, 380));
					play.Step(3);
					Input.Touch(id, TouchLocationState.Released, new Vector2(680, 380));
					play.Step(3);
				}
				Assert.False(dialog.active);
				play.Step(10);
				Assert.InRange(play.Hero.position.Y, y - 2, y + 2);
			} finally {
				// Releases every touch still down on the game window's panel state, so later tests
				// in the shared game start with none.
				typeof(TouchPanelState).GetMethod("ReleaseAllTouches", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TouchPanel.GetState(fixture.Game.Window), null);
			}
		}

		[Fact]
		public void TheEditorAddsRemovesSavesLoadsAndDrawsALevel() {
			// The editor's files lie five folders up from where it runs
			string root = Path.Combine(fixture.DataHome, "editor");
			// root/a/b/c/d/e becomes the working directory, and AlterEgo2/AlterEgo2Content is made
			// under root for the saved level.
			string cwd = Path.Combine(root, "a", "b", "c", "d", "e");
			Directory.CreateDirectory(cwd);
			Directory.CreateDirectory(Path.Combine(root, "AlterEgo2", "AlterEgo2Content"));
			string old = Directory.GetCurrentDirectory();
			try {
				Directory.SetCurrentDirectory(cwd);
				Level level = new Level(fixture.Game.Services, fixture.Game.screenManager);
				level.LoadLevel(99, true);
				Preset block = new Preset(new Sprite(level.tileSets[0], new Animation(3)), Kind.SolidBlock, 1, 0);
				level.AddObject(block, new Vector2(12, 456), 0);
				level.AddObject(block, new Vector2(36, 456), 0);
				level.AddObject(block, new Vector2(60, 456), 0);
				level.AddObject(new Preset(new Sprite(level.tileSets[1], new Animation(8)), Kind.Hero, 3, 1), new Vector2(36, 420), 0);
				// After these calls the reload holds block 12, hero 36 and block 40 with id 7, in
				// that order; the last AddObject argument becomes the id.
				level.RemoveObject(new Vector2(62, 450), 1);
				level.AddObject(block, new Vector2(40, 456), 7);
				level.phantomKind = Level.PhantomKinds.Vertical;
				level.phantomsCount = 4;
				level.SaveLevel(99);

				Level again = new Level(fixture.Game.Services, fixture.Game.screenManager);
				again.LoadLevel(99, true);
				List<GameObject> objects = Input.Get<List<GameObject>>(again, "gameObjects");
				Assert.Equal(new[] { "SolidBlock 12 0", "Hero 36 0", "SolidBlock 40 7" }, objects.ConvertAll(go => go.kind + " " + go.position.X + " " + go.id));
				Assert.Equal(3, objects[0].sprite.animation.currentFrame);
				Assert.Equal(Level.PhantomKinds.Vertical, again.phantomKind);
				Assert.Equal(4, again.phantomsCount);
				// One Update and Draw set boundRect: the block at (12, 456) gets a 24 square from
				// (0, 444), which is its position less 12 on each axis.
				again.Update(new GameTime());
				again.Draw(fixture.Game.screenManager.SpriteBatch, false);
				Assert.Equal(new Rectangle(0, 444, 24, 24), objects[0].boundRect);
			} finally {
				Directory.SetCurrentDirectory(old);
			}
		}
	}
}
