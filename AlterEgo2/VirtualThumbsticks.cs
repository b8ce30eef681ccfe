/*
 * Turns one finger into a stick value on each call. The first newly pressed touch left of x 400
 * becomes the centre, and the stick is that finger's offset divided by 64, cut to length 1. When
 * the finger lifts or is lost, the stick reads zero and the next press starts again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace AlterEgo2
{
    // The stick of touch play: a touch that starts on the left half of the screen is its centre
    public static class VirtualThumbsticks
    {
        const float MaxDistance = 64f;

        static int leftId = -1;
        static Vector2 leftCenter;

        public static Vector2 LeftThumbstick { get; private set; }

        public static void Update()
        {
            LeftThumbstick = Vector2.Zero;
            bool found = false;

            foreach (TouchLocation touch in TouchPanel.GetState())
            {
                if (touch.State == TouchLocationState.Released || touch.State == TouchLocationState.Invalid)
                {
                    continue;
                }
                if (leftId == -1 && touch.State == TouchLocationState.Pressed && touch.Position.X < 400)
                {
                    leftId = touch.Id;
                    leftCenter = touch.Position;
                }
                if (touch.Id == leftId)
                {
                    // With the centre at (100, 300), a finger at (132, 300) gives (0.5, 0); at
                    // (200, 300) the value 1.56 is cut to (1, 0).
                    Vector2 stick = (touch.Position - leftCenter) / MaxDistance;
                    if (stick.Length() > 1) stick.Normalize();
                    LeftThumbstick = stick;
                    found = true;
                }
            }

            if (!found) leftId = -1;
        }
    }
}
