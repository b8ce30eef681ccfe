/*
 * Runs the closing credits scene. It loads a level as a moving backdrop, sprays colored particles
 * over it, and scrolls a credits list upward, paced by the same frame counter that paces the
 * particles. LoadContent must run before Update, Draw or Unload, because those use the level it
 * creates. Each Update advances the counter and the free camera. Once the fade reaches Hidden
 * after Escape or Back, the screen hands control to a new MenuScreen and removes itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AlterEgo2;

namespace AlterEgo2 {
    class OutroScreen : Screen {
        private ContentManager content;
        private readonly Color skyColor = new Color(180, 180, 50);
        private Level level;
        private Random rnd = new Random();
        private Screen nextScreen;
        /// <summary>
        /// Frame counter shared by particle spawning and credit scrolling. It runs from 0 to 3030
        /// and then restarts, so both effects loop together.
        /// </summary>
        private int waterCount;
        /// <summary>
        /// Keyboard states from this tick and the previous one, compared to detect a fresh Escape
        /// press rather than a held key.
        /// </summary>
        private KeyboardState nowState;
        private KeyboardState preState;

        public OutroScreen() { }

        public override void Unload() {
            // Both fields used here are set only in LoadContent, so it must have run first.
            level.Dispose();
            this.content.Unload();
        }

        public override void LoadContent() {
            if (content == null) {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            level = new Level(ScreenManager.Game.Services, ScreenManager);
            // This level is drawn behind the credits and moved through its free camera in Update.
            level.LoadLevel(36, false);
            ScreenManager.PlaySong("music/outro", "outro");
            // Resetting elapsed time keeps the time spent loading from counting as one long first
            // frame.
            ScreenManager.Game.ResetElapsedTime();
        }

        public void UpdateBackground() {
            waterCount++;
            // The counter is reset once it reaches 3031. At 3030 the credit offset is 1515 pixels,
            // so the last line (base 1400) sits at -115, above the top edge, before the list
            // restarts.
            if (waterCount > 3030) {
                waterCount = 0;
            }

            // The level number picks one of four particle styles: at or below 10, 11-20, 21-30,
            // and above 30. The ranges don't overlap, so only one branch runs per tick. In each
            // branch, residues 0, 1 and 2 of the counter modulo 8 each spawn one particle. For
            // example, counts 16, 17 and 18 spawn, and 19 to 23 don't.
            if (level.levelNum <= 10) {
                if (waterCount % 8 == 0) {
                    // The x position is 600 plus rnd.Next(-400, 400), whose upper bound is
                    // exclusive, so it ranges from 200 to 999. Horizontal speed ranges from -2.0
                    // to 1.9, and vertical speed from -4.0 to -1.1.
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-40, -10) * .1f),
                        Color.White * .8f, 500, 6, false));
                }

                if (waterCount % 8 == 1) {
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-40, -10) * .1f),
                        Color.White * .8f, 500, 4, false));
                }

                if (waterCount % 8 == 2) {
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-20, -10) * .1f),
                        Color.LightBlue * .8f, 500, 2, false));
                }
            }

            if (level.levelNum > 10 && level.levelNum <= 20) {
                if (waterCount % 8 == 0) {
                    // This band starts particles at y -380 with a positive vertical speed of 1.0
                    // to 1.9, the opposite of the other bands, which start at 480 with a negative
                    // speed.
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), -380), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(10, 20) * .1f),
                        Color.CornflowerBlue * .8f, 500,  5, false));
                }

                if (waterCount % 8 == 1) {
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), -380), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(10, 20) * .1f),
                        Color.DeepSkyBlue * .8f, 500, 4, false));
                }

                if (waterCount % 8 == 2) {
                    // The third particle here passes 850 instead of 500 and gets a slower vertical
                    // speed of 0.5 to 0.9.
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), -380), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(5, 10) * .1f),
                        Color.LightBlue * .8f, 850, 6, false));
                }
            }

            if (level.levelNum > 20 && level.levelNum <= 30) {
                if (waterCount % 8 == 0) {
                    // Centered on 700 instead of 600, so x ranges from 300 to 1099.
                    level.pm.SpawnParticle(new Particle(new Vector2(700 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-40, -20) * .1f),
                        Color.Pink * .8f, 500, 6, false));
                }

                if (waterCount % 8 == 1) {
                    level.pm.SpawnParticle(new Particle(new Vector2(700 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-40, -20) * .1f),
                        Color.LightPink * .8f, 500, 4, false));
                }

                if (waterCount % 8 == 2) {
                    level.pm.SpawnParticle(new Particle(new Vector2(700 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-30, -20) * .1f),
                        Color.LightPink * .8f, 500, 2, false));
                }

                // Multiples of 128 are also multiples of 8, so on those ticks this adds a fourth,
                // white particle passed 12 where the others pass 2 to 6.
                if (waterCount % 128 == 0) {
                    level.pm.SpawnParticle(new Particle(new Vector2(700 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-30, -20) * .1f),
                        Color.White * .8f, 500, 12, false));
                }
            }

            if (level.levelNum > 30) {
                if (waterCount % 8 == 0) {
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-40, -10) * .1f),
                        Color.Plum * .8f, 500, 3, false));
                }

                if (waterCount % 8 == 1) {
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-40, -10) * .1f),
                        Color.Plum * .8f, 500, 4, false));
                }

                if (waterCount % 8 == 2) {
                    level.pm.SpawnParticle(new Particle(new Vector2(600 + rnd.Next(-400, 400), 480), new Vector2(rnd.Next(-20, 20) * .1f, rnd.Next(-20, -10) * .1f),
                        Color.Plum * .8f, 500, 2, false));
                }
            }
        }

        public override void Update(GameTime gameTime) {
            // Saving the previous state before reading the new one makes the Escape check below
            // fire only once per press.
            preState = nowState;
            nowState = Keyboard.GetState();

            UpdateBackground();
            level.UpdateFreeCamera(gameTime);

            // Back is checked by its held state, but the Active guard means only the first tick
            // starts the fade-out and plays the sound.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) {
                if (screenState == ScreenState.Active) {
                    screenState = ScreenState.FadeOut;
                    level.swapSound.Play(ScreenManager.sound, 0, 0);
                }
            }

            if (nowState.IsKeyDown(Keys.Escape) && preState.IsKeyUp(Keys.Escape)) {
                if (screenState == ScreenState.Active) {
                    screenState = ScreenState.FadeOut;
                    level.swapSound.Play(ScreenManager.sound, 0, 0);
                }
            }

            // After the fade-out completes, a new MenuScreen is added before this screen removes
            // itself.
            if (screenState == ScreenState.Hidden) {
                ScreenManager.AddScreen(new MenuScreen());
                ScreenManager.RemoveScreen(this);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            // The level is drawn first and the credits in a later batch, so the text appears over
            // the level.
            ScreenManager.GraphicsDevice.Clear(Color.DarkBlue * .3f);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            level.Draw(spriteBatch, false);
            spriteBatch.Begin();
            // Each credit line is drawn at x 400, at its own base y minus half the counter, so the
            // list scrolls half a pixel per tick. At count 400, for example, this heading is at y
            // 400 and the last line at 1200.
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 600 - waterCount * .5f), "Credits", Color.White);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 640 - waterCount * .5f), "Code,Levels", Color.Gold);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 660 - waterCount * .5f), "Alan Brooks", Color.White);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 700 - waterCount * .5f), "Sprites", Color.Gold);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 720 - waterCount * .5f), "Alan Brooks", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 740 - waterCount * .5f), "Tom Fischer", Color.White);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 780 - waterCount * .5f), "Music,Sounds", Color.Gold);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 800 - waterCount * .5f), "Paul Meyer (Tempo)", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 820 - waterCount * .5f), "Eric Lund (Hue)", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 840 - waterCount * .5f), "Alan Brooks", Color.White);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 880 - waterCount * .5f), "Beta Testers", Color.Gold);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 900 - waterCount * .5f), "Nora Blake", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 920 - waterCount * .5f), "Oleg Frost", Color.White);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 960 - waterCount * .5f), "Special Thanks", Color.Gold);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 980 - waterCount * .5f), "Luc Moreau", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1000 - waterCount * .5f), "Sam Orlov", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1020 - waterCount * .5f), "Mark Hale (Bright Quill)", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1040 - waterCount * .5f), "Neil Grant (TileScout)", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1060 - waterCount * .5f), "Yuri Volkov", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1080 - waterCount * .5f), "Pavel Sorin", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1100 - waterCount * .5f), "Colin Reed", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1120 - waterCount * .5f), "MonoGame Team", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1140 - waterCount * .5f), "Dream Build Play Team", Color.White);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1160 - waterCount * .5f), "... and YOU", Color.White);

            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1260 - waterCount * .5f), "Thanks For Playing", Color.Violet);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1300 - waterCount * .5f), "Goodbye", Color.Gold);
            ScreenManager.DrawShadowStringOutro(new Vector2(400, 1400 - waterCount * .5f), "www.gamestudio.example", Color.GreenYellow);
            spriteBatch.End();
        }
    }
}
