/*
 * Pairs a shared SpriteSheet with a private Animation copy, advances its current frame from
 * elapsed game time, and draws that frame through the sheet's matching Draw overload. Both
 * constructors copy the animation, so sprites built from one template keep separate frames while
 * the sheet stays shared. PlayAnimation and SetAnimationSpeed change that copy in place. Update
 * must be called each frame for playback to advance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace SpriteEngine
{
	public class Sprite
	{

		public SpriteSheet ss;

		public Animation animation;

		/// <summary>
		/// Seconds accumulated toward the next frame step; PlayAnimation does not reset it.
		/// </summary>
		private float time;
		
		public Sprite(SpriteSheet ss, Animation animation)
		{
			this.ss = ss;
			this.animation = new Animation(animation);
		}
		public Sprite(Sprite sprite)
		{
			this.ss = sprite.ss;
			this.animation = new Animation(sprite.animation);

		}
		
		public void PlayAnimation(Animation animation)
		{
			this.animation.startFrame = animation.startFrame;
			this.animation.endFrame = animation.endFrame;
			this.animation.frameTime = animation.frameTime;
			this.animation.isLooping = animation.isLooping;
			this.animation.currentFrame = animation.startFrame;

		}

		public void nextFrame()
		{
			this.animation.currentFrame++;
			if (this.animation.currentFrame > this.animation.endFrame)
			{
				// A non-looping animation steps back after overshooting, so it stays on endFrame.
				if (this.animation.isLooping)
				{
					this.animation.currentFrame = this.animation.startFrame;
				}
				else this.animation.currentFrame --;
			}
		}

		public void SetAnimationSpeed(float animSpeed)
		{
			this.animation.frameTime = animSpeed;
		}

		public void Update(GameTime gameTime)
		{
			if (this.animation.frameTime > 0f)
			{
				time += (float)gameTime.ElapsedGameTime.TotalSeconds;
				// One call may step several frames: with frameTime 0.1 and 0.25 s elapsed, two
				// steps run and 0.05 s carries over, and a remainder exactly equal to frameTime
				// waits for the next call.
				while (time > this.animation.frameTime)
				{
					time -= this.animation.frameTime;
					this.animation.currentFrame ++;
					if (this.animation.currentFrame > this.animation.endFrame)
					{
						if (this.animation.isLooping)
						{
							this.animation.currentFrame = this.animation.startFrame;
						}
						else this.animation.currentFrame --;
					}
				}
			}
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 position)
		{
			this.ss.Draw(spriteBatch, position, this.animation.currentFrame);
		}
		 public void Draw(SpriteBatch spriteBatch, Vector2 position, float alpha, float rotation)
        {
            this.ss.Draw(spriteBatch, position, this.animation.currentFrame, alpha, Color.White, rotation);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, float alpha)
        {
			this.ss.Draw(spriteBatch, position, this.animation.currentFrame, alpha);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, float alpha, Color color, SpriteEffects effect)
        {
			this.ss.Draw(spriteBatch, position, this.animation.currentFrame, alpha, color, effect);
        }
	}
}
