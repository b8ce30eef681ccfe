/*
 * Queues lines of dialog and shows one at a time in a dark box above whoever says it, reading the
 * hero's and the phantom's screen positions from level.player on every draw. NextMessage advances
 * and sets active, Reset drops everything, and Draw keeps the box inside the 800x480 screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlterEgo2
{
    // The talk of the NPCs (said on the phantom's side) and the hero's replies
    public class DialogManager
    {
        static readonly Color PhantomColor = Color.Plum;
        static readonly Color HeroColor = Color.White;

        Level level;
        Queue<Message> messages = new Queue<Message>();
        /// <summary>
        /// The line on screen; while it is null, Update and Draw do nothing.
        /// </summary>
        Message message;
        public bool active;
        public bool afterDialog;

        public DialogManager(Level level)
        {
            this.level = level;
        }

        public void AddMessage(string text, SpriteFont font, bool phantom)
        {
            // The colour doubles as the speaker mark: Draw compares it with PhantomColor to pick
            // whose position the box follows.
            messages.Enqueue(new Message(text, Vector2.Zero, font, phantom ? PhantomColor : HeroColor));
        }

        public void NextMessage()
        {
            // An empty queue leaves no message, so active turns false and the dialog ends.
            message = messages.Count > 0 ? messages.Dequeue() : null;
            active = message != null;
        }

        public void Reset()
        {
            messages.Clear();
            message = null;
            active = false;
        }

        public void Update(GameTime gameTime)
        {
            if (message != null) message.count++;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, Texture2D blank)
        {
            if (message == null) return;

            Vector2 speaker = message.color == PhantomColor ? level.player.screenPhantomPosition : level.player.screenPlayerPosition;
            // Centres the box on the speaker with an 8-pixel margin: a speaker at x 100 with a
            // 200-wide message gives 0, which is clamped to 8.
            message.position.X = MathHelper.Clamp(speaker.X - message.width / 2, 8, 792 - message.width);
            message.position.Y = MathHelper.Clamp(speaker.Y - 40 - message.height, 8, 472 - message.height);

            spriteBatch.Draw(blank, new Rectangle((int)message.position.X - 6, (int)message.position.Y - 4, message.width + 12, message.height + 8), Color.Black * 0.6f);
            spriteBatch.DrawString(font, message.text, message.position, message.color);
        }
    }
}
