using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlterEgo2
{
    // The jump and swap buttons of touch play
    public class TouchButton
    {
        Rectangle bounds;
        Texture2D texture;
        public bool isClicked;
        // While it counts down, touches are not taken
        public int tapCount;
        bool touched;
        bool held;

        public TouchButton(Vector2 position, int size, Texture2D texture)
        {
            bounds = new Rectangle((int)position.X, (int)position.Y, size, size);
            this.texture = texture;
        }

        /// <summary>
        /// isClicked lasts only until the next Update. held keeps whether a dialog touch landed
        /// since the previous Update.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            isClicked = false;
            held = touched;
            touched = false;
            // Counts down one per Update and stops at zero.
            if (tapCount > 0) tapCount--;
        }

        public void CheckTap(Vector2 position)
        {
            if (tapCount == 0 && bounds.Contains(position)) isClicked = true;
        }

        // While a dialog shows a held finger takes one message only
        public void CheckTapDialog(Vector2 position)
        {
            if (bounds.Contains(position))
            {
                // A finger kept on the button sets held each frame, so it clicks only on its first
                // frame.
                if (tapCount == 0 && !held) isClicked = true;
                touched = true;
            }
        }
    }
}
