/*
 * A button the size of its texture at a fixed position. CheckForTap tests a point against those
 * bounds and raises Tapped, Update counts frames for the selected button's pulse, and Draw centres
 * the label with a drop shadow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlterEgo2 {
	// A menu button: Enter or a tap raises Tapped, Left and Right the cursor events
	public class SimpleButton {
		Vector2 position;
		Texture2D texture;
		int count;
		public string Text;
		public bool selected;

		public event EventHandler Tapped;
		public event EventHandler LeftCursor;
		public event EventHandler RightCursor;

		public SimpleButton(Vector2 position, string text, Texture2D texture) {
			this.position = position;
			this.Text = text;
			this.texture = texture;
		}

		Rectangle Bounds {
			get { return new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height); }
		}

		public void Tap() {
			// With no handler attached, nothing happens.
			if (Tapped != null) Tapped(this, EventArgs.Empty);
		}

		public void Left() {
			if (LeftCursor != null) LeftCursor(this, EventArgs.Empty);
		}

		public void Right() {
			if (RightCursor != null) RightCursor(this, EventArgs.Empty);
		}

		public void CheckForTap(Point point) {
			// The point must be in the same screen coordinates as position.
			if (Bounds.Contains(point)) Tap();
		}

		public void Update(GameTime gameTime) {
			count++;
		}

		// Buttons not selected are drawn at alpha
		public void Draw(SpriteBatch batch, Texture2D blank, SpriteFont font, float alpha) {
			Rectangle bounds = Bounds;
			// A selected button pulses between 0.7 and 1.0 about every 63 frames (2π / 0.1).
			float shade = selected ? 0.85f + 0.15f * (float)Math.Sin(count * 0.1f) : alpha;
			// A gold frame, 4 pixels wider on each side, sits behind the selected button.
			if (selected) batch.Draw(blank, new Rectangle(bounds.X - 4, bounds.Y - 4, bounds.Width + 8, bounds.Height + 8), Color.Gold * 0.8f);
			batch.Draw(texture, bounds, Color.White * shade);
			Vector2 size = font.MeasureString(Text);
			Vector2 textPosition = new Vector2(bounds.Center.X - size.X / 2, bounds.Center.Y - size.Y / 2);
			batch.DrawString(font, Text, textPosition + new Vector2(2, 2), Color.Black * shade);
			batch.DrawString(font, Text, textPosition, (selected ? Color.Gold : Color.White) * shade);
		}
	}
}
