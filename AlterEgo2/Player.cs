/*
 * Drives the hero and a mirrored phantom body. Each frame, Update turns the virtual thumbstick,
 * keyboard and on-screen buttons into movement requests. ApplyPhisic then integrates velocity and
 * resolves collisions, X before Y, for both the real body and the phantom, and AnimationControl
 * picks the sprite animation and walking sound. The phantom's position is recomputed from the real
 * position by CalculatePhantomPosition, so obstacles the phantom touches push the real hero, with
 * the push mirrored on the flipped axis. A swap request starts a glide over several frames that
 * ends with the hero on the phantom's spot. Contact flags such as onGround, onLadder and
 * onLadderEdge are cleared and rebuilt by the collision passes each frame, while the jump and
 * ladder logic read the values left from the previous frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpriteEngine;
using Microsoft.Xna.Framework.Input;

namespace AlterEgo2
{
    // Наш главный герой
    public class Player
    {
        // Константы для задания свойств героя
        // Максимальная скорость падения
        const float MaxFallSpeed = 10f;
        // Ускорение бега по горизонтали
        const float MoveAcceleration = 2f;
        // Максимальная скорость бега по горизонтали
        const float MaxMoveSpeed = 6f;
        // Скорость торможения после прекращения бега
        const float DragFactor = 0.58f;
        /// <summary>
        /// Distance in pixels that the hero and the phantom glide per frame during a swap. The gap
        /// divided by it, truncated, gives the number of glide frames.
        /// </summary>
        const float teleportStep = 8f;

        /// <summary>
        /// Added to StartVelocityY when a jump starts, so the first jump frame moves the hero by 1
        /// + (-5) = -4 pixels. Negative Y is upward.
        /// </summary>
        const float JumpLaunchVelocity = -5f;
        /// <summary>
        /// Resting vertical speed, reapplied on landing and at the end of a jump. Gravity below is
        /// a multiplication, so the speed must be non-zero for a fall to build up: from 1 it goes
        /// 1.1, 1.21, 1.33 and hits the 10 cap after about 25 frames.
        /// </summary>
        const float StartVelocityY = 1f;

        /// <summary>
        /// A multiplier rather than an added term. Each physics frame velocity.Y is multiplied by
        /// it and clamped to ±MaxFallSpeed, so a zero vertical speed stays zero until the code sets
        /// a positive one such as 0.4 or StartVelocityY.
        /// </summary>
        const float GravityAcceleration = 1.1f;

        // Позиция героя относительно СК текущего уровня
        public Vector2 position;
        // Текущая скорость героя
        public Vector2 velocity;
        /// <summary>
        /// Velocity at the start of the latest ApplyPhisic call. The collision passes compare its Y
        /// with StartVelocityY to decide whether a landing was fast enough for dust and the landing
        /// sound.
        /// </summary>
        public Vector2 preVelocity;

        /// <summary>
        /// Mirror image of position, recomputed by CalculatePhantomPosition. During a swap, Update
        /// also shifts it against the glide direction.
        /// </summary>
        public Vector2 phantomPosition;
        /// <summary>
        /// Point the hero snaps to when the swap glide ends, copied from phantomPosition at the
        /// moment the swap starts.
        /// </summary>
        private Vector2 teleportPosition = Vector2.Zero;
        /// <summary>
        /// Position of a tag-1 ladder object recorded when it was the only collision candidate of a
        /// body. GetInput drops upward input once the hero is more than 20 pixels above its Y.
        /// </summary>
        private Vector2 ladderEdgePosition = Vector2.Zero;

        /// <summary>
        /// position plus the level's world offset. It is taken at the start of Update, before any
        /// movement, so it lags the physics by one frame.
        /// </summary>
        public Vector2 screenPlayerPosition;
        /// <summary>
        /// The same world offset applied to phantomPosition, with the same one-frame lag.
        /// </summary>
        public Vector2 screenPhantomPosition;

        // Спрайт главного героя
        Sprite sprite;
        /// <summary>
        /// Used only for the random drift of the swap trail particles.
        /// </summary>
        Random rnd = new Random();

        /// <summary>
        /// Shared level object. It supplies collision queries, sounds, buttons, the phantom kind
        /// and swap charges, and the hero writes phantomsCount, showSwapButton and platforms'
        /// heroOn back into it.
        /// </summary>
        private Level level;

        /// <summary>
        /// Bottom edge of boundRect as it stood before this frame's movement. It and phantomPreLegs
        /// are public and are written only in Update.
        /// </summary>
        public float preLegs;
        public float phantomPreLegs;


        Animation standLeft;
        Animation standRight;
        Animation walkLeft;
        Animation walkRight;
        Animation jumpLeft;
        Animation jumpRight;
        Animation Ladder;
        Animation TeleportingAnimation;
        /// <summary>
        /// Animation last handed to the sprite. AnimationControl compares against it so the same
        /// animation is not re-sent every frame, and its facing decides which stand or jump
        /// animation follows.
        /// </summary>
        private Animation currentAnimation;

        /// <summary>
        /// Set by HandleCollisionsX when a solid object pushes the hero sideways while climbing.
        /// The next GetInput then forces an upward climb input.
        /// </summary>
        bool needMovementY = false;

        /// <summary>
        /// Particles owned by the hero: the death remains and the swap trail. They are updated in
        /// Update and drawn in Draw even after death.
        /// </summary>
        public ParticleManager localPM;

        // Границы в которых герой считается столкнувшимся с объектом на уровне
        public Rectangle boundRect;
        /// <summary>
        /// Phantom counterpart of boundRect, recomputed after every position change during
        /// collision handling.
        /// </summary>
        public Rectangle phantomBoundRect;

        /// <summary>
        /// True when the real or phantom body touched any ladder object this frame. It is rebuilt
        /// by both collision passes.
        /// </summary>
        public bool onLadder = false;
        /// <summary>
        /// Value of onLadder from the previous frame. ApplyPhisic uses the change between the two
        /// to enter or leave climbing.
        /// </summary>
        public bool preOnLadder = false;
        /// <summary>
        /// True while climbing physics are active. DoLadder then sets vertical speed directly from
        /// input.
        /// </summary>
        public bool ladderMode = false;
        /// <summary>
        /// Set when the ladder contact came through the phantom. HandleCollisionsY then steers the
        /// hero by phantomLadderX instead of ladderX.
        /// </summary>
        public bool phantomOnLadder = false;
        /// <summary>
        /// Set only when a tag-1 ladder is the sole collision candidate of the real or phantom
        /// body. It allows a jump off the ladder and limits climbing height.
        /// </summary>
        bool onLadderEdge = false;
        /// <summary>
        /// Rebuilt by HandleCollisionsY. DoJump reads the previous frame's value because the flag
        /// is cleared after DoJump runs.
        /// </summary>
        bool onGround = false;
        /// <summary>
        /// Set on contact with a tag-1 ladder. It changes the horizontal input scaling while
        /// climbing.
        /// </summary>
        bool onReshetka = false;
        /// <summary>
        /// True while DoJump drives the jump curve. SmallJump and DoJump set it, and solid hits in
        /// HandleCollisionsY clear it.
        /// </summary>
        bool isJumping = false;
        /// <summary>
        /// One-frame jump request from GetInput, cleared at the end of every Update.
        /// </summary>
        bool needJump = false;
        /// <summary>
        /// Length of the current jump in frames, set each time a jump starts: 30 or 18, plus a
        /// bonus on levels above 30.
        /// </summary>
        int MaxJumpTime = 18;
        int jumpTime = 0;


        /// <summary>
        /// Set once by Kill. Draw then hides both bodies but still draws the particles.
        /// </summary>
        public bool isDead = false;
        public int deadCount = 0;

        /// <summary>
        /// True while the swap glide runs. Update then skips physics, animation and sprite updates,
        /// so gravity and collisions do not act on the hero.
        /// </summary>
        public bool teleporting = false;
        /// <summary>
        /// Frames left in the swap glide. It starts at 8 or more because a swap needs a gap above
        /// 64 pixels, and (int)(65 / 8) = 8.
        /// </summary>
        int teleportCount = 0;
        /// <summary>
        /// Unit vector from the hero toward the phantom, fixed when the swap starts.
        /// </summary>
        Vector2 teleportDirection;

        /// <summary>
        /// Set when the hero stands on a platform with non-zero velocity. GetInfo reports it.
        /// </summary>
        public bool onLift = false;

        /// <summary>
        /// Bottom edge of boundRect at the end of the previous HandleCollisionsY. A platform only
        /// catches the hero when this was at or above the platform's top, which makes platforms
        /// one-way.
        /// </summary>
        float previousBottom = 0.0f;
        /// <summary>
        /// Horizontal input in [-1, 1]. It and movementY are reset to zero at the end of every
        /// Update, so they act only in the frame in which GetInput set them.
        /// </summary>
        float movement;
        /// <summary>
        /// Vertical input in [-0.9, 0.9], negative for up. DoLadder turns it into climbing speed.
        /// </summary>
        float movementY;

        /// <summary>
        /// X of the last real ladder touched in HandleCollisionsX. It is used to nudge the hero
        /// toward the ladder column while climbing against a solid object.
        /// </summary>
        float ladderX;
        /// <summary>
        /// X of the last ladder touched by the phantom. It steers the hero when the ladder contact
        /// came through the phantom.
        /// </summary>
        float phantomLadderX;

        /// <summary>
        /// Frame counter advanced by Update. Draw feeds it to a cosine to make one of the two
        /// bodies pulse.
        /// </summary>
        int count = 0;


        // Конструктор
        public Player(Vector2 position, SpriteSheet ss, Level level)
        {
            this.position = position;
            this.level = level;
            standLeft = new Animation(0.125f, 0, 0, true);
            standRight = new Animation(0.125f, 8, 8, true);
            walkLeft = new Animation(0.125f, 1, 4, true);
            walkRight = new Animation(0.125f, 9, 12, true);
            jumpLeft = new Animation(0.125f, 18, 19, true);
            jumpRight = new Animation(0.125f, 16, 17, true);
            // DoLadder and AnimationControl later toggle the Ladder animation's frame time between
            // 0 and 0.125 to pause and resume the climbing frames.
            Ladder = new Animation(0.125f, 5, 6, true);
            currentAnimation = standRight;
            // boundRect must be valid before the first Update, which copies its Bottom into
            // preLegs.
            boundRect = BoundingRectangle;
            sprite = new Sprite(ss, currentAnimation);
            sprite.PlayAnimation(currentAnimation);
            // Starts with a positive vertical speed so that the multiplicative gravity in
            // ApplyPhisic can make the hero fall.
            velocity.Y = StartVelocityY;

            localPM = new ParticleManager(level);
            
            // Gives phantomPosition a value before the first Update or Draw.
            CalculatePhantomPosition();
        }


        // Свойство представляет область связанную с героем 
        public Rectangle BoundingRectangle
        {
            get
            {
                // A box 24 wide centred on position.X, running from 10 pixels above position.Y to
                // 24 below it; the landing dust at position + (±4, 24) sits on this bottom edge.
                // For example, position (100, 200) gives the rectangle (88, 190, 24, 34) with
                // bottom 224.
                return new Rectangle((int)position.X-12,
                    (int)position.Y-10, 24, 34);
            }
        }


        public Rectangle PhantomBoundingRectangle
        {
            get
            {
                // Reading this property also refreshes phantomPosition from position. So every
                // boundary refresh in the collision passes keeps the phantom in step with the hero
                // just pushed.
                CalculatePhantomPosition();
                return new Rectangle((int)phantomPosition.X - 12,
                    (int)phantomPosition.Y - 10, 24, 34);
            }
        }

        public String GetInfo()
        {
            // Debug text with the lift and ground flags, vertical speed and position.
            return "isLift: "+onLift.ToString()+ " onGround: "+onGround.ToString()+ "\n velocityY: " + velocity.Y.ToString() + " X: " + position.X.ToString() + " Y: " + position.Y.ToString();
        }

        /// <summary>
        /// Turns the hero into a flying copy of its current frame. The particle gets the given
        /// horizontal speed and an upward kick of 2.5, the death sound and a vibration fire, and
        /// the looping walk and ladder sounds stop. The isDead guard makes later calls do nothing,
        /// including the per-frame fall check in Update.
        /// </summary>
        public void Kill(float velocityX)
        {
            if (!isDead)
            {
                isDead = true;

                SpriteEffects effect = SpriteEffects.None;
                if (level.phantomKind == Level.PhantomKinds.Horizontal)
                {
                    effect = SpriteEffects.FlipHorizontally;
                }
                if (level.phantomKind == Level.PhantomKinds.Vertical)
                {
                    effect = SpriteEffects.FlipVertically;
                }

                localPM.SpawnParticle(new Particle(position, new Vector2(velocityX, -2.5f), new Sprite(sprite.ss, new Animation(currentAnimation.currentFrame)), Color.White, 25, SpriteEffects.None, true));
                level.deadSound.Play(level.screenManager.sound, 0, 0);
                VibrationManager.Vibrate(PlayerIndex.One, 0.20f, 0.20f, 0.135f);

                if (level.walkInstance.State == SoundState.Playing)
                    level.walkInstance.Stop();
                if (level.ladderInstance.State == SoundState.Playing)
                    level.ladderInstance.Stop();
            }
        }


        /// <summary>
        /// Starts a short jump with no ground check, unless the hero is climbing. The DoJump curve
        /// then runs over 18 frames, or 36 on levels above 30, and red dust bursts from the feet.
        /// Calling it during a jump restarts the curve at its strongest upward speed, because
        /// jumpTime goes back to 0.
        /// </summary>
        public void SmallJump()
        {
            int changeY = 0;

            if (level.levelNum > 30)
            {
                changeY = 18;
            }
            
            if (!ladderMode)
            {
                isJumping = true;
               
                needJump = false;
                jumpTime = 0;

                level.hitSound.Play(level.screenManager.sound, 0, 0);

                VibrationManager.Vibrate(PlayerIndex.One, 0.10f, 0.10f, 0.015f);

                MaxJumpTime = 18 + changeY;
                level.pm.SpawnParticle(new Particle(position + new Vector2(-4.0f, 24.0f), new Vector2(-2, -1.25f), Color.Red, 25, 8, true));
                level.pm.SpawnParticle(new Particle(position + new Vector2(4.0f, 24.0f), new Vector2(2, -1.25f), Color.DarkRed, 25, 8, true));
                level.pm.SpawnParticle(new Particle(position + new Vector2(-2.0f, 24.0f), new Vector2(-1, -1.25f), Color.Red, 23, 12, true));
                level.pm.SpawnParticle(new Particle(position + new Vector2(2.0f, 24.0f), new Vector2(1, -1.25f), Color.DarkRed, 23, 12, true));
            }
        }

        // Метод управляет анимацией героя
        void AnimationControl()
        {
            // Chooses the animation from ladderMode, velocity.X and onGround. The looping walk
            // sound is started with the walk animations and stopped by every other choice.
            if (ladderMode)
            {
                // лестница
                if (currentAnimation != Ladder)
                {
                    // A zero frame time marks the climbing animation as paused. DoLadder checks
                    // for this zero to restart the animation and the ladder sound when climbing
                    // input arrives.
                    Ladder.frameTime = 0;
                    SetAnimation(Ladder);
                    if (level.walkInstance.State == SoundState.Playing)
                        level.walkInstance.Stop();
                }
            }
            else
            {
                // Управление движением
                if ((velocity.X > 0.1f) && (currentAnimation != walkRight) && (onGround) && (!onLadderEdge))
                {
                    // Смотрим вправо
                    SetAnimation(walkRight);
                    // The sound is started only when it is not already playing, so a held walk
                    // does not restart the loop.
                    if (level.walkInstance.State != SoundState.Playing)
                        level.walkInstance.Play();
                }

                if ((velocity.X < -0.1f) && (currentAnimation != walkLeft) && (onGround) && (!onLadderEdge))
                {
                    //Смотрим влево
                    SetAnimation(walkLeft);
                    if (level.walkInstance.State != SoundState.Playing)
                        level.walkInstance.Play();
                }

                // These checks run after the walk checks, so once onGround is false the jump
                // animation for the direction of travel wins.
                if ((velocity.X > 0.1f) && (currentAnimation != jumpRight) && (!onGround))
                {
                    // Смотрим вправо
                    SetAnimation(jumpRight);
                    if (level.walkInstance.State == SoundState.Playing)
                        level.walkInstance.Stop();
                }

                if ((velocity.X < -0.1f) && (currentAnimation != jumpLeft) && (!onGround))
                {
                    //Смотрим влево
                    SetAnimation(jumpLeft);
                    if (level.walkInstance.State == SoundState.Playing)
                        level.walkInstance.Stop();
                }


                // Standing keeps the previous facing: a left walk or jump becomes standLeft, a
                // right one standRight. The stand rule only starts from walk or jump and the air
                // rule below only from walk or stand, so after leaving a ladder the Ladder
                // animation stays until |velocity.X| exceeds 0.1.
                if (Math.Abs(velocity.X) < 0.1f && onGround)
                {
                    if (currentAnimation != standLeft)
                        if (currentAnimation == walkLeft || currentAnimation == jumpLeft)
                        {
                            SetAnimation(standLeft);
                            if (level.walkInstance.State == SoundState.Playing)
                                level.walkInstance.Stop();
                        }

                    if (currentAnimation != standRight)
                        if (currentAnimation == walkRight || currentAnimation == jumpRight)
                        {
                            SetAnimation(standRight);
                            if (level.walkInstance.State == SoundState.Playing)
                                level.walkInstance.Stop();
                        }
                }

                // A hero in the air with little horizontal speed still gets the jump animation of
                // the current facing.
                if (!onGround)
                {
                    if (currentAnimation == walkLeft || currentAnimation == standLeft)
                    {
                        SetAnimation(jumpLeft);

                        if (level.walkInstance.State == SoundState.Playing)
                            level.walkInstance.Stop();
                    }

                    if (currentAnimation == walkRight || currentAnimation == standRight)
                    {
                        SetAnimation(jumpRight);

                        if (level.walkInstance.State == SoundState.Playing)
                            level.walkInstance.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the hero across a fixed axis. Horizontally it reflects around x = 396, so
        /// position.X 300 gives 492; vertically it gives 478 - position.Y, so Y 100 gives 378.
        /// While level.onTeleport is set, or for any other phantom kind, the value is left
        /// unchanged.
        /// </summary>
        public void CalculatePhantomPosition()
        {
            if (!level.onTeleport)
            {
                if (level.phantomKind == Level.PhantomKinds.Horizontal)
                {
                    phantomPosition.X = 396f - (position.X - 396f);
                    phantomPosition.Y = position.Y;
                }
                if (level.phantomKind == Level.PhantomKinds.Vertical)
                {
                    phantomPosition.X = position.X;
                    phantomPosition.Y = 196f - (position.Y - 196f) + 96f - MaxFallSpeed;
                }
            }
        }

        // Основной метод обновляет свойства героя
        public void Update(GameTime gameTime,
            KeyboardState keyboardState,
            KeyboardState preKeyboardState,
            DialogManager dm            
            )
        {
            // Screen positions are taken from last frame's results, before this frame moves
            // anything.
            screenPlayerPosition = position + new Vector2(level.worldX, level.worldY);
            screenPhantomPosition = phantomPosition + new Vector2(level.worldX, level.worldY);

            // Сохраняем последнюю позицию
            preLegs = boundRect.Bottom;
            // Phantom counterpart of preLegs, also taken before this frame's movement.
            phantomPreLegs = phantomBoundRect.Bottom;

            // Обновляем менеджер частиц
            localPM.Update(gameTime);
            // Обновляем позицию призрака
            CalculatePhantomPosition();

            // Если активно окно с диалогом - ввод не обрабатываем
            if (!dm.active && level.levelNum<36)
            {
                // Input is read only when no dialog is open and on levels below 36. Otherwise
                // movement, movementY and needJump stay at the zero set at the end of the previous
                // frame, so the hero only falls and drags to a stop.
                GetInput(keyboardState, preKeyboardState);
            }

            // Outside a swap, physics, animation and sprite frames run as usual. During a swap the
            // hero moves in a straight line, ignoring gravity and collisions.
            if (!teleporting)
            {
                // Обрабатываем движение
                ApplyPhisic();
                // Управляем анимацией
                AnimationControl();
                // Обновляем спрайт
                sprite.Update(gameTime);
            }
            else
            {
                // Здесь обрабатываем перенос
                if (count % 1 == 0)
                {
                    // The phantom's trail copy takes the flip of the mirror kind, and stays
                    // unflipped while level.onTeleport is set.
                    SpriteEffects effect = SpriteEffects.None;
                    if (!level.onTeleport)
                    {
                        if (level.phantomKind == Level.PhantomKinds.Horizontal)
                        {
                            effect = SpriteEffects.FlipHorizontally;
                        }
                        if (level.phantomKind == Level.PhantomKinds.Vertical)
                        {
                            effect = SpriteEffects.FlipVertically;
                        }
                    }

                    // Leaves a copy of the current frame at both bodies, tinted at 0.6 white. Each
                    // copy drifts by a random step from -0.25 to 0.225 pixels per axis, since
                    // rnd.Next(-10, 10) yields -10 to 9.
                    localPM.SpawnParticle(new Particle(position, new Vector2(rnd.Next(-10, 10), rnd.Next(-10, 10)) * 0.025f, new Sprite(sprite.ss, new Animation(currentAnimation.currentFrame)), Color.White * 0.6f, 25, SpriteEffects.None));
                    localPM.SpawnParticle(new Particle(phantomPosition, new Vector2(rnd.Next(-10, 10), rnd.Next(-10, 10)) * 0.025f, new Sprite(sprite.ss, new Animation(currentAnimation.currentFrame)), Color.White * 0.6f, 25, effect));
                }

                // The hero moves 8 pixels toward the target. The phantom is moved back, and
                // CalculatePhantomPosition re-derives it at the top of the next Update whenever
                // level.onTeleport is false.
                position += teleportDirection * teleportStep;
                phantomPosition -= teleportDirection * teleportStep;
                teleportCount--;
                // At zero the glide ends with a snap to the saved target, which covers the
                // remainder below one step. Ground and ladder flags are cleared and a small
                // downward speed lets gravity take over again.
                if (teleportCount == 0)
                {
                    position = teleportPosition;
                    teleporting = false;
                    ladderMode = false;
                    velocity.Y = 0.4f;
                    onLadder = preOnLadder = onLadderEdge = onGround = false;
                }
            }

            // Input is consumed each frame. A key or stick value acts only through the GetInput
            // call of this same Update.
            movement = 0;
            movementY = 0;
            needJump = false;
            count++;

            // Falling below y = 480 kills the hero. Kill ignores repeat calls, so this can fire
            // every frame after death.
            if (position.Y > 480)
            {
                Kill(0);
            }
        }

        // Обрабатываем ввод от клавиатуры
        private void GetInput(KeyboardState keyboardState, KeyboardState preKeyboardState)
        {
            // The stick is scaled by 1.2 before clamping, so 0.9 deflection already gives full
            // horizontal input (1.08, clamped to 1.0). Vertical input is capped at 0.9, the same
            // as the keyboard value.
            movement = VirtualThumbsticks.LeftThumbstick.X * 1.2f;
            movementY = VirtualThumbsticks.LeftThumbstick.Y * 1.2f;

            movement = MathHelper.Clamp(movement, -1.0f, 1.0f);
            movementY = MathHelper.Clamp(movementY, -0.9f, 0.9f);

            // After a sideways push while climbing, any input that is not downward becomes a full
            // upward climb, the same -0.9 the Up key sets.
            if ((needMovementY) && (movementY <= 0.0f))
            {
                movementY = -0.9f;
            }

            // Climbing cuts stick input to 40 %, or to 60 % on a grating (tag 1). At a ladder edge
            // the full value is kept.
            if (ladderMode && !onLadderEdge)
            {
                    if (!onReshetka)
                    {
                        movement *= 0.4f;
                    }
                    else
                    {
                        movement *= 0.6f;
                    }
            }

            // The dead zone is applied after the ladder scaling. A full stick on a ladder (0.4)
            // survives, while small drift is dropped.
            if (Math.Abs(movement) < 0.1f)
                movement = 0.0f;

            // Z is edge-triggered against the previous keyboard state, so holding it requests one
            // swap. The on-screen flip button also requests one, and both are ignored while the
            // level hides that button.
            bool needPhantomSwap = false;
            needJump = false;

            if (keyboardState.IsKeyDown(Keys.Z) && preKeyboardState.IsKeyUp(Keys.Z))
                needPhantomSwap = true;
            
            // Обработка телепортации
            if (level.buttonFlip.isClicked)
                needPhantomSwap = true;

            if (!level.showSwapButton)
                needPhantomSwap = false;

            // A swap needs a charge left, no swap already running, and more than 64 pixels between
            // the bodies. level.isSolidObject must also report no solid in a 22×34 box at the
            // phantom's spot, and isSolidObjectPhantom none at the hero's spot.
            if ((!teleporting) && (needPhantomSwap) && (level.phantomsCount>0))
            {
                Vector2 dist = position - phantomPosition;

                if ((dist.Length()>64) &&
                    (!level.isSolidObject(new Rectangle((int)phantomPosition.X - 11,
                    (int)phantomPosition.Y - 10, 22, 34))) 
                    &&
                    (!level.isSolidObjectPhantom(new Rectangle((int)position.X - 11,
                    (int)position.Y - 10, 22, 34)))
                    )
                {
                    float length = (position - phantomPosition).Length();

                    // The cast truncates: a 100-pixel gap gives 12 frames, gliding 96 pixels
                    // before the snap in Update covers the last 4.
                    teleportCount = (int)(length / teleportStep);
                    teleportDirection = (phantomPosition - position);

                    // Normalize divides by a length already known to be above 64.
                    teleportDirection.Normalize();

                    teleporting = true;
                    // сохраняем телепортные позиции
                    teleportPosition = phantomPosition;                   

                    if (level.walkInstance.State == SoundState.Playing)
                        level.walkInstance.Stop();
                    if (level.ladderInstance.State == SoundState.Playing)
                        level.ladderInstance.Stop();

                    // Each swap spends one charge. The last charge also hides the swap button,
                    // which blocks later requests through the showSwapButton check above.
                    level.phantomsCount--;
                    

                    if (level.phantomsCount == 0)
                    {
                        level.showSwapButton = false;
                    }

                    level.swapSound.Play(level.screenManager.sound, 0, 0);

                    VibrationManager.Vibrate(PlayerIndex.One, 0.20f, 0.20f, 0.015f);
                }
            }

            // Проверяем левую или правую стрелку клавиатуры была нажата
            if (keyboardState.IsKeyDown(Keys.Left) ||
                keyboardState.IsKeyDown(Keys.A))
                movement = -1.0f;
            else if (keyboardState.IsKeyDown(Keys.Right) ||
                keyboardState.IsKeyDown(Keys.D))
                movement = 1.0f;

            // Keys replace whatever the stick produced, and with both directions held the one
            // checked first (Up/W here, Left/A above) wins. They come after the ladder scaling, so
            // keyboard movement on a ladder is not slowed.
            if (keyboardState.IsKeyDown(Keys.Up) ||
                keyboardState.IsKeyDown(Keys.W))
                movementY = -0.9f;
            else if (keyboardState.IsKeyDown(Keys.Down) ||
                keyboardState.IsKeyDown(Keys.S))
                movementY = 0.9f;

            // At a grating edge, upward input is dropped once the hero is more than 20 pixels
            // above the recorded edge object. For example, an edge at Y 200 stops climbing above Y
            // 180.
            if ((onLadderEdge)&&(position.Y < ladderEdgePosition.Y - 20.0f))
            {
                if (movementY < 0.0f)
                    movementY = 0.0f;
            }

            // Проверям была ли нажата клавиша прыжка
            if (keyboardState.IsKeyDown(Keys.Space) && preKeyboardState.IsKeyUp(Keys.Space))
                needJump = true;
            
            // передвижение
            if (level.buttonJump.isClicked)
                needJump = true;
        }

        // Обрабатывает каждый кадр и применяет ускорение горизонтальное или вертикальное
        private void ApplyPhisic()
        {
            Vector2 previousPosition = position;

            // Stored before gravity and input change anything. A hero resting at speed 1 therefore
            // records 1 here and makes no landing dust.
            preVelocity = velocity;
            // Задаём горизонтальное ускорение героя
            velocity.X += movement * MoveAcceleration;
            // A positive speed grows by 10 % a frame and a negative one grows in magnitude. DoJump
            // and DoLadder may replace the result.
            velocity.Y = MathHelper.Clamp(velocity.Y * GravityAcceleration, -MaxFallSpeed, MaxFallSpeed);

            // DoJump sees onGround and onLadder from the previous frame, because those flags are
            // cleared only further down.
            velocity.Y = DoJump(velocity.Y);

            // While climbing, vertical speed comes only from input, overriding both gravity and
            // the jump.
            if (ladderMode)
                velocity.Y = DoLadder(velocity.Y);

            // Если герой на земле применяем к нему затухание
            if (onGround)
                velocity.X *= DragFactor;
            else
                velocity.X *= 0.522f;

            // Ограничиваем горизонтальную скорость
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            // Для обработки столкновений по вертикали
            // сбрасываем возможность стоять на чёмто
            bool preOnGround = onGround;
            bool preOnLadderEdge = onLadderEdge;

            // Contact flags are cleared here and rebuilt by the collision passes. X is moved and
            // resolved before Y, and each pass pushes the hero by the overlap it finds.
            preOnLadder = onLadder;
            onLadder = false;
            onLadderEdge = false;
            onReshetka = false;
            phantomOnLadder = false;
            onLift = false;
            
            // Horizontal speed has settled by now. With full input on the ground each frame adds 2
            // and keeps 58 %, so speed approaches 1.16 / 0.42 ≈ 2.76 pixels a frame, or about 2.18
            // in the air; the 6-pixel clamp is not reached from input alone.
            position.X += velocity.X;
            HandleCollisionsX();

            position.Y += velocity.Y;
            HandleCollisionsY();
            // Если стоим после коллизий на лестнице и был пересчет
            // то мы больше не на лестнице и выключаем лестничный режим
            if ((preOnLadder) && (!onLadder))
            {
                // Losing ladder contact ends climbing. A small positive speed restarts gravity,
                // and the ladder animation is frozen on its current frame.
                ladderMode = false;
                velocity.Y = 0.4f;

                if (level.ladderInstance.State == SoundState.Playing)
                        level.ladderInstance.Stop();


                if (currentAnimation == Ladder)
                {
                    Ladder.frameTime = 0.0f;
                    sprite.SetAnimationSpeed(0.0f); 
                }
            }

            // В этой части обработка попадания на лестницу
            // стоим на лестнице, но не в лестничном режиме
            if ((onLadder) && (!ladderMode) && (!preOnLadder))
            {
                // New ladder contact starts climbing and cancels vertical speed. A jumping hero
                // that is at a ladder edge does not re-enter climbing here; DoJump checks onLadder
                // again when the jump ends.
                if (isJumping)
                {
                    // Если верхушка лестницы не обнаружена
                    if (!onLadderEdge)
                    {
                        // включаем лестничный режим
                        ladderMode = true;
                        velocity.Y = 0.0f;
                    }
                }
                else
                {
                    ladderMode = true;
                    velocity.Y = 0.0f;
                }
            }
            // Walking off a ledge resets vertical speed to 0.4, so the fall grows from 0.4 × 1.1
            // per frame. During a jump, DoJump recomputes the speed next frame regardless.
            if ((!onGround) && (preOnGround))
                velocity.Y = 0.4f;
        }

        /// <summary>
        /// Climbing speed comes straight from input: 0.9 gives 2.25 pixels a frame and zero input
        /// stops the hero. Ladder.frameTime doubles as a moving-or-still flag: the first frame with
        /// input starts the animation and looping sound, and the first still frame stops both.
        /// </summary>
        private float DoLadder(float velocityY)
        {
            velocityY = movementY * 2.5f;
                        
            if ((Math.Abs(movementY) > 0.1f)||(Math.Abs(movement)>0.1f))
            {
                if (Ladder.frameTime == 0)
                {
                    if (level.ladderInstance.State != SoundState.Playing)
                        level.ladderInstance.Play();
                    Ladder.frameTime = 0.125f;
                    sprite.SetAnimationSpeed(0.125f);
                }
            }
            else
            {
                if (Ladder.frameTime != 0)
                {
                    if (level.ladderInstance.State == SoundState.Playing)
                        level.ladderInstance.Stop();

                    Ladder.frameTime = 0;
                    sprite.SetAnimationSpeed(0.0f);              
                }
            }

            return velocityY;
        }

        // Метод обрабатывает прыжки
        private float DoJump(float velocityY)
        {
             // Levels above 30 add 35 frames, so a ground jump lasts 65 frames instead of 30.
             int changeY = 0;

            if (level.levelNum > 30)
            {
                changeY = 35;
            }
            // A ground jump needs onGround from the previous frame's collisions. The next block
            // allows a jump off a ladder only at a grating edge, and clears ladderMode so DoLadder
            // does not override the jump speed this frame.
            if (needJump && (!isJumping))
            {
                if (onGround)
                {
                    isJumping = true;
                    needJump = false;
                    jumpTime = 0;

                    level.jumpSound.Play(level.screenManager.sound, 0, 0);

                    MaxJumpTime = 30 + changeY;
                }
            }

            if (needJump && (!isJumping))
            {
                if (onLadder && onLadderEdge)
                {
                    // Прыгаем с лесницы
                    isJumping = true;
                    needJump = false;
                    jumpTime = 0;

                    level.jumpSound.Play(level.screenManager.sound, 0, 0);

                    MaxJumpTime = 30 + changeY;

                    // Отключаем лестницу
                    onLadder = ladderMode = false;
                }
            }



            if (isJumping)
            {
                // Speed rises linearly from -4 toward +1 over MaxJumpTime frames. With 30 frames,
                // jumpTime 0 gives -4, 15 gives -1.5, 24 gives 0 (the peak) and 30 gives 1. Once
                // started, the curve runs to the end unless a solid hit in HandleCollisionsY or a
                // SmallJump call interrupts it.
                velocityY = StartVelocityY + (JumpLaunchVelocity) * (1 - ((jumpTime * 0.5f) / ((MaxJumpTime * 0.5f))));
                jumpTime++;
                // Если достигли максимального значения, которое можно продержать
                if (jumpTime > MaxJumpTime)
                {
                    // After MaxJumpTime + 1 curve frames the jump ends at resting speed. A hero
                    // still touching a ladder is switched to climbing.
                    isJumping = false;
                    jumpTime = 0;
                    velocityY = StartVelocityY;

                    // включем лестницу если нужно
                    if (onLadder)
                        if (!ladderMode)
                        {
                            ladderMode = true;
                            velocity.Y = 0.0f;
                        }
                }
            }
            return velocityY;
        }

        // Метод обрабатывает столкновения героя с платформами по горизонтали
        private void HandleCollisionsX()
        {
            // Both boxes are refreshed first. Reading PhantomBoundingRectangle also re-mirrors
            // phantomPosition from the position just moved by velocity.X.
            boundRect = BoundingRectangle;
            phantomBoundRect = PhantomBoundingRectangle;
            List<GameObject> objects;

            // Запрашиваем всех кандитатов на столкновение с героем
            objects = level.GetCollision(boundRect);

            List<GameObject> phantomObjects;
            // и то же для фантома
            phantomObjects = level.GetCollisionPhantom(phantomBoundRect);

            // Rebuilt on every pass and read by GetInput in the following frame.
            needMovementY = false;

            // Обработка реального тела
            if (objects.Count > 0)
            {           
                // Ladders never block; they only set contact flags. A tag-1 ladder counts as a
                // grating, and counts as the ladder edge only when it is the body's only
                // candidate.
                foreach (GameObject element in objects)
                {
                    // Получаем коллизию героя с объектом
                    Vector2 intersectionDepthRect = boundRect.GetIntersectionDepth(element.boundRect);
                    if (element.kind == GameObject.GameObjectKind.Ladder)
                    {
                        onLadder = true;

                        // проверка является ли лестница решеткой
                        if (element.tag == 1)
                        {
                            onReshetka = true;
                        }

                        // Если мы на верхней границе лесницы
                        if ((objects.Count == 1) && (element.tag == 1))
                        {
                            ladderEdgePosition = element.position;
                            onLadderEdge = true;
                        }

                        ladderX = element.position.X;   
                    }
                    else
                        // при столкновении двигаем героя
                        if (intersectionDepthRect != Vector2.Zero)
                    {
                        // Platforms are skipped on this axis, so the hero passes through them from
                        // the side. Other solids push the hero by the X part of the overlap depth.
                        if (element.kind != GameObject.GameObjectKind.Platform)
                        {
                            position = new Vector2(position.X + intersectionDepthRect.X, position.Y);
                            if (ladderMode)
                            {
                                needMovementY = true;
                            }
                            // Пересчитываем границу после их изменения
                            boundRect = BoundingRectangle;
                            phantomBoundRect = PhantomBoundingRectangle;
                        }

                    }
                }
            }


            // Обработка фантома
            if (phantomObjects.Count > 0)
            {       
                foreach (GameObject element in phantomObjects)
                {
                    // Получаем коллизию героя с объектом
                    Vector2 intersectionDepthRect =
                        phantomBoundRect.GetIntersectionDepth(element.boundRect);

                    // Если встретили лестницу
                    if (element.kind == GameObject.GameObjectKind.Ladder)
                    {
                        // A ladder touched by the phantom counts as ladder contact for the real
                        // hero too. phantomLadderX lets HandleCollisionsY steer by the phantom's
                        // ladder.
                        onLadder = true;

                        // проверка является ли лестница решеткой
                        if (element.tag == 1)
                        {
                            onReshetka = true;
                        }

                        // Если мы на верхней границе лесницы
                        if ((phantomObjects.Count == 1) && (element.tag == 1))
                        {
                            ladderEdgePosition = element.position;
                            onLadderEdge = true;
                        }

                        phantomLadderX = element.position.X;
                        phantomOnLadder = true;

                    }
                    else
                        // при столкновении двигаем героя
                        if (intersectionDepthRect != Vector2.Zero)
                    {
                        // Solids touching the phantom push the real hero. A horizontal phantom
                        // moves opposite to the hero on X, so its overlap is subtracted, while a
                        // vertical phantom shares X, so its overlap is added. For example, a
                        // horizontal phantom overlapping a wall by -3 moves the hero by +3 and the
                        // phantom by -3.
                        if (element.kind != GameObject.GameObjectKind.Platform)
                        {
                            // по X зеркален только горизонтальный фантом
                            if (level.phantomKind == Level.PhantomKinds.Vertical)
                                position = new Vector2(position.X + intersectionDepthRect.X, position.Y);
                            else
                                position = new Vector2(position.X - intersectionDepthRect.X, position.Y);

                            // Пересчитываем границу после их изменения
                            boundRect = BoundingRectangle;
                            phantomBoundRect = PhantomBoundingRectangle;
                        }
                    }
                }
            }
        }

        // Метод обрабатывает столкновения героя с платформами по вертикали 
        private void HandleCollisionsY()
        {
            // Сброс возможности стоять
            onGround = false;
            // onGround was cleared just above. The candidate lists are fetched after the vertical
            // move, from refreshed boxes.
            boundRect = BoundingRectangle;
            phantomBoundRect = PhantomBoundingRectangle;

            List<GameObject> objects;

            // Запрашиваем всех кандитатов на столкновение с героем
            objects = level.GetCollision(boundRect);

            List<GameObject> phantomObjects;
            // и то же для фантома
            phantomObjects = level.GetCollisionPhantom(phantomBoundRect);

            // Tracks whether the current platform itself caught the hero. A later platform does
            // not snap the hero just because an earlier element set onGround.
            bool operated = false;
            
            // Обработка реального тела
            if (objects.Count > 0)
            {                
                foreach (GameObject element in objects)
                {
                    Vector2 intersectionDepthRect =
                        boundRect.GetIntersectionDepth(element.boundRect);

                    if (element.kind == GameObject.GameObjectKind.Ladder)
                    {
                        onLadder = true;
                        // проверка является ли лестница решеткой
                        if (element.tag == 1)
                            onReshetka = true;

                        // Если мы на верхней границе лесницы
                        if ((objects.Count == 1) && (element.tag == 1))
                        {
                            ladderEdgePosition = element.position;
                            onLadderEdge = true;
                        }
                    }
                    else
                    {
                        // Обработка платформ
                        if ((intersectionDepthRect != Vector2.Zero) &&
                            (element.kind == GameObject.GameObjectKind.Platform))
                        {
                            // Обнуляем отработку
                            operated = false;

                            // One-way test: the platform catches the hero only if last frame's
                            // bottom was at or above its top. Jumping up through it from below
                            // passes.
                            if (previousBottom <= element.boundRect.Top)
                            {
                                // Если мы на платформе
                                onGround = true;
                                previousBottom = boundRect.Bottom;
                                operated = true;
                                element.heroOn = true;
                            }

                            // A moving platform gets a margin equal to its vertical speed. A top
                            // at 200 moving at -2 accepts a previous bottom up to 202, covering a
                            // platform that rose into the hero between frames.
                            if (element.velocity != Vector2.Zero)
                                if ((previousBottom <= element.boundRect.Top - element.velocity.Y))
                                {
                                    // Если мы на платформе
                                    onGround = true;
                                    previousBottom = boundRect.Bottom;
                                    operated = true;
                                    element.heroOn = true;
                                }
                            
                            if (onGround && operated)
                            {
                                // The hero is lifted by the Y overlap and carried by the
                                // platform's velocity on both axes. onLift marks a moving
                                // platform.
                                position = new Vector2(position.X + element.velocity.X,
                                    position.Y + intersectionDepthRect.Y + element.velocity.Y);

                                // Отрабатываем лифт, dy
                                if (element.velocity != Vector2.Zero)
                                    onLift = true;

                                velocity.Y = StartVelocityY;


                                // Эффект падения
                                if (preVelocity.Y>StartVelocityY)
                                {
                                    // Dust and the landing sound appear only when the hero was
                                    // falling faster than resting speed at the start of the frame.
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-4.0f, 24.0f), new Vector2(-2, -1.25f), Color.White, 25, 8, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(4.0f, 24.0f), new Vector2(2, -1.25f), Color.White, 25, 8, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-2.0f, 24.0f), new Vector2(-1, -1.25f), Color.White, 23, 12, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(2.0f, 24.0f), new Vector2(1, -1.25f), Color.White, 23, 12, true));

                                    level.landSound.Play(level.screenManager.sound, 0, 0);
                                }
                                boundRect = BoundingRectangle;
                                phantomBoundRect = PhantomBoundingRectangle;
                            }
                        }

                        // Обработка пересечения с объектом, он не платформа
                        // это не должна быть платформа, получается, что объект
                        // не обработался выше в блоке обработки платформ
                        if ((intersectionDepthRect != Vector2.Zero) && (element.kind != GameObject.GameObjectKind.Platform))
                        {
                            // Отключаем фантоммый прыжок
                            if (isJumping)
                            {
                                // Any solid overlap ends the jump curve at once, whether it came
                                // from the head or the feet.
                                isJumping = false;

                            }
                            // двигаем положение
                            position = new Vector2(position.X, position.Y + intersectionDepthRect.Y);

                            // While pressing up or down against a solid with ladder contact, the
                            // hero is nudged 1 pixel a frame toward ladderX. For a phantom ladder
                            // the sign is reversed, which under a horizontal mirror moves the
                            // phantom toward its ladder.
                            if ((onLadder)&&(Math.Abs(movementY) > 0.2f))
                            {
                                if (!phantomOnLadder)
                                {
                                if (position.X > ladderX)
                                    position.X -= 1;
                                if (position.X < ladderX)
                                    position.X += 1;
                                }
                                else
                                {
                                    if (phantomPosition.X > phantomLadderX)
                                        position.X += 1;
                                    if (phantomPosition.X < phantomLadderX)
                                        position.X -= 1;
                                }
                            }                           

                            // Any solid contact resets vertical speed. Only an upward push
                            // (negative Y depth) counts as standing, so a ceiling bump leaves
                            // onGround false and the fall restarts from resting speed.
                            velocity.Y = StartVelocityY;
                            // отрабатываем столкновение опус =>
                            // при столкновении снизу не нужно обнулять скорость
                            if (intersectionDepthRect.Y < 0.0f)
                            {
                                // Если мы на платформе
                                onGround = true;
                                // Эффект падения
                                if (preVelocity.Y > StartVelocityY)
                                {
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-4.0f, 24.0f), new Vector2(-2, -1.25f), Color.White, 25, 4, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(4.0f, 24.0f), new Vector2(2, -1.25f), Color.White, 25, 4, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-2.0f, 24.0f), new Vector2(-1, -1.25f), Color.White, 23, 8, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(2.0f, 24.0f), new Vector2(1, -1.25f), Color.White, 23, 8, true));

                                    level.landSound.Play(level.screenManager.sound, 0, 0);
                                }

                            }
                                                       

                            boundRect = BoundingRectangle;
                            phantomBoundRect = PhantomBoundingRectangle;
                        }
                    }
                }
            }

            // Обработка фантома
            if (phantomObjects.Count > 0)
            {                
                foreach (GameObject element in phantomObjects)
                {
                    // For a vertical phantom the depth is negated: the phantom's Y is 478 - Y, so
                    // moving the hero by -d moves the phantom by +d. After this, a phantom ceiling
                    // that pushes the phantom down reads as an upward push and gives the hero
                    // ground.
                    Vector2 intersectionDepthRect =
                        phantomBoundRect.GetIntersectionDepth(element.boundRect);
                    // у вертикального фантома Y зеркален
                    if (level.phantomKind == Level.PhantomKinds.Vertical)
                        intersectionDepthRect.Y = -intersectionDepthRect.Y;
                    if (element.kind == GameObject.GameObjectKind.Ladder)
                    {
                        onLadder = true;
                        if ((element.tag) == 1)
                            onReshetka = true;

                        // Если мы на верхней границе лесницы
                        if ((phantomObjects.Count == 1) && (element.tag == 1))
                        {
                            ladderEdgePosition = element.position;
                            onLadderEdge = true;
                        }

                    }
                    else
                    {
                        // Обработка платформ
                        if ((intersectionDepthRect != Vector2.Zero) && (element.kind == GameObject.GameObjectKind.Platform))
                        {
                            // Обнуляем отработку
                            operated = false;

                            // Platforms from the phantom's list are tested against the real hero's
                            // previousBottom. Only the moving-platform branch below marks heroOn.
                            if (previousBottom <= element.boundRect.Top)
                            {
                                // Если мы на платформе
                                onGround = true;
                                previousBottom = boundRect.Bottom;
                                operated = true;                           
                            }
                            

                            if (element.velocity != Vector2.Zero)
                                if ((previousBottom <= element.boundRect.Top - element.velocity.Y))
                                {
                                    // Если мы на платформе
                                    onGround = true;
                                    previousBottom = boundRect.Bottom;
                                    operated = true;
                                    element.heroOn = true;
                                }

                            // As in the real pass, the hero is carried by the platform, but onLift
                            // is not set for phantom platforms.
                            if (onGround && operated)
                            {
                                //dx
                                position = new Vector2(position.X + element.velocity.X,
                                    position.Y + intersectionDepthRect.Y + element.velocity.Y);
                                
                                velocity.Y = StartVelocityY;

                                // Эффект падения
                                if (preVelocity.Y > StartVelocityY)
                                {
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-4.0f, 24.0f), new Vector2(-2, -1.25f), Color.White, 25, 8, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(4.0f, 24.0f), new Vector2(2, -1.25f), Color.White, 25, 8, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-2.0f, 24.0f), new Vector2(-1, -1.25f), Color.White, 23, 12, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(2.0f, 24.0f), new Vector2(1, -1.25f), Color.White, 23, 12, true));

                                    level.landSound.Play(level.screenManager.sound, 0, 0);
                                }
                                boundRect = BoundingRectangle;
                                phantomBoundRect = PhantomBoundingRectangle;
                            }
                        }

                        // Обработка пересечения с объектом, он не платформа
                        // это не должна быть платформа, получается, что объект
                        // не обработался выше в блоке обработки платформ
                        if ((intersectionDepthRect != Vector2.Zero) && (element.kind != GameObject.GameObjectKind.Platform))
                        {

                            // двигаем положение
                            position = new Vector2(position.X, position.Y + intersectionDepthRect.Y);
                            
                            // Same ladder nudge as in the real pass, steering toward ladderX or,
                            // reversed, toward phantomLadderX.
                            if ((onLadder)&&(Math.Abs(movementY) > 0.2f))
                            {
                                if (!phantomOnLadder)
                                {
                                    if (position.X > ladderX)
                                        position.X -= 1;
                                    if (position.X < ladderX)
                                        position.X += 1;
                                }
                                else
                                {
                                    if (phantomPosition.X > phantomLadderX)
                                        position.X += 1;
                                    if (phantomPosition.X < phantomLadderX)
                                        position.X -= 1;
                                }
                            }                           

                            velocity.Y = StartVelocityY;
                            // отрабатываем столкновение опус =>
                            // при столкновении снизу не нужно обнулять скорость
                            if (intersectionDepthRect.Y < 0.0f)
                            {
                                // Если мы на платформе
                                onGround = true;
                                // Эффект падения
                                if (preVelocity.Y > StartVelocityY)
                                {
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-4.0f, 24.0f), new Vector2(-2, -1.25f), Color.White, 25, 4, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(4.0f, 24.0f), new Vector2(2, -1.25f), Color.White, 25, 4, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(-2.0f, 24.0f), new Vector2(-1, -1.25f), Color.White, 23, 8, true));
                                    level.pm.SpawnParticle(new Particle(position + new Vector2(2.0f, 24.0f), new Vector2(1, -1.25f), Color.White, 23, 8, true));

                                    level.landSound.Play(level.screenManager.sound, 0, 0);
                                }
                            }

                            // Включаем возможность прыгнуть заново
                            if (isJumping)
                            {
                                // Here the jump is ended after the push and the landing effects,
                                // rather than before them.
                                isJumping = false;
                            }

                            boundRect = BoundingRectangle;
                            phantomBoundRect = PhantomBoundingRectangle;
                        }
                    }
                }
            }
            // Stored for the next frame's one-way platform test. It replaces any bottom saved by
            // the landing branches before their snap.
            previousBottom = boundRect.Bottom;
        }

        // Переключаем анимацию
        private void SetAnimation(Animation animation)
        {
            // Every animation change goes through here, so currentAnimation and the sprite stay in
            // step.
            currentAnimation = animation;
            sprite.PlayAnimation(currentAnimation);
        }

        // В этом методе мы рисуем себя любимого
        public void Draw(SpriteBatch spriteBatch)
        {
            // A dead hero draws neither body, only the particles below.
            if (!isDead)
            {
                // On levels 31 to 40 the real hero pulses and the phantom is drawn at 1.0. On
                // other levels the hero is drawn plainly and the phantom pulses with 0.65 +
                // 0.25·cos(count × 10), which ranges from 0.4 to 0.9.
                if ((level.levelNum<31)||(level.levelNum>40))
                {
                    // Обычный режим
                    sprite.Draw(spriteBatch, position);

                    // Если мы не телепортируемся сейчас
                    if (!level.onTeleport)
                    {
                        // A horizontal phantom is drawn flipped horizontally, and a vertical one
                        // with no effect.
                        if (level.phantomKind == Level.PhantomKinds.Horizontal)
                        {
                            sprite.Draw(spriteBatch, phantomPosition, (0.65f) + (0.25f) * (float)(Math.Cos(count * 10)), Color.White, SpriteEffects.FlipHorizontally);
                        }

                        if (level.phantomKind == Level.PhantomKinds.Vertical)
                        {
                            sprite.Draw(spriteBatch, phantomPosition, (0.65f) + (0.25f) * (float)(Math.Cos(count * 10)), Color.White, SpriteEffects.None);
                        }
                    }
                    else
                    {
                        // While level.onTeleport is set the phantom is drawn unflipped, whatever
                        // the phantom kind.
                        sprite.Draw(spriteBatch, phantomPosition, (0.65f) + (0.25f) * (float)(Math.Cos(count * 10)), Color.White, SpriteEffects.None);
                    }
                }
                else
                {
                    // Режим без фантомов (а что еще делать с призраком)
                    sprite.Draw(spriteBatch, position, (0.65f) + (0.25f) * (float)(Math.Cos(count * 10)), 0f);

                    // Если мы не телепортируемся сейчас
                    if (!level.onTeleport)
                    {
                        if (level.phantomKind == Level.PhantomKinds.Horizontal)
                        {
                            sprite.Draw(spriteBatch, phantomPosition, 1.0f, Color.White, SpriteEffects.FlipHorizontally);
                        }

                        if (level.phantomKind == Level.PhantomKinds.Vertical)
                        {
                            sprite.Draw(spriteBatch, phantomPosition,  1.0f,Color.White, SpriteEffects.None);
                        }
                    }
                    else
                    {
                        sprite.Draw(spriteBatch, phantomPosition, 1.0f, Color.White, SpriteEffects.None);
                    }
                }
            }
            // Particles are drawn whether or not the hero is dead, so the death remains and swap
            // trail stay visible.
            localPM.Draw(spriteBatch);
        }
    }
}
