/*
 * Cuts a texture into equal cells and draws one cell, chosen by index, with SpriteBatch. Cells are
 * numbered row by row with cellsCount cells per row, so cellsCount acts as the column count. Three
 * overloads center the cell on the given position. The rotation overload instead uses the cell
 * center as its origin, so the sprite turns about that point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;



namespace SpriteEngine
{
	public class SpriteSheet
	{
		public int cellWidth, cellHeight, cellsCount;
		public Texture2D ssTexture;

		public SpriteSheet(Texture2D ssTexture, int cellWidth, int cellHeight, int cellsCount)
		{
			this.ssTexture = ssTexture;
			this.cellWidth = cellWidth;
			this.cellHeight = cellHeight;
			this.cellsCount = cellsCount;

		}

		public void Draw(SpriteBatch spriteBatch, Vector2 position, int cellNum)
		{
			int column;
			// With cellsCount 4, cell 6 gives row 1 and column 2, so the source rectangle starts
			// at (2*cellWidth, cellHeight); a zero cellsCount makes this division throw.
			int row = cellNum / this.cellsCount;
			column = cellNum % cellsCount;
			
			// Subtracting half the cell size (integer division) centers the destination rectangle
			// on position.
			spriteBatch.Draw(ssTexture, new Rectangle((int)position.X - cellWidth / 2, (int)position.Y - cellHeight / 2, this.cellWidth, this.cellHeight), new Rectangle(column * this.cellWidth, row * this.cellHeight, this.cellWidth, this.cellHeight), Color.White);

		}
		 public void Draw(SpriteBatch spriteBatch, Vector2 position, int cellNum, float alpha)
        {
            int column;
            int row = cellNum / this.cellsCount;
            column = cellNum % cellsCount;

            // Multiplying the color by alpha scales all four channels.
            spriteBatch.Draw(ssTexture, new Rectangle((int)position.X - cellWidth / 2, (int)position.Y - cellHeight / 2, this.cellWidth, this.cellHeight), new Rectangle(column * this.cellWidth, row * this.cellHeight, this.cellWidth, this.cellHeight), Color.White * alpha);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, int cellNum, float alpha, Color color, SpriteEffects effect)
        {
            int column;
            int row = cellNum / this.cellsCount;
            column = cellNum % cellsCount;

            spriteBatch.Draw(ssTexture, new Rectangle((int)position.X - cellWidth / 2, (int)position.Y - cellHeight / 2, this.cellWidth, this.cellHeight), new Rectangle(column * this.cellWidth, row * this.cellHeight, this.cellWidth, this.cellHeight), color * alpha, 0f, Vector2.Zero, effect, 0f);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, int cellNum, float alpha, Color color, float rotation)
        {
            int column;
            int row = cellNum / this.cellsCount;
            column = cellNum % cellsCount;

            // No half-cell offset is applied here, because the origin of half the cell size
            // already places the cell center at position.
            spriteBatch.Draw(ssTexture, new Rectangle((int)position.X, (int)position.Y, this.cellWidth, this.cellHeight), new Rectangle(column * this.cellWidth, row * this.cellHeight, this.cellWidth, this.cellHeight), color * alpha, rotation, new Vector2(cellWidth / 2, cellHeight / 2), SpriteEffects.None, 0f);
        }
		
	}
}
