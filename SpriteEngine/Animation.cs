/*
 * Holds the frame range, the seconds each frame lasts and the current frame that Sprite steps
 * through. The constructors build a timed range, a single still frame, or a fresh copy of another
 * animation.
 */
namespace SpriteEngine
{
    public class Animation
    {

        public float frameTime;
        public bool isLooping;
        public int startFrame;
        public int endFrame;
        public int currentFrame;
        public Animation(float frameTime, int startFrame, int endFrame, bool isLooping)
        {
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            this.startFrame = startFrame;
            this.endFrame = endFrame;
            this.currentFrame = startFrame;
        }
        /// <summary>
        /// This makes a still frame: start equals end, and a frameTime of zero makes Sprite.Update
        /// skip advancing.
        /// </summary>
        public Animation(int startFrame)
        {
            this.frameTime = 0f;
            this.isLooping = false;
            this.startFrame = startFrame;
            this.endFrame = startFrame;
            this.currentFrame = startFrame;
        }
        public Animation(Animation animation)
        {
            this.frameTime = animation.frameTime;
            this.isLooping = animation.isLooping;
            this.startFrame = animation.startFrame;
            this.endFrame = animation.endFrame;
            // The copy restarts at startFrame rather than taking the source's currentFrame.
            this.currentFrame = animation.startFrame;
        }
    }
}
