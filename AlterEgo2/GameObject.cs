/*
 * Holds one placed level object: its kind, its position and velocity, the start values kept for
 * resets, and a collision rectangle that Update rebuilds each frame from the sprite's cell size
 * around position. Objects with id 10 or more belong to the phantom's world. Draw and DrawPhantom
 * pick full opacity or a flickering alpha by that id, so each world's own objects look solid from
 * its side.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteEngine;

namespace AlterEgo2
{
    public class GameObject
    {
        // Stored as an int in the level files
        public enum GameObjectKind
        {
            /// <summary>
            /// Values count from Hero = 0 up to SkullShot = 35, so a kind added anywhere but the
            /// end changes what the stored numbers mean.
            /// </summary>
            Hero,
            SolidBlock,
            Platform,
            Ladder,
            Reshetka,
            Bridge,
            FallPlatform,
            LiftUp,
            LiftDown,
            LiftLeft,
            LiftRight,
            StopPoint,
            Dead,
            Exit,
            Pixel,
            PixelLeft,
            PixelRight,
            StrangePixel,
            Fakel,
            Teleport,
            NPC,
            Enemy,
            EnemyLeft,
            EnemyRight,
            EnemyUp,
            EnemyDown,
            FlyEnemyLeft,
            FlyEnemyRight,
            SmallEnemy,
            SmallEnemyLeft,
            SmallEnemyRight,
            BigEnemy,
            BigEnemyLeft,
            BigEnemyRight,
            BatEnemy,
            SkullShot
        }

        public Vector2 position;
        public Vector2 velocity;
        public Vector2 startPosition;
        public Vector2 startVelocity;
        public Vector2 tempPosition;
        public Sprite sprite;
        public GameObjectKind kind;
        public int depth;
        public int tileSet;
        public int id;
        public int tag;
        public int count;
        public int atackCount;
        public float rotation;
        public Rectangle boundRect;
        public bool heroOn;
        public bool preHeroOn;

        public GameObject(Vector2 position, Sprite sprite, GameObjectKind kind, int depth, int tileSet, Random rnd)
        {
            this.position = position;
            this.startPosition = position;
            this.sprite = new Sprite(sprite);
            this.kind = kind;
            this.depth = depth;
            this.tileSet = tileSet;
            // Torches and teleports don't flicker in step
            this.count = rnd.Next(0, 100);
        }

        public void Update(GameTime gameTime)
        {
            count++;
            sprite.Update(gameTime);
            // The box is centred on position: at (100, 50) with 24x24 cells it is (88, 38, 24,
            // 24).
            boundRect = new Rectangle((int)position.X - sprite.ss.cellWidth / 2, (int)position.Y - sprite.ss.cellHeight / 2, sprite.ss.cellWidth, sprite.ss.cellHeight);
            if (kind == GameObjectKind.SkullShot)
            {
                // Spin follows horizontal speed: velocity.X of -1.5 turns it by -0.15 each frame.
                rotation += velocity.X * 0.1f;
            }
        }

        // Objects of the phantom's world flicker like the phantom
        private float PhantomAlpha
        {
            // Swings between 0.4 and 0.9 as count grows; count * 10 is in radians, so the phase
            // jumps a long way each frame.
            get { return 0.65f + 0.25f * (float)Math.Cos(count * 10); }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draws unrotated; to show the rotation field that SkullShot sets, pass it to the
            // other overload.
            Draw(spriteBatch, 0f);
        }

        public void Draw(SpriteBatch spriteBatch, float rotation)
        {
            sprite.Draw(spriteBatch, position, id >= 10 ? PhantomAlpha : 1f, rotation);
        }

        public void DrawPhantom(SpriteBatch spriteBatch)
        {
            DrawPhantom(spriteBatch, 0f);
        }

        public void DrawPhantom(SpriteBatch spriteBatch, float rotation)
        {
            sprite.Draw(spriteBatch, position, id >= 10 ? 1f : PhantomAlpha, rotation);
        }
    }
}
