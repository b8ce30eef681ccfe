using System;
using Microsoft.Xna.Framework;

namespace AlterEgo2
{
    public static class RectangleExtensions
    {
        // How far a overlaps b on each axis, signed so that adding it moves a out of b
        public static Vector2 GetIntersectionDepth(this Rectangle a, Rectangle b)
        {
            float halfWidths = (a.Width + b.Width) / 2.0f;
            float halfHeights = (a.Height + b.Height) / 2.0f;
            float distanceX = (a.Left + a.Width / 2.0f) - (b.Left + b.Width / 2.0f);
            float distanceY = (a.Top + a.Height / 2.0f) - (b.Top + b.Height / 2.0f);

            // Edges that only touch count as no overlap and give zero.
            if (Math.Abs(distanceX) >= halfWidths || Math.Abs(distanceY) >= halfHeights)
            {
                return Vector2.Zero;
            }

            // a=(0,0,10,10), b=(8,0,10,10): centres 5 and 13, distanceX -8, halfWidths 10, depthX
            // -2, so a moves left 2.
            float depthX = distanceX > 0 ? halfWidths - distanceX : -halfWidths - distanceX;
            float depthY = distanceY > 0 ? halfHeights - distanceY : -halfHeights - distanceY;
            return new Vector2(depthX, depthY);
        }
    }
}
