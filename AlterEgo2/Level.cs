/*
 * Runs one playable or editable level. The constructor loads the level's textures, sprite sheets
 * and sounds. LoadLevel then reads a binary object list into gameObjects, and outside the editor
 * PreLevel rewrites the placement markers into runtime kinds, moves enemies into enemiesList and
 * builds the Player from the Hero marker. Each frame Update picks the editor or gameplay path, and
 * gameplay handles dialog input, the player, enemies, pickups, platforms and the exit before
 * easing the camera. Player-side queries such as isSolidObject and GetCollision split the world by
 * id: objects below 10 belong to the player and objects at 10 or above to the phantom. LoadLevel
 * must run before gameplay updates, because only PreLevel creates player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using SpriteEngine;

namespace AlterEgo2
{
    /// <summary>
    /// Owns a private ContentManager, so Dispose can unload every asset this level loaded in one
    /// call.
    /// </summary>
    public class Level : IDisposable
    {
        /// <summary>
        /// Created per level with the "Content" root; everything loaded through it is released by
        /// Dispose.
        /// </summary>
        private ContentManager content;
        private Texture2D tilesTexture;
        private Texture2D tilesTexture2;
        private Texture2D heroTexture;
        private Texture2D collectTexture;
        private Texture2D enemysTexture;
        private Texture2D enemysTexture2;
        private Texture2D blank;
        private Texture2D sky;

        private Texture2D flareTexture;
        private Texture2D flareTexture2;

        /// <summary>
        /// Sheets are appended in a fixed order, and each saved object's tileSet value is an index
        /// into this list. Reordering or inserting Add calls in the constructor therefore changes
        /// which sheet every loaded object uses. Index 0 is the 24-pixel tile sheet that
        /// LoadListFromFile and the skull shots use; index 1 is the hero sheet passed to Player in
        /// PreLevel.
        /// </summary>
        public List<SpriteSheet> tileSets = new List<SpriteSheet>();
        /// <summary>
        /// Shared particle system for torches, pixels, exits and shots. Update advances it and the
        /// draw methods render it on the layer equal to pm.layer.
        /// </summary>
        public ParticleManager pm;

        public SoundEffect walkSound;
        public SoundEffect jumpSound;
        public SoundEffect landSound;
        public SoundEffect collectSound;
        public SoundEffect swapSound;
        public SoundEffect hitSound;
        public SoundEffect deadSound;
        public SoundEffect exitSound;
        public SoundEffect finishedSound;
        public SoundEffect bridgeSound;
        public SoundEffect clickSound;
        /// <summary>
        /// Looping instances built from walkSound. The ladder copy is the same sound played at a
        /// lower pitch.
        /// </summary>
        public SoundEffectInstance walkInstance;
        public SoundEffectInstance ladderInstance;

        public Player player;
        /// <summary>
        /// Set by LoadLevel; it decides whether Update and Draw take the editor or the gameplay
        /// path.
        /// </summary>
        private bool editorMode;
        /// <summary>
        /// Frame counter, incremented once per update. Particle effects take count modulo 3, 4, 8
        /// or 9 to spread their spawns over frames.
        /// </summary>
        int count;
        public int levelNum;
        /// <summary>
        /// Read from the level file after the object list. While it is above zero, the number is
        /// drawn beside the phantom.
        /// </summary>
        public int phantomsCount;

        /// <summary>
        /// Camera translation added to every world-space draw. Scroll moves it toward minus the
        /// player's position plus the view half-size.
        /// </summary>
        public float worldX;
        public float worldY;
        /// <summary>
        /// Level extents computed in PreLevel from every object position; Scroll clamps the camera
        /// with maxX and minY.
        /// </summary>
        float maxX;
        float maxY;
        float minY;

        public ScreenManager screenManager;
        Random rnd = new Random();
        /// <summary>
        /// Static and interactive objects. Enemies live in enemiesList, and killed enemies wait in
        /// enemySpawners until their spawner reports isDead and returns them.
        /// </summary>
        List<GameObject> gameObjects = new List<GameObject>();
        List<GameObject> enemiesList = new List<GameObject>();
        List<EnemySpawner> enemySpawners = new List<EnemySpawner>();
        /// <summary>
        /// Number of uncollected Pixel objects. PreLevel counts them and collection counts down;
        /// the exit works only when this reaches exactly zero.
        /// </summary>
        float totalPixels;
        public bool levelCompleted;
        public DialogManager dialogManager;
        /// <summary>
        /// Current and previous keyboard snapshots; comparing them turns held keys into single
        /// presses.
        /// </summary>
        KeyboardState nowState;
        KeyboardState preState;
        /// <summary>
        /// Read from the level file. In the editor it picks how the phantom preview is mirrored,
        /// and in gameplay the Vertical kind stops the phantom from stomping enemies.
        /// </summary>
        public PhantomKinds phantomKind;
        /// <summary>
        /// PreLevel hides the swap button on level 1, and talking to the NPC with id 3 on that
        /// level shows it again.
        /// </summary>
        public bool showSwapButton = true;
        /// <summary>
        /// Cleared on each living frame without teleporting, and set while the player overlaps a
        /// Teleport object.
        /// </summary>
        public bool onTeleport;

        /// <summary>
        /// Stored in level files as an int, so the order of these values must not change.
        /// </summary>
        public enum PhantomKinds
        {
            Horizontal,
            Vertical,
            Fixed,
            Catched
        }
        /// <summary>
        /// Loads every asset up front. screenManager may be null here, which only skips the volume
        /// setup below; the gameplay paths later read screenManager.sound and screenManager.Font.
        /// </summary>
        public Level(IServiceProvider serviceProvider, ScreenManager screenManager)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");

            flareTexture = content.Load<Texture2D>("flare");
            flareTexture2 = content.Load<Texture2D>("flare2");

            tilesTexture = content.Load<Texture2D>("tiles");
            // Index 0: the 24x24 tile sheet that serialized objects fall back to before their
            // tileSet is read.
            tileSets.Add(new SpriteSheet(tilesTexture, 24, 24, 9));
            heroTexture = content.Load<Texture2D>("hero");
            // Index 1: the hero sheet, used by PreLevel to build the Player.
            tileSets.Add(new SpriteSheet(heroTexture, 24, 48, 8));
            collectTexture = content.Load<Texture2D>("collect");
            tileSets.Add(new SpriteSheet(collectTexture, 24, 24, 8));
            tileSets.Add(new SpriteSheet(tilesTexture, 72, 72, 3));
            tileSets.Add(new SpriteSheet(heroTexture, 48, 48, 4));
            enemysTexture = content.Load<Texture2D>("enemies");
            tileSets.Add(new SpriteSheet(enemysTexture, 24, 48, 8));
            tileSets.Add(new SpriteSheet(enemysTexture, 48, 24, 4));
            tileSets.Add(new SpriteSheet(tilesTexture, 72, 24, 3));
            enemysTexture2 = content.Load<Texture2D>("enemies2");
            tileSets.Add(new SpriteSheet(enemysTexture2, 48, 24, 4));
            tilesTexture2 = content.Load<Texture2D>("tiles2");
            tileSets.Add(new SpriteSheet(tilesTexture2, 72, 24, 9));
            tileSets.Add(new SpriteSheet(tilesTexture2, 24, 24, 8));

            controlstickBoundry = content.Load<Texture2D>("controlstickBoundary");
            controlstick = content.Load<Texture2D>("controlstick");
            // Screen-space positions for the on-screen stick. HandleThumbStick returns the stick
            // to (80, 369) whenever it is released.
            controlstickBoundryPosition = new Vector2(59, 347);
            controlstickStratupPosition = new Vector2(80, 369);

            buttonJumpTexture = content.Load<Texture2D>("button1");
            buttonFlipTexture = content.Load<Texture2D>("button2");

            // Both buttons sit in the right half of the 800-wide screen. Gameplay only checks taps
            // with X above 400 against them, which leaves the left half for the thumbstick.
            buttonJump = new TouchButton(new Vector2(656,357), 64, buttonJumpTexture);
            buttonFlip = new TouchButton(new Vector2(528, 357), 64, buttonFlipTexture);
  
            walkSound = content.Load<SoundEffect>("sound/walk");
            landSound = content.Load<SoundEffect>("sound/land");
            jumpSound = content.Load<SoundEffect>("sound/jump");
            swapSound = content.Load<SoundEffect>("sound/swap");
            hitSound = content.Load<SoundEffect>("sound/hit");
            deadSound = content.Load<SoundEffect>("sound/dead");
            exitSound = content.Load<SoundEffect>("sound/exit");
            bridgeSound = content.Load<SoundEffect>("sound/bridge");
            clickSound = content.Load<SoundEffect>("sound/click");
            finishedSound = content.Load<SoundEffect>("sound/finished");
            collectSound = content.Load<SoundEffect>("sound/collect");

            // Both looping instances come from walkSound; the ladder one is pitched down by 0.2.
            walkInstance = walkSound.CreateInstance();
            walkInstance.IsLooped = true;
            ladderInstance = walkSound.CreateInstance();
            ladderInstance.Pitch = -0.2f;
            ladderInstance.IsLooped = true;

            // Volume is copied only when a manager exists; otherwise the instances keep their
            // default volume.
            if (screenManager != null)
            {
                walkInstance.Volume = screenManager.sound;
                ladderInstance.Volume = screenManager.sound;
            }

            pm = new ParticleManager(content.Load<Texture2D>("particle"), 0, this);

            sky = content.Load<Texture2D>("sky1");
            blank = content.Load<Texture2D>("blank");

            dialogManager = new DialogManager(this);

            this.screenManager = screenManager;
        }

        /// <summary>
        /// Removes every object on the given depth whose position lies within 12 pixels of pos,
        /// which is half a 24-pixel cell. For pos (5,5), an object at (0,0) is about 7.1 away and
        /// is removed, while one at (24,0) is about 19.6 away and stays.
        /// </summary>
        public void RemoveObject(Vector2 pos, int depth)
        {
            for (int i = 0; i < gameObjects.Count; i++)
            {
                float l = ((gameObjects[i].position - pos)).Length();
                if (gameObjects[i].depth == depth && l < 12)
                {
                    // Decrementing i after RemoveAt makes the loop re-examine slot i, which now
                    // holds the element that followed the removed one.
                    gameObjects.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Placing an object first clears that cell on the same depth, so objects replace each
        /// other instead of stacking. LoadListFromFile also goes through here, so of two file
        /// entries at one cell and depth, only the later one survives.
        /// </summary>
        public void AddObject(GameObject go)
        {
            RemoveObject(go.position, go.depth);
            gameObjects.Add(go);
        }

        /// <summary>
        /// Builds the object from the preset's sprite, kind, depth and tile sheet, then goes
        /// through the replacing overload.
        /// </summary>
        public void AddObject(Preset preset, Vector2 position, int id)
        {
            GameObject go = new GameObject(position, preset.sprite, preset.kind, preset.depth, preset.tileSet, rnd);
            go.id = id;
            AddObject(go);
        }

        /// <summary>
        /// In the editor, objects only animate; there is no input, physics or camera movement here.
        /// </summary>
        public void EditorModeUpdate(GameTime gameTime)
        {
            count++;

            foreach (GameObject go in gameObjects)
            {
                go.Update(gameTime);
            }
        }

        /// <summary>
        /// One gameplay frame, in this order: dialog and touch input, the player or its death
        /// animation, enemies and spawners (frozen while teleporting), every world object, then
        /// Scroll. It dereferences player, so PreLevel must have created one.
        /// </summary>
        public void GameplayModeUpdate(GameTime gameTime)
        {
            count++;
            // Shifting the snapshot before reading the new one lets "down now, up before" detect a
            // fresh press.
            preState = nowState;
            nowState = Keyboard.GetState();

            // While a dialog is open, a tap on either button (the swap button only if shown) or a
            // fresh Enter or Space press advances it. Several of these in one frame advance it
            // several times.
            if (dialogManager.active)
            {
                if ((buttonFlip.isClicked && showSwapButton) || buttonJump.isClicked)
                {
                    dialogManager.NextMessage();
                }
                if (nowState.IsKeyDown(Keys.Enter) && preState.IsKeyUp(Keys.Enter))
                {
                    dialogManager.NextMessage();
                }
                if (nowState.IsKeyDown(Keys.Space) && preState.IsKeyUp(Keys.Space))
                {
                    dialogManager.NextMessage();
                }
                // When the last message closes, preState is set equal to nowState. That way the
                // key that closed the dialog does not count as a new press when player.Update
                // compares the two snapshots later in this frame.
                if (!dialogManager.active)
                {
                    dialogManager.afterDialog = true;
                    preState = nowState;

                    buttonJump.tapCount = 10;
                    buttonFlip.tapCount = 10;
                }

                HandleThumbStick(gameTime);
                buttonJump.Update(gameTime);
                if (showSwapButton)
                {
                    buttonFlip.Update(gameTime);
                }

                // Only the last touch location survives the loop, and both buttons are checked
                // against that single point.
                TouchCollection touches = TouchPanel.GetState();

                if (touches.Count > 0)
                {
                    foreach (TouchLocation location in TouchPanel.GetState())
                    {
                        tapPosition = location.Position;
                    }
                    // Check Buttons
                    buttonJump.CheckTapDialog(tapPosition);   // Calls the check touch method
                    buttonFlip.CheckTapDialog(tapPosition);
                }

            }
            else
            {
                HandleThumbStick(gameTime);
                buttonJump.Update(gameTime);
                if (showSwapButton)
                {
                buttonFlip.Update(gameTime);
                }


                TouchCollection touches = TouchPanel.GetState();

                // Outside dialogs, every touch in the right half is tested against both buttons,
                // so multi-touch can press jump and swap together.
                if (touches.Count > 0)
                {
                    foreach (TouchLocation location in TouchPanel.GetState())
                    {
                        tapPosition = location.Position;

                        if (tapPosition.X > 400)
                        {
                            // Check Buttons
                            buttonJump.CheckTap(tapPosition);   // Calls the check touch method
                            buttonFlip.CheckTap(tapPosition);
                        }

                    }
                }

            }

            // For a living player: platform contact flags are rolled over, teleport overlap is
            // resolved, and then the player moves.
            if (!player.isDead)
            {
                if (!player.teleporting)
                {
                    onTeleport = false;
                }

                foreach (GameObject p in gameObjects)
                {
                    if (p.kind == GameObject.GameObjectKind.Platform)
                    {
                        // heroOn is cleared before player.Update runs, so afterwards it reflects
                        // only this frame's contact, while preHeroOn keeps last frame's. The
                        // bridge check below compares the two.
                        p.preHeroOn = p.heroOn;
                        p.heroOn = false;
                    }

                    // Overlapping a teleport places the phantom at the partner teleport
                    // (tempPosition from PreLevel), keeping the player's offset mirrored and 2
                    // pixels higher. With the teleport at (100,200), its partner at (500,80) and
                    // the player at (110,190), l is (-10,10) and the phantom lands at (510,68).
                    if (p.kind == GameObject.GameObjectKind.Teleport)
                    {
                        if (player.boundRect.Intersects(p.boundRect) && !player.teleporting)
                        {
                            onTeleport = true;

                            Vector2 l;
                            l = p.position - player.position;
                            player.phantomPosition = p.tempPosition - l + new Vector2(0, -2);
                        }
                    }
                }

                player.Update(gameTime, nowState, preState, dialogManager);
            }
            else
            {
                player.localPM.Update(gameTime);
                player.deadCount++;
            }
            // Enemies, spawners and shots all stand still while the player is teleporting.
            if (!player.teleporting)
            {
                for (int i = 0; i < enemySpawners.Count; i++)
                {
                    enemySpawners[i].Update(gameTime);

                    // A bat that left its spawner still flagged as swooping is reset to idle:
                    // counter and tag cleared, velocity zeroed, idle animation frames 4 to 7.
                    if (enemySpawners[i].enemy.kind == GameObject.GameObjectKind.BatEnemy && enemySpawners[i].enemy.tag != 0)
                    {
                        enemySpawners[i].enemy.atackCount = 0;
                        enemySpawners[i].enemy.tag = 0;
                        enemySpawners[i].enemy.velocity = Vector2.Zero;
                        enemySpawners[i].enemy.sprite.animation = new Animation(0.9f, 4, 7, true);
                    }

                    // A finished spawner hands its enemy back to the live list. The spawner is
                    // removed and i is stepped back so the next spawner is not skipped.
                    if (enemySpawners[i].isDead)
                    {
                        enemiesList.Add(enemySpawners[i].enemy);
                        enemySpawners.RemoveAt(i--);
                    }
                }

                for (int i = 0; i < enemiesList.Count; i++)
                {
                    GameObject go = enemiesList[i];
                    // Enemies with id below 10 interact with the player, and those with id 10 or
                    // above with the phantom.
                    if (go.id < 10 && go.boundRect.Intersects(player.BoundingRectangle) && !player.isDead)
                    {
                        Vector2 s = RectangleExtensions.GetIntersectionDepth(player.boundRect, go.boundRect);
                        // It counts as a stomp when the player's previous foot line was at most 4
                        // pixels below the enemy's top and the player is not on a ladder.
                        // Otherwise the touch kills the player, pushed along the enemy's
                        // horizontal velocity.
                        if (player.preLegs <= go.boundRect.Top + 4 && !player.onLadder)
                        {
                            // An upward-moving enemy is turned downward. The player is pushed out
                            // by the vertical overlap depth and bounced, and a copy of the enemy's
                            // current frame falls away as a particle.
                            if (go.velocity.Y < 0) go.velocity.Y *= -1;

                            player.position.Y = player.position.Y + s.Y;
                            player.SmallJump();
                            player.localPM.SpawnParticle(new Particle(go.position, new Vector2(go.velocity.X *0.5f, -2.5f), new Sprite(go.sprite.ss, new Animation(go.sprite.animation.currentFrame)), Color.White, 25, SpriteEffects.None, true));
                            // Stomped enemies respawn through an EnemySpawner, except skull shots,
                            // which simply vanish. The continue skips the movement code for the
                            // removed entry.
                            if (go.kind != GameObject.GameObjectKind.SkullShot) enemySpawners.Add(new EnemySpawner(go));
                            enemiesList.RemoveAt(i--);
                            continue;
                        }
                        else
                        {
                            player.Kill(go.velocity.X);
                        }
                    }

                    if (go.id >= 10 && go.boundRect.Intersects(player.PhantomBoundingRectangle) && !player.isDead)
                    {
                        Vector2 s = RectangleExtensions.GetIntersectionDepth(player.phantomBoundRect, go.boundRect);
                        // Same stomp rule for the phantom, using its own foot line and ladder
                        // flag. A Vertical phantom can never stomp, so any contact with a phantom
                        // enemy kills the player.
                        if (player.phantomPreLegs <= go.boundRect.Top + 4 && phantomKind != PhantomKinds.Vertical && !player.phantomOnLadder)
                        {
                            if (go.velocity.Y < 0) go.velocity.Y *= -1;

                            player.position.Y = player.position.Y + s.Y;
                            player.SmallJump();
                            player.localPM.SpawnParticle(new Particle(go.position, new Vector2(go.velocity.X * 0.5f, -2.5f), new Sprite(go.sprite.ss, new Animation(go.sprite.animation.currentFrame)), Color.White, 25, SpriteEffects.None, true));
                            if (go.kind != GameObject.GameObjectKind.SkullShot) enemySpawners.Add(new EnemySpawner(go));
                            enemiesList.RemoveAt(i--);
                            continue;
                        }
                        else
                        {
                            player.Kill(go.velocity.X);
                        }
                    }

                    // Velocity is applied before the object's own update, and before the
                    // stop-point test that may undo this step.
                    go.position += go.velocity;
                    go.Update(gameTime);

                    // A BigEnemy fires a skull shot every 250 frames of its counter. The shot uses
                    // tile frame 14 or 15 depending on the enemy's direction and moves at a
                    // quarter of the enemy's speed in the opposite direction. An enemy moving at
                    // -1.8 gives a shot moving at +0.45.
                    if (go.kind == GameObject.GameObjectKind.BigEnemy)
                    {
                        go.atackCount++;
                        if (go.atackCount % 250 == 0)
                        {
                            hitSound.Play(screenManager.sound, -1, 1);
                            if (go.velocity.X < 0)
                            {
                                enemiesList.Add(new GameObject(go.position, new Sprite(tileSets[0], new Animation(14)), GameObject.GameObjectKind.SkullShot, 2, 0, rnd));
                            }
                            else
                            {
                                enemiesList.Add(new GameObject(go.position, new Sprite(tileSets[0], new Animation(15)), GameObject.GameObjectKind.SkullShot, 2, 0, rnd));
                            }
                            enemiesList[enemiesList.Count - 1].velocity.X = -go.velocity.X * 0.25f;
                            // The shot copies the shooter's id, so it stays in the same world:
                            // player side below 10, phantom side from 10 up.
                            enemiesList[enemiesList.Count - 1].id = go.id;
                        }
                    }

                    // Skull shots trail red and yellow sparks and fly in an arc. The vertical
                    // speed starts at -4, reaches 0 at counter 40 and is +6 at counter 100; after
                    // 300 frames the shot is dropped from the list.
                    if (go.kind == GameObject.GameObjectKind.SkullShot)
                    {
                        go.atackCount++;

                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-4, 4), rnd.Next(-4, 4)), go.velocity * 0.1f, Color.Red, 10 + rnd.Next(10, 20), 5));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-4, 4), rnd.Next(-4, 4)), go.velocity * 0.1f, Color.Yellow, 10 + rnd.Next(10, 20), 6));

                        if (go.atackCount < 40)
                        {
                            go.velocity.Y = -(40 - go.atackCount) * 0.1f;
                        }
                        else
                        {
                            go.velocity.Y = (go.atackCount - 40) * 0.1f;
                        }

                        if (go.atackCount > 300)
                        {
                            enemiesList.RemoveAt(i--);
                        }
                    }

                    // Ground enemies that overlap a stop point undo this frame's move and reverse.
                    // The walk animation is then picked for the new direction: Enemy frames 0-3 or
                    // 4-7 (only while showing a frame below 8), BigEnemy 16-19 or 20-23,
                    // SmallEnemy 24-27 or 28-31. Bats and shots ignore stop points.
                    if (isStopPoint(go.boundRect) && go.kind != GameObject.GameObjectKind.BatEnemy && go.kind != GameObject.GameObjectKind.SkullShot)
                    {
                        go.position -= go.velocity;
                        go.velocity *= -1f;
                        if (go.velocity.X < 0)
                        {
                            if (go.kind == GameObject.GameObjectKind.Enemy && go.sprite.animation.currentFrame < 8) go.sprite.animation = new Animation(0.125f, 0, 3, true);
                            if (go.kind == GameObject.GameObjectKind.BigEnemy) go.sprite.animation = new Animation(0.125f, 16, 19, true);
                            if (go.kind == GameObject.GameObjectKind.SmallEnemy) go.sprite.animation = new Animation(0.125f, 24, 27, true);
                        }
                        if (go.velocity.X > 0)
                        {
                            if (go.kind == GameObject.GameObjectKind.Enemy && go.sprite.animation.currentFrame < 8) go.sprite.animation = new Animation(0.125f, 4, 7, true);
                            if (go.kind == GameObject.GameObjectKind.BigEnemy) go.sprite.animation = new Animation(0.125f, 20, 23, true);
                            if (go.kind == GameObject.GameObjectKind.SmallEnemy) go.sprite.animation = new Animation(0.125f, 28, 31, true);
                        }
                    }

                    // Enemies on the phantom side chase the phantom instead of the player.
                    Vector2 playerPosition = player.position;
                    if (go.id >= 10) playerPosition = player.phantomPosition;

                    if (go.kind == GameObject.GameObjectKind.BatEnemy)
                    {
                        // An idle bat wakes when its target is below it (greater Y) and within 128
                        // pixels. It then drifts horizontally toward the target at 0.6 per frame.
                        if (go.tag == 0 && go.position.Y < playerPosition.Y)
                        {
                            Vector2 l = go.position - playerPosition;
                            if (l.Length() < 128)
                            {
                                go.tag = 1;
                                go.sprite.animation = new Animation(0.1f,0,3,true);
                                if (go.position.X < playerPosition.X)
                                {
                                    go.velocity.X = 0.6f;
                                }
                                else
                                {
                                    go.velocity.X = -0.6f;
                                }
                            }
                        }

                        // Swoop profile: vertical speed starts at +1.6 (downward), falls to 0 at
                        // counter 80, then climbs by 0.1 per frame, so at counter 120 it is -4.
                        // After 300 frames the bat goes into a spawner to be reset.
                        if (go.tag == 1)
                        {
                            go.atackCount++;
                            if (go.atackCount < 80)
                            {
                                go.velocity.Y = (80 - go.atackCount) * 0.02f;
                            }
                            else
                            {
                                go.velocity.Y = -(go.atackCount - 80) * 0.1f;
                            }

                            if (go.atackCount > 300)
                            {
                                enemySpawners.Add(new EnemySpawner(go));
                                enemiesList.RemoveAt(i--);
                            }
                        }
                    }
                }
            }

            // Updates every world object. Indexed removal with i-- is used because bridges and
            // pixels are removed inside the loop.
            for (int i = 0; i < gameObjects.Count; i++)
            {
                GameObject go = gameObjects[i];
                go.Update(gameTime);

                // Touching a Dead object kills the player, with a knockback of a fifth of the
                // player's speed in the opposite direction.
                if (go.kind == GameObject.GameObjectKind.Dead && player.boundRect.Intersects(go.boundRect))
                {
                    player.Kill(-player.velocity.X*0.2f);
                }

                // Bridges are Platforms with tag 1. The frame after the player steps off one, it
                // breaks into a falling particle and is removed.
                if (go.kind == GameObject.GameObjectKind.Platform && go.tag == 1 && go.preHeroOn && !go.heroOn)
                {
                    player.localPM.SpawnParticle(new Particle(go.position, new Vector2(-player.velocity.X*0.4f, -1.2f),
                        new Sprite(go.sprite.ss, new Animation(go.sprite.animation.currentFrame)), Color.White, 25, SpriteEffects.None, true));
                    bridgeSound.Play(screenManager.sound, 0, 0);
                    gameObjects.RemoveAt(i--);
                }

                if (!player.teleporting)
                {
                    // Falling platforms (tag 10) sink 1 pixel per frame while the player stands on
                    // one, carrying the player down. The bound rectangle is rebuilt by hand as
                    // 72x24 centered on position, and a pink particle is added every fourth frame.
                    if (go.kind == GameObject.GameObjectKind.Platform && go.tag == 10 && go.heroOn && !player.isDead)
                    {
                        go.position.Y += 1;
                        player.position.Y += 1;
                        go.boundRect = new Rectangle((int)go.position.X - 36, (int)go.position.Y - 12, 72, 24);
                        if (count% 4 == 0)
                        {
                            pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-36, 36), 0), new Vector2(0, rnd.Next(10, 20)* 0.1f), Color.DeepPink, 20 + rnd.Next(10, 20), 4));
                        }
                    }
                }

                if (!player.teleporting)
                {
                    // Lifts move by their velocity and rebuild the same centered 72x24 rectangle.
                    // They reverse when that rectangle touches a stop point, without stepping back
                    // first.
                    if (go.kind == GameObject.GameObjectKind.Platform && go.velocity != Vector2.Zero && go.tag != 10)
                    {
                        go.position += go.velocity;
                        go.boundRect = new Rectangle((int)go.position.X - 36, (int)go.position.Y - 12, 72, 24);

                        if (isStopPoint(go.boundRect))
                        {
                            go.velocity *= -1;
                        }
                    }

                }

                // Torch flames cycle three particle types over count modulo 4, and frame 3 of each
                // cycle spawns nothing. An overlapping player pushes the flames the opposite way
                // at a quarter of the player's speed.
                if (go.kind == GameObject.GameObjectKind.Fakel)
                {
                    float value = 0;

                    if (go.boundRect.Intersects(player.boundRect))
                    {
                        value = -player.velocity.X * 0.25f;
                    }

                    if (count% 4 == 0)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-4, 4), -12 + rnd.Next(-4, 0)), new Vector2(value, rnd.Next(-20, -10) * 0.1f), Color.Red, 10 + rnd.Next(10, 20), 4));
                    }
                    if (count% 4 == 1)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(0, 6), -12), new Vector2(-0.1f + value, rnd.Next(-20, -10) * 0.1f), Color.Yellow, 10 + rnd.Next(10, 20), 6));
                    }
                    if (count% 4 == 2)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-6, 0), -12), new Vector2(0.1f + value, rnd.Next(-20, -10) * 0.1f), Color.Yellow, 10 + rnd.Next(10, 20), 6));
                    }
                }

                

                // The exit only sparkles and works once every pixel has been collected. The level
                // completes once, when the player's position comes within 16 pixels of the exit's
                // center.
                if (go.kind == GameObject.GameObjectKind.Exit && totalPixels == 0 && !player.teleporting)
                {
                    if (count % 3 == 0)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-24, 24), -48), new Vector2(0, -rnd.Next(-30, -10) * 0.1f), Color.LightPink, 10 + rnd.Next(10, 20), 6));
                    }
                    if (count % 3 == 1)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-24, 24), 12), new Vector2(0, rnd.Next(-30, -10) * 0.1f), Color.LightPink, 5 + rnd.Next(10, 20), 6));
                    }
                    if (count % 3 == 2)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-24, 24), 12), new Vector2(0, rnd.Next(-30, -10) * 0.1f), Color.DeepPink, 10 + rnd.Next(10, 20), 8));
                    }

                    if (go.boundRect.Intersects(player.boundRect))
                    {
                        if ((player.position - go.position).Length() <16 && !levelCompleted)
                        {
                            levelCompleted = true;
                            finishedSound.Play(screenManager.sound, 0, 0);
                            VibrationManager.Vibrate(PlayerIndex.One, 0.2f, 0.2f, 0.035f);
                        }
                    }
                }

                if (go.kind == GameObject.GameObjectKind.Pixel)
                {


                    // Player-side pixels (id below 10) are collected by the player's rectangle.
                    // The pixel leaves a rising copy and four pink sparks, and the decrement that
                    // reaches zero plays the exit sound once.
                    if (player.boundRect.Intersects(go.boundRect) && go.id < 10 && !player.isDead)
                    {
                        player.localPM.SpawnParticle(new Particle(go.position, new Vector2(0, -3),
                            new Sprite(go.sprite.ss, new Animation(go.sprite.animation.currentFrame)), Color.White, 30, SpriteEffects.None));
                        collectSound.Play(screenManager.sound, 1.0f, 0);
                        VibrationManager.Vibrate(PlayerIndex.One, 0.1f, 0.1f, 0.015f);

                        pm.SpawnParticle(new Particle(go.position + new Vector2(-4, 0), new Vector2(-2, -1.25f), Color.Pink, 25, 8, true));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(4, 0), new Vector2(2, -1.25f), Color.Pink, 25, 8, true));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(-2, 0), new Vector2(-1, -1.25f), Color.DeepPink, 23, 12, true));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(2, 0), new Vector2(1, -1.25f), Color.DeepPink, 23, 12, true));

                        gameObjects.RemoveAt(i--);
                        totalPixels--;

                        if (totalPixels == 0)
                        {
                            exitSound.Play(screenManager.sound, 0, 0);
                            VibrationManager.Vibrate(PlayerIndex.One, 0.2f, 0.2f, 0.035f);
                        }
                    }

                    // Phantom-side pixels (id 10 and up) are collected only through the phantom's
                    // rectangle, with identical effects and counting.
                    if (player.phantomBoundRect.Intersects(go.boundRect) && go.id >= 10 && !player.isDead)
                    {
                        player.localPM.SpawnParticle(new Particle(go.position, new Vector2(0, -3),
                            new Sprite(go.sprite.ss, new Animation(go.sprite.animation.currentFrame)), Color.White, 30, SpriteEffects.None));
                        collectSound.Play(screenManager.sound, 1.0f, 0);
                        VibrationManager.Vibrate(PlayerIndex.One, 0.1f, 0.1f, 0.015f);

                        pm.SpawnParticle(new Particle(go.position + new Vector2(-4, 0), new Vector2(-2, -1.25f), Color.Pink, 25, 8, true));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(4, 0), new Vector2(2, -1.25f), Color.Pink, 25, 8, true));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(-2, 0), new Vector2(-1, -1.25f), Color.DeepPink, 23, 12, true));
                        pm.SpawnParticle(new Particle(go.position + new Vector2(2, 0), new Vector2(1, -1.25f), Color.DeepPink, 23, 12, true));

                        gameObjects.RemoveAt(i--);
                        totalPixels--;

                        if (totalPixels == 0)
                        {
                            exitSound.Play(screenManager.sound, 0, 0);
                            VibrationManager.Vibrate(PlayerIndex.One, 0.2f, 0.2f, 0.035f);
                        }
                    }

                    // Pixels on frames above 7 drip particles, on every 8th and every 9th frame of
                    // count.
                    if (go.sprite.animation.currentFrame > 7)
                    {
                        if (count% 8 == 0)
                        {
                            pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-4, 0), rnd.Next(6, 10)), new Vector2(rnd.Next(0, 5) * 0.05f, rnd.Next(20, 30) * 0.05f), Color.LightPink, 10 + rnd.Next(10, 20), 6));
                        }
                        if (count% 9 == 0)
                        {
                            pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(0, 4), rnd.Next(6, 10)), new Vector2(rnd.Next(-5, 0) * 0.05f, rnd.Next(20, 30) * 0.05f), Color.LightPink, 10 + rnd.Next(10, 20), 6));
                        }
                    }


                    // Moving pixels freeze during teleports. When one hits a stop point it is
                    // pushed back two steps and reversed, so it leaves the stop point's rectangle.
                    if (!player.teleporting) go.position += go.velocity;

                    if (go.velocity != Vector2.Zero && isStopPoint(go.boundRect))
                    {
                        go.position -= 2 * go.velocity;
                        go.velocity *= -1;
                    }
                }

                // An NPC starts its dialog once, when the player first comes within 48 pixels; tag
                // 1 marks it as used. The dialog is reset, filled by GetDialog for this level and
                // NPC id, and opened on its first message.
                if (go.kind == GameObject.GameObjectKind.NPC && go.tag == 0 && !player.teleporting)
                {
                    if ((player.position - go.position).Length() < 48)
                    {
                        dialogManager.Reset();
                        GetDialog(go.position, go.id);
                        go.tag = 1;
                        dialogManager.NextMessage();
                    }
                }
            }

            Scroll(0.075f);
        }

        /// <summary>
        /// Moves the camera a fraction delta of the way toward centering the player at (400,240).
        /// With worldX 0, player X 600 and delta 0.075, posx is -15 and worldX becomes -15.
        /// Vertical steps of 0.5 pixels or less are skipped, so the camera settles within about 6.7
        /// pixels vertically instead of creeping.
        /// </summary>
        private void Scroll(float delta)
        {
            float posx = -(worldX - 400 + player.position.X) * delta;
            float posy = -(worldY - 240 + player.position.Y) * delta;

            worldX += posx;
            if (Math.Abs(posy) > 0.5f) worldY += posy;

            // Horizontally the camera stays between 0 and 760 - maxX, so the view never passes the
            // rightmost object by more than 40 pixels. Levels whose maxX is below 800 are pinned
            // at 0.
            worldX = MathHelper.Clamp(worldX, 800 - 40 - maxX, 0);
            worldY = MathHelper.Clamp(worldY, 0, 240 - minY - 120);
            if (maxX < 800)
            {
                worldX = 0;
            }
        }

        /// <summary>
        /// Update path without the gameplay rules. It advances particles, the player (except on
        /// level 0), object animations, torch and pixel particles, and the dialog; there are no
        /// enemies, pickups or camera scrolling. The keyboard snapshots are refreshed only after
        /// player.Update, so the player sees the pair read on the previous frame.
        /// </summary>
        public void UpdateFreeCamera(GameTime gameTime)
        {
            count++;
            pm.Update(gameTime);

            if (levelNum != 0)
            {
                // On level 600 the player receives the same snapshot as both current and previous
                // keyboard state.
                if (levelNum != 600)
                {
                player.Update(gameTime, nowState, preState, dialogManager);
                }
                else player.Update(gameTime, nowState, nowState, dialogManager);
            }

            foreach (GameObject go in gameObjects)
            {
                go.Update(gameTime);

                if (go.kind == GameObject.GameObjectKind.Fakel)
                {
                    if (count % 4 == 0)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-4, 4), -12 + rnd.Next(-4, 0)), new Vector2(0, rnd.Next(-20, -10) * 0.1f), Color.Red, 10 + rnd.Next(10, 20), 4));
                    }
                    if (count % 4 == 1)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(0, 6), -12), new Vector2(-0.1f, rnd.Next(-20, -10) * 0.1f), Color.Yellow, 10 + rnd.Next(10, 20), 6));
                    }
                    if (count % 4 == 2)
                    {
                        pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-6, 0), -12), new Vector2(0.1f, rnd.Next(-20, -10) * 0.1f), Color.Yellow, 10 + rnd.Next(10, 20), 6));
                    }
                }

                if (go.kind == GameObject.GameObjectKind.Pixel)
                {
                    if (go.sprite.animation.currentFrame > 7)
                    {
                        if (count % 8 == 0)
                        {
                            pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(-4, 0), rnd.Next(6, 10)), new Vector2(rnd.Next(0, 5) * 0.05f, rnd.Next(20, 30) * 0.05f), Color.LightPink, 10 + rnd.Next(10, 20), 6));
                        }
                        if (count % 9 == 0)
                        {
                            pm.SpawnParticle(new Particle(go.position + new Vector2(rnd.Next(0, 4), rnd.Next(6, 10)), new Vector2(rnd.Next(-5, 0) * 0.05f, rnd.Next(20, 30) * 0.05f), Color.LightPink, 10 + rnd.Next(10, 20), 6));
                        }
                    }
                }
            }

            preState = nowState;
            nowState = Keyboard.GetState();

            
            dialogManager.Update(gameTime);

            // Same dialog advancing as in gameplay, except that only the jump button is checked
            // for clicks here.
            if (dialogManager.active)
            {
                if (buttonJump.isClicked)
                {
                    dialogManager.NextMessage();
                }
                if (nowState.IsKeyDown(Keys.Enter) && preState.IsKeyUp(Keys.Enter))
                {
                    dialogManager.NextMessage();
                }
                if (nowState.IsKeyDown(Keys.Space) && preState.IsKeyUp(Keys.Space))
                {
                    dialogManager.NextMessage();
                }
                if (!dialogManager.active)
                {
                    dialogManager.afterDialog = true;
                    preState = nowState;

                    buttonJump.tapCount = 10;
                    buttonFlip.tapCount = 10;
                }

                HandleThumbStick(gameTime);
                buttonJump.Update(gameTime);
                if (showSwapButton)
                {
                    buttonFlip.Update(gameTime);
                }

                TouchCollection touches = TouchPanel.GetState();

                if (touches.Count > 0)
                {
                    foreach (TouchLocation location in TouchPanel.GetState())
                    {
                        tapPosition = location.Position;
                    }
                    // Check Buttons
                    buttonJump.CheckTapDialog(tapPosition);   // Calls the check touch method
                    buttonFlip.CheckTapDialog(tapPosition);
                }

            }
        }

        /// <summary>
        /// Particles update before the mode update. Levels 21 to 30 set a wind drifting particles
        /// left and slightly up.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            pm.Update(gameTime);
            if (levelNum > 20 && levelNum <= 30) pm.globalWind = new Vector2(-0.1f, -0.01f);

            if (editorMode) EditorModeUpdate(gameTime);
            else GameplayModeUpdate(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch, bool drawTouch)
        {
            if (editorMode) DrawEditorMode(spriteBatch);
            else DrawGameplayMode(spriteBatch);

            if (drawTouch)
            {
            }
        }

        /// <summary>
        /// The editor draws layers -1 to 2, each in its own camera-translated batch. The particle
        /// system is drawn inside the batch for its own layer.
        /// </summary>
        public void DrawEditorMode(SpriteBatch spriteBatch)
        {
            for (int layer = -1; layer <= 2; layer++)
            {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(worldX, worldY, 0)));

                foreach (GameObject go in gameObjects)
                {
                    if (go.depth == layer)
                    {
                        go.Draw(spriteBatch);
                        // Besides the Hero marker itself, a translucent phantom preview is drawn.
                        // Horizontal mirrors X around 396, so a hero at x 300 shows at 492.
                        // Vertical maps y to 478 - y, so y 300 shows at 178. Fixed leaves pos at
                        // the zero vector.
                        if (go.kind == GameObject.GameObjectKind.Hero)
                        {
                            Vector2 pos = Vector2.Zero;

                            if (phantomKind == PhantomKinds.Horizontal)
                            {
                                pos.X = 396 - (go.position.X - 396);
                                pos.Y = go.position.Y;
                            }
                            if (phantomKind == PhantomKinds.Vertical)
                            {
                                pos.X = go.position.X;
                                pos.Y = 196 - (go.position.Y - 196) + 96 - 10;
                            }

                            // The alpha 0.65 + 0.25*cos(count*10) swings between 0.4 and 0.9 as
                            // count advances.
                            if (phantomKind == PhantomKinds.Horizontal) go.sprite.Draw(spriteBatch, pos, 0.65f + 0.25f * (float)Math.Cos(count * 10), Color.White, SpriteEffects.FlipHorizontally);
                            if (phantomKind == PhantomKinds.Vertical) go.sprite.Draw(spriteBatch, pos, 0.65f + 0.25f * (float)Math.Cos(count * 10), Color.White, SpriteEffects.None);
                            if (phantomKind == PhantomKinds.Fixed) go.sprite.Draw(spriteBatch, pos, 0.65f + 0.25f * (float)Math.Cos(count * 10), Color.White, SpriteEffects.None);
                        }
                    }
                }

                if (layer == pm.layer) pm.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Writes each nonzero id next to its object in world space, for checking teleport pairs,
        /// NPC ids and world sides.
        /// </summary>
        public void DrawDebug(SpriteBatch spriteBatch, SpriteFont font)
        {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(worldX, worldY, 0)));
            foreach (GameObject go in gameObjects)
            {
                if (go.id != 0)
                {
                    spriteBatch.DrawString(font, go.id.ToString(), go.position + Vector2.One * 2, Color.White);
                }
            }
            spriteBatch.End();
        }

        public void DrawParticles(SpriteBatch spriteBatch)
        {
            pm.Draw(spriteBatch);
        }

        /// <summary>
        /// Draws layers 0 to 3, skipping objects more than 24 pixels outside the 800x480 view
        /// around its center (400,240). Levels 31 to 35 draw every object and enemy with its
        /// phantom variant.
        /// </summary>
        public void DrawGameplayMode(SpriteBatch spriteBatch)
        {
            for (int layer = 0; layer<=3; layer++)
            {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(worldX, worldY, 0)));

            foreach (GameObject go in gameObjects)
            {
                if (go.depth == layer && Math.Abs(go.position.X + worldX - 400) < (400 + 24) && Math.Abs(go.position.Y + worldY - 240) < (240+24))
                {
                    if (levelNum < 31 || levelNum > 35)
                    {
                        go.Draw(spriteBatch);
                    }
                    else
                    {
                        go.DrawPhantom(spriteBatch);
                    }
                }
            }

            // Layer 3 also carries the player (except on level 36), the enemies, skull shots drawn
            // with their rotation, the pending spawners, and the remaining phantom count drawn
            // above the phantom.
            if (layer == 3)
            {
                if (levelNum != 36) player.Draw(spriteBatch);
                foreach (GameObject go in enemiesList)
                {
                    if (levelNum < 31 || levelNum > 35)
                    {
                        if (go.kind == GameObject.GameObjectKind.SkullShot)
                        {
                            go.Draw(spriteBatch, go.rotation);
                        }
                        else
                        {
                            go.Draw(spriteBatch);
                        }
                    }
                    else
                    {
                        if (go.kind == GameObject.GameObjectKind.SkullShot)
                        {
                            go.DrawPhantom(spriteBatch, go.rotation);
                        }
                        else
                        {
                            go.DrawPhantom(spriteBatch);
                        }
                    }
                }

                foreach (EnemySpawner e in enemySpawners) { e.Draw(spriteBatch); }

                if (phantomsCount > 0 && !player.isDead && showSwapButton)
                {
                    screenManager.DrawShadowString(player.phantomPosition + new Vector2(10, -16), phantomsCount.ToString(), Color.White, 0.8f);
                }
            }
            if (layer == pm.layer) pm.Draw(spriteBatch);
            spriteBatch.End();

            // The dialog box is drawn with a plain Begin, so it uses screen coordinates and
            // ignores the camera.
            if (dialogManager.active)
            {
                spriteBatch.Begin();
                dialogManager.Draw(spriteBatch, screenManager.Font, screenManager.BlankTexture);
                spriteBatch.End();
            }
            }

            // An additive pass adds glows. Torches pulse between 172 and 188 pixels wide, centered
            // 22 pixels above the torch; teleports pulse between 126 and 130.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, null, null, null, null, Matrix.CreateTranslation(new Vector3(worldX, worldY, 0)));

            foreach (GameObject go in gameObjects)
            {

                if (go.kind == GameObject.GameObjectKind.Fakel)
                {
                    int size = 180 + (int)(8 * Math.Cos(go.count * 0.8f));
                    spriteBatch.Draw(flareTexture, new Rectangle((int)go.position.X - size / 2, (int)go.position.Y - size / 2 - 22, size, size), Color.Yellow * 0.8f);
                }

                if (go.kind == GameObject.GameObjectKind.Teleport)
                {
                    int size = 128 + (int)(2 * Math.Cos(go.count * 0.05f));
                    spriteBatch.Draw(flareTexture2, new Rectangle((int)go.position.X - size / 2, (int)go.position.Y - size / 2, size, size), Color.Lime * 0.8f);
                }

            }

            spriteBatch.End();
        }

        /// <summary>
        /// Writes the object list, then phantomKind and phantomsCount as ints, into the content
        /// folder at a path relative to the working directory. LoadLevel reads the fields back in
        /// exactly this order.
        /// </summary>
        public void SaveLevel(int levelNum)
        {
            string fileName = "level" + levelNum.ToString() + ".lvl";

            BinaryWriter file = new BinaryWriter(File.Open("../../../../../AlterEgo2/AlterEgo2Content/" + fileName, FileMode.Create));

            SaveListToFile(file, gameObjects);
            file.Write((int)phantomKind);
            file.Write(phantomsCount);
            file.Close();
        }

        /// <summary>
        /// Editor loads read the same relative path that SaveLevel writes, while game loads read
        /// the packaged content copy. gameObjects is not cleared first, so objects are added to any
        /// already present.
        /// </summary>
        public void LoadLevel(int levelNum, bool editor)
        {
            this.levelNum = levelNum;
            editorMode = editor;

            string fileName = "level" + levelNum.ToString() + ".lvl";

            GC.Collect();
            try
            {
                BinaryReader file;
                if (editor) file = new BinaryReader(File.OpenRead("../../../../../AlterEgo2/AlterEgo2Content/" + fileName));
                else file = new BinaryReader(TitleContainer.OpenStream("Content/" + fileName));

                // A read failure partway through is swallowed. The objects added so far stay, and
                // phantomKind and phantomsCount keep their earlier values.
                try
                {
                    LoadListFromFile(file, gameObjects);
                    phantomKind = (PhantomKinds)file.ReadInt32();
                    phantomsCount = file.ReadInt32();
                }
                catch (Exception)
                {
                }
                file.Close();
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("File Not Found");
            }

            // Only gameplay converts the markers; the editor keeps the raw kinds so that saving
            // writes them back unchanged.
            if (!editor) PreLevel();

            GC.Collect();
        }

        /// <summary>
        /// Builds a player-sized rectangle with its top-left at newPosition and reports whether it
        /// touches any ladder, whatever the ladder's world id.
        /// </summary>
        public bool isLadderPlayer(Vector2 newPosition)
        {
            int x = (int)newPosition.X;
            int y = (int)newPosition.Y;

            Rectangle rectLadder = new Rectangle(x, y, player.BoundingRectangle.Width, player.BoundingRectangle.Height);

            foreach (GameObject go in gameObjects)
            {
                if ((go.kind == GameObject.GameObjectKind.Ladder) && (rectLadder.Intersects(go.boundRect)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports whether a ladder's center lies within 4 pixels of position, which amounts to a
        /// lookup of one grid cell. PreLevel uses it to find ladder ends.
        /// </summary>
        public bool isLadder(Vector2 position)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.kind == GameObject.GameObjectKind.Ladder)
                {
                    Vector2 ladderCheck = go.position - position;
                    if ((ladderCheck).Length() < 4)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same cell lookup as isLadder, but for solid blocks.
        /// </summary>
        public bool isBlock(Vector2 position)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.kind == GameObject.GameObjectKind.SolidBlock)
                {
                    Vector2 ladderCheck = go.position - position;
                    if ((ladderCheck).Length() < 4)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Solid-block test for the player side only (id below 10).
        /// </summary>
        public bool isSolidObject(Rectangle rect)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.id < 10 && go.boundRect.Intersects(rect) && go.kind == GameObject.GameObjectKind.SolidBlock)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Solid-block test for the phantom side only (id 10 and up).
        /// </summary>
        public bool isSolidObjectPhantom(Rectangle rect)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.id >= 10 && go.boundRect.Intersects(rect) && go.kind == GameObject.GameObjectKind.SolidBlock)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stop points affect both worlds, because the id is not checked here.
        /// </summary>
        public bool isStopPoint(Rectangle rect)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.boundRect.Intersects(rect) && go.kind == GameObject.GameObjectKind.StopPoint)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for any intersecting block, platform or ladder on either side.
        /// </summary>
        public bool isSolidObjectAndPlatform(Rectangle rect)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.boundRect.Intersects(rect))
                {
                    if( go.kind == GameObject.GameObjectKind.SolidBlock
                        || go.kind == GameObject.GameObjectKind.Platform
                        || go.kind == GameObject.GameObjectKind.Ladder)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns every player-side block, platform and ladder touching rect; the list is empty
        /// when nothing touches.
        /// </summary>
        public List<GameObject> GetCollision(Rectangle rect)
        {
            List<GameObject> collisionObjects = new List<GameObject>();

            foreach (GameObject go in gameObjects)
            {
                if (go.id < 10 && go.boundRect.Intersects(rect))
                {
                    if (go.kind == GameObject.GameObjectKind.SolidBlock
                        || go.kind == GameObject.GameObjectKind.Platform
                        || go.kind == GameObject.GameObjectKind.Ladder)
                    {
                        collisionObjects.Add(go);
                    }
                }
            }
            return collisionObjects;
        }

        /// <summary>
        /// Phantom-side counterpart of GetCollision, keeping objects with id 10 and up.
        /// </summary>
        public List<GameObject> GetCollisionPhantom(Rectangle rect)
        {
            List<GameObject> collisionObjects = new List<GameObject>();

            foreach (GameObject go in gameObjects)
            {
                if (go.id >= 10 && go.boundRect.Intersects(rect))
                {
                    if (go.kind == GameObject.GameObjectKind.SolidBlock
                        || go.kind == GameObject.GameObjectKind.Platform
                        || go.kind == GameObject.GameObjectKind.Ladder)
                    {
                        collisionObjects.Add(go);
                    }
                }
            }
            return collisionObjects;
        }

        /// <summary>
        /// Pairs teleports by id: an odd id n links to n+1 and an even id n links to n-1, so ids 3
        /// and 4 point at each other. A teleport with no partner keeps its old tempPosition. The
        /// nested scan costs the square of the object count.
        /// </summary>
        public void PreLevel()
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.kind == GameObject.GameObjectKind.Teleport)
                {
                    foreach (GameObject go1 in gameObjects)
                    {
                        if (go1.kind == GameObject.GameObjectKind.Teleport)
                        {
                            if (go.id % 2 == 0 && go1.id == go.id - 1) go.tempPosition = go1.position;
                            if (go.id % 2 != 0 && go1.id == go.id + 1) go.tempPosition = go1.position;
                        }
                    }
                }
            }
                

            // Sentinels that the first object overwrites. With no objects, the extents stay at
            // these values.
            maxX = -99990;
            maxY = -99999;
            minY = 99999;
            totalPixels = 0;

            if (levelNum == 1) showSwapButton = false;

            for (int i = 0; i < gameObjects.Count; i++)
            {
                // Phantom-side objects start with a random count from 0 to 999, so count-driven
                // effects such as the teleport glow pulse are out of step.
                if (gameObjects[i].id >= 10)
                {
                    gameObjects[i].count = rnd.Next(0, 1000);
                }
                // Extents are taken before any conversion or removal below, so enemy and hero
                // markers count toward them too.
                if (gameObjects[i].position.X > maxX) maxX = gameObjects[i].position.X;
                if (gameObjects[i].position.Y > maxY) maxY = gameObjects[i].position.Y;
                if (gameObjects[i].position.Y < minY) minY = gameObjects[i].position.Y;

                // Grates become ladders flagged with tag 1.
                if (gameObjects[i].kind == GameObject.GameObjectKind.Reshetka)
                {
                    gameObjects[i].tag = 1;
                    gameObjects[i].kind = GameObject.GameObjectKind.Ladder;
                }
                // Lifts become Platforms that move 1 pixel per frame in their direction; falling
                // platforms become Platforms with tag 10.
                if (gameObjects[i].kind == GameObject.GameObjectKind.LiftUp)
                {
                    gameObjects[i].velocity.Y = -1;
                    gameObjects[i].kind = GameObject.GameObjectKind.Platform;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.FallPlatform)
                {
                    gameObjects[i].tag = 10;
                    gameObjects[i].kind = GameObject.GameObjectKind.Platform;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.LiftDown)
                {
                    gameObjects[i].velocity.Y = 1;
                    gameObjects[i].kind = GameObject.GameObjectKind.Platform;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.LiftRight)
                {
                    gameObjects[i].velocity.X = 1;
                    gameObjects[i].kind = GameObject.GameObjectKind.Platform;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.LiftLeft)
                {
                    gameObjects[i].velocity.X = -1;
                    gameObjects[i].kind = GameObject.GameObjectKind.Platform;
                }

                // Enemy markers leave gameObjects for enemiesList, and the continue is needed
                // because slot i now holds the next object. Except for bats, each gets its kind
                // and speed: SmallEnemy 0.8, BigEnemy 1.8, Enemy 1.5. Start position and velocity
                // are recorded for respawning.
                if (gameObjects[i].kind == GameObject.GameObjectKind.BatEnemy)
                {
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }

                if (gameObjects[i].kind == GameObject.GameObjectKind.SmallEnemyLeft)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.SmallEnemy;
                    gameObjects[i].velocity.X = -0.8f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.SmallEnemyRight)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.SmallEnemy;
                    gameObjects[i].velocity.X = 0.8f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }

                if (gameObjects[i].kind == GameObject.GameObjectKind.BigEnemyLeft)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.BigEnemy;
                    gameObjects[i].velocity.X = -1.8f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.BigEnemyRight)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.BigEnemy;
                    gameObjects[i].velocity.X = 1.8f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }

                // Flying markers become ordinary horizontal Enemy objects.
                if (gameObjects[i].kind == GameObject.GameObjectKind.EnemyLeft || gameObjects[i].kind == GameObject.GameObjectKind.FlyEnemyLeft)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Enemy;
                    gameObjects[i].velocity.X = -1.5f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.EnemyRight || gameObjects[i].kind == GameObject.GameObjectKind.FlyEnemyRight)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Enemy;
                    gameObjects[i].velocity.X = 1.5f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.EnemyUp)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Enemy;
                    gameObjects[i].velocity.Y = -1.5f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.EnemyDown)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Enemy;
                    gameObjects[i].velocity.Y = 1.5f;
                    gameObjects[i].startVelocity = gameObjects[i].velocity;
                    gameObjects[i].startPosition = gameObjects[i].position;
                    enemiesList.Add(gameObjects[i]);
                    gameObjects.RemoveAt(i--);
                    continue;
                }
                // Bridges become Platforms with tag 1, which the update loop breaks once the
                // player leaves them.
                if (gameObjects[i].kind == GameObject.GameObjectKind.Bridge)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Platform;
                    gameObjects[i].tag = 1;
                }
                // A ladder gets tag 1 when no ladder cell lies 24 pixels above it (the top piece).
                // It also gets tag 1 when no ladder lies below it and a solid block does.
                if (gameObjects[i].kind == GameObject.GameObjectKind.Ladder && !isLadder(gameObjects[i].position + new Vector2(0, -24)))
                {
                    gameObjects[i].tag = 1;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.Ladder
                    && !isLadder(gameObjects[i].position + new Vector2(0, 24))
                    && isBlock(gameObjects[i].position + new Vector2(0, 24))
                    )
                {
                    gameObjects[i].tag = 1;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.PixelLeft)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Pixel;
                    gameObjects[i].velocity.X = -1;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.PixelRight)
                {
                    gameObjects[i].kind = GameObject.GameObjectKind.Pixel;
                    gameObjects[i].velocity.X = 1;
                }

                // Pixels offset their starting frame by their column modulo 8, so neighbours
                // animate out of step. Position X 72 adds 3, and X 240 adds 10 % 8 = 2.
                if (gameObjects[i].kind == GameObject.GameObjectKind.Pixel)
                {
                    totalPixels++;
                    gameObjects[i].sprite.animation.currentFrame += (int)(gameObjects[i].position.X / 24) % 8;
                }
                if (gameObjects[i].kind == GameObject.GameObjectKind.StrangePixel)
                {
                }

                // The Hero marker becomes the Player, one pixel higher, and leaves the list. With
                // several markers the last one wins; with none, player keeps whatever it held
                // before.
                if (gameObjects[i].kind == GameObject.GameObjectKind.Hero)
                {
                    player = new Player(gameObjects[i].position, tileSets[1], this);
                    gameObjects.RemoveAt(i--);
                    player.position.Y--;
                }
            }

            // A hundred easing steps bring the camera close to its target before the first frame.
            // Horizontally 0.925 to the power 100 leaves about 0.04% of the initial offset;
            // vertically the 0.5-pixel cutoff still applies.
            for (int i = 0; i < 100; i++) Scroll(0.075f);
        }

        /// <summary>
        /// Each record is posX and posY floats, kind, depth and tileSet ints, then frameTime float,
        /// startFrame and endFrame ints, isLooping bool, and id int. C# evaluates arguments left to
        /// right, so the Animation constructor call reads its four fields in file order. An
        /// out-of-range tileSet throws, and LoadLevel's catch ends the load there.
        /// </summary>
        private void LoadListFromFile(BinaryReader file, List<GameObject> list)
        {
            int count = file.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                GameObject go;
                Sprite s;
                // Placeholder sprite and kind; every field that matters is overwritten from the
                // file below.
                s = new Sprite(tileSets[0], new Animation(0));
                go = new GameObject(Vector2.Zero, s, GameObject.GameObjectKind.SolidBlock, 0, 0, rnd);
                go.position.X = file.ReadSingle();
                go.position.Y = file.ReadSingle();
                go.kind = (GameObject.GameObjectKind)file.ReadInt32();
                go.depth = file.ReadInt32();

                go.tileSet = file.ReadInt32();
                s.ss = tileSets[go.tileSet];
                s.animation = new Animation(file.ReadSingle(), file.ReadInt32(), file.ReadInt32(), file.ReadBoolean());
                go.sprite = s;
                go.id = file.ReadInt32();

                AddObject(go);
            }
        }

        /// <summary>
        /// Writes the record layout that LoadListFromFile reads, preceded by the object count.
        /// </summary>
        private void SaveListToFile(BinaryWriter file, List<GameObject> list)
        {
            file.Write(list.Count);
            foreach (GameObject go in list)
            {
                file.Write(go.position.X);
                file.Write(go.position.Y);
                file.Write((int)go.kind);
                file.Write(go.depth);
                file.Write(go.tileSet);
                file.Write(go.sprite.animation.frameTime);
                file.Write(go.sprite.animation.startFrame);
                file.Write(go.sprite.animation.endFrame);
                file.Write(go.sprite.animation.isLooping);
                file.Write(go.id);
            }
        }

        /// <summary>
        /// Unloads every texture and sound loaded through this level's ContentManager.
        /// </summary>
        public void Dispose()
        {
            content.Unload();
        }

        public TouchButton buttonJump, buttonFlip;


        /// <summary>
        /// Updates the virtual thumbstick and places the drawn stick. It rests at (80,369) while
        /// the stick reads zero or no touch lies inside the boundary area. Otherwise it is offset
        /// by the stick vector times half the stick width plus 35: with a 64-wide texture, full
        /// right moves it to (147,369).
        /// </summary>
        public void HandleThumbStick(GameTime gameTime)
        {
            VirtualThumbsticks.Update();

            TouchCollection touches = TouchPanel.GetState();
            if (touches.Count > 0)
            {
                foreach (TouchLocation location in TouchPanel.GetState())
                {
                    lastTouchPosition = location.Position;

                }
            }
            // The touch area starts at x 25 and 35 pixels above the boundary image's position, and
            // extends 60 pixels beyond the image's size in each direction.
            Rectangle controlstickBoundary = new Rectangle(25, (int)controlstickBoundryPosition.Y - 35, controlstickBoundry.Width + 60, controlstickBoundry.Height + 60);

            if (VirtualThumbsticks.LeftThumbstick == Vector2.Zero)
            {
                controlstickStratupPosition = new Vector2(80, 369);
            }
            else
            {
                {
                    foreach (TouchLocation location in TouchPanel.GetState())
                    {
                        lastTouchPosition = location.Position;
                        Rectangle TouchRectangle = new Rectangle((int)lastTouchPosition.X, (int)lastTouchPosition.Y, 1, 1);

                        if (controlstickBoundary.Contains(TouchRectangle))
                        {
                            float touchOffset = (controlstick.Width / 2) + 35;
                            controlstickStratupPosition = new Vector2(80, 369) + VirtualThumbsticks.LeftThumbstick * touchOffset;
                            // The first touch inside the area decides the position; later touches
                            // are ignored this frame.
                            return;
                        }
                    }

                    controlstickStratupPosition = new Vector2(80, 369);
                }
            }
        }
        /// <summary>
        /// Last touch point read during the update, shared by the dialog and button checks.
        /// </summary>
        Vector2 tapPosition;
        private Vector2 controlstickStratupPosition;
        Texture2D controlstickBoundry;
        Texture2D controlstick;
        private Vector2 controlstickBoundryPosition;
        private Vector2 lastTouchPosition;  // Global varible to store lastknow touch position

        

        private Texture2D buttonJumpTexture;
        private Texture2D buttonFlipTexture;
        
        /// <summary>
        /// Dialog script keyed by level number and NPC id. The boolean passed with each message is
        /// handed to DialogManager as given. Combinations not listed add no messages, and level 1's
        /// NPC 3 also turns the swap button on.
        /// </summary>
        private void GetDialog(Vector2 position, int id)
        {
            switch (levelNum)
            {
                case 1:
                    {
                        if (id == 4)
                        {
                            dialogManager.AddMessage("Oh, there is a last ones!", screenManager.Font, true);
                        }
                        if (id == 5)
                        {
                            dialogManager.AddMessage("It was cool, dude!", screenManager.Font, true);
                        }
                        if (id == 3)
                        {
                            dialogManager.AddMessage("I can help you go further! Let's swap with me!", screenManager.Font, true);
                            dialogManager.AddMessage("How? It's impossable!!!", screenManager.Font, false);
                            dialogManager.AddMessage("It's only you dream and you can do all what you want!", screenManager.Font, true);
                            dialogManager.AddMessage("Use Z key to swap!", screenManager.Font, true);
                            showSwapButton = true;
                        }
                        if (id == 2)
                        {
                            dialogManager.AddMessage("Watch out! There is a lot of evil skulls here!", screenManager.Font, true);
                            dialogManager.AddMessage("Yes, i see. How can i kill it?", screenManager.Font, false);
                            dialogManager.AddMessage("You may try to jump on top of skull to kill it", screenManager.Font, true);
                            dialogManager.AddMessage("Use SPACE key to jump!", screenManager.Font, true);
                        }
                        if (id == 1)
                        {
                            dialogManager.AddMessage("Hey, do you see those jumping pixels?", screenManager.Font, true);
                            dialogManager.AddMessage("Oh,those pinkish ones? Yep!", screenManager.Font, false);
                            dialogManager.AddMessage("We must collect all of them to go further", screenManager.Font, true);
                            dialogManager.AddMessage("Yes, Sir!", screenManager.Font, false);
                        }
                        break;
                    }
                case 5:
                    {
                        if (id == 1)
                        {
                            dialogManager.AddMessage("Oh, there is a phantom pixels!", screenManager.Font, true);
                            dialogManager.AddMessage("Only i can collect it!", screenManager.Font, true);
                        }
                        break;
                    }
                case 11:
                    {
                        if (id == 1)
                        {
                            dialogManager.AddMessage("There is a phantom enemies here", screenManager.Font, true);
                            dialogManager.AddMessage("So, what a problem", screenManager.Font, false);
                            dialogManager.AddMessage("They can hurt me, be careful", screenManager.Font, true);
                        }
                        break;
                    }
                case 31:
                    {
                        if (id == 1)
                        {
                            dialogManager.AddMessage("That was fun! Now it's my turn!", screenManager.Font, false);
                            dialogManager.AddMessage("???", screenManager.Font, true);
                            dialogManager.AddMessage("Let's go!", screenManager.Font, false);
                        }
                        break;
                    }
            }
        }
    }
}
