/*
 * Provides the game's short-lived visual effects: coloured squares or sprites that drift,
 * optionally fall, shrink over their last 20 frames and are then discarded, plus a text message
 * record sized by a sprite font. ParticleManager owns the live particles: each frame it adds its
 * wind to their velocities, advances them and removes the expired ones. It draws only those inside
 * an 800x480 window offset by the level's world position. ParticlesEmmiter feeds a manager by
 * spawning a batch of plain particles at random offsets every fixed number of updates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace AlterEgo2
{
    public class Message
    {
        public string text;
        public Vector2 position;
        public int width;
        public int height;
        public Color color;
        public int count;

        public Message(string text, Vector2 position, SpriteFont font, Color color)
        {
            this.text = text;
            this.color = color;
            this.position = position;
            this.width = 0;
            this.height = 0;
            // When width is still 0 after this loop, the block below measures the whole string as
            // a single line.
            for (int i = 1; i < text.Length; i++)
            {
                if (text[i].ToString() == "/n")
                {
                    if (this.width < (int)font.MeasureString(text.Substring(0, i)).X)
                    {
                        this.width = (int)font.MeasureString(text.Substring(0, i)).X;
                        this.height = (int)font.MeasureString(text.Substring(0, i)).Y;
                    }
                }
            }
            if (this.width == 0)
            {
                this.width = (int)font.MeasureString(text).X;
                this.height = (int)font.MeasureString(text).Y;
            }
        }
    }


    public class Particle
    {
        public Vector2 position;
        public Vector2 velocity;
        Color color;
        public int lifeTime;
        int size = 4;
        int drawSize;
        /// <summary>
        /// Starts at 0.2 and grows by 1.2x on every Update while gravity is enabled, so the fall
        /// speeds up each frame: 0.2, 0.24, 0.288, and so on.
        /// </summary>
        float gravity = 0.2f;
        bool gravityEnabled;
        /// <summary>
        /// When true, Draw renders the sprite and ignores both the texture and size.
        /// </summary>
        bool spriteMode;
        SpriteEngine.Sprite sprite;
        SpriteEffects effect;

        /// <summary>
        /// Plain square particle with the default size of 4 and no gravity.
        /// </summary>
        public Particle(Vector2 position, Vector2 velocity, Color color, int lifeTime)
        {
            this.position = position;
            this.velocity = velocity;
            this.lifeTime = lifeTime;
            this.color = color;
            spriteMode = false;
        }

        public Particle(Vector2 position, Vector2 velocity, Color color, int lifeTime, int size, bool gravityEnabled = false)
        {
            this.position = position;
            this.velocity = velocity;
            this.lifeTime = lifeTime;
            this.color = color;
            this.size = size;
            this.gravityEnabled = gravityEnabled;
            spriteMode = false;
        }

        public Particle(Vector2 position, Vector2 velocity, SpriteEngine.Sprite sprite, Color color, int lifeTime, SpriteEffects effect)
        {
            this.position = position;
            this.velocity = velocity;
            this.lifeTime = lifeTime;
            this.color = color;
            this.spriteMode = true;
            this.sprite = sprite;
            this.effect = effect;
        }

        public Particle(Vector2 position, Vector2 velocity, SpriteEngine.Sprite sprite, Color color, int lifeTime, SpriteEffects effect, bool gravity)
        {
            this.position = position;
            this.velocity = velocity;
            this.lifeTime = lifeTime;
            this.color = color;
            this.spriteMode = true;
            this.sprite = sprite;
            this.effect = effect;
            this.gravityEnabled = gravity;
        }

        public void Update(GameTime gameTime)
        {
            position += velocity;
            if (gravityEnabled)
            {
                // Gravity is added to Y on top of velocity and is never stored in velocity.
                gravity *= 1.2f;
                position.Y += gravity;
            }
            lifeTime--;
            if (lifeTime <= 20)
            {
                // Over the last 20 frames the square shrinks linearly to nothing; for size 4,
                // lifeTime 20 gives 4, 10 gives 2 and 0 gives 0.
                drawSize = (int)(size * lifeTime * 0.05f);
            }
        }

        /// <summary>
        /// Unlike ParticleManager's wind, this overload adds the wind to position for this frame
        /// only and leaves velocity unchanged.
        /// </summary>
        public void Update(GameTime gameTime, Vector2 globalWind)
        {
            position += velocity + globalWind;
            if (gravityEnabled)
            {
                gravity *= 1.2f;
                position.Y += gravity;
            }
            lifeTime--;
            if (lifeTime <= 20)
            {
                drawSize = (int)(size * lifeTime * 0.05f);
            }
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D texture)
        {
            if (spriteMode == false)
            {
                if (lifeTime > 20)
                {
                    spriteBatch.Draw(texture, new Rectangle((int)position.X - size / 2, (int)position.Y - size / 2, size, size), color);
                }
                else
                {
                    spriteBatch.Draw(texture, new Rectangle((int)position.X - drawSize / 2, (int)position.Y - drawSize / 2, drawSize, drawSize), color);
                }
            }
            else
            {
                if (lifeTime > 20)
                {
                    sprite.Draw(spriteBatch, position, 1, color, effect);
                }
                else
                {
                    // Scale goes from 1 at lifeTime 20 down to 0, matching the square's shrink;
                    // lifeTime 10 gives 0.5.
                    sprite.Draw(spriteBatch, position, lifeTime * 0.05f, color, effect);
                }
            }
        }
    }

    public class ParticleManager
    {
        Texture2D pTexture;
        List<Particle> particlesList = new List<Particle>();
        public int layer = 2;
        Random rnd = new Random();
        public Vector2 globalWind = Vector2.Zero;
        Level level;

        public ParticleManager(Texture2D particleTexture, int layer, Level level)
        {
            pTexture = particleTexture;
            this.layer = layer;
            this.level = level;
        }

        /// <summary>
        /// Leaves pTexture null and layer at 2, so square particles drawn through this manager
        /// receive a null texture.
        /// </summary>
        public ParticleManager(Level level)
        {
            this.level = level;
        }

        public void SpawnParticle(Particle part)
        {
            particlesList.Add(part);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (Particle p in particlesList)
            {
                // Adding the world offset turns the particle's position into a screen position,
                // which must lie strictly within 0..800 on X and 0..480 on Y before it is drawn.
                if (Math.Abs(p.position.X + level.worldX - 400) < 400 && Math.Abs(p.position.Y + level.worldY - 240) < 240)
                {
                    p.Draw(spriteBatch, pTexture);
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < particlesList.Count; i++)
            {
                // Wind builds up in the velocity: with a wind of (0.1, 0) a particle gains 0.1
                // more speed on every frame it lives.
                particlesList[i].velocity += globalWind;

                particlesList[i].Update(gameTime);
                if (particlesList[i].lifeTime < 0)
                {
                    // The post-decrement rechecks index i after removal, so the element that moves
                    // into this slot is not skipped; a particle is removed once lifeTime goes
                    // below 0, which is one update after it reaches 0.
                    particlesList.RemoveAt(i--);
                }
            }
        }

    }

    public class ParticlesEmmiter
    {
        Vector2 position;
        Color color;
        int lifeTime = 160;
        int minX;
        int minY;
        int maxX;
        int maxY;
        Vector2 velocity;
        int interval = 50;
        int count;
        int oneTimeCount = 1;

        public ParticlesEmmiter(Vector2 position, int interval, int oneTimeCount, Color color, int minX, int maxX, int minY, int maxY, Vector2 velocity, int lifeTime)
        {
            this.position = position;
            this.interval = interval;
            this.oneTimeCount = oneTimeCount;
            this.color = color;
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
            this.velocity = velocity;
            this.lifeTime = lifeTime;
        }

        /// <summary>
        /// count starts at 0 and is incremented before the test, so with interval 50 a batch spawns
        /// on the 50th, 100th, ... call; an interval below 1 never matches and spawns nothing.
        /// </summary>
        public void Update(GameTime gameTime, ParticleManager pm, Random rnd)
        {
            count++;
            if (count == interval)
            {
                count = 0;
                for (int i = 0; i < oneTimeCount; i++)
                    pm.SpawnParticle(new Particle(position + new Vector2(rnd.Next(minX, maxX), rnd.Next(minY, maxY)), velocity, color, lifeTime));
            }
        }
    }
}
