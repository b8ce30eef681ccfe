/*
 * Base for screen-manager screens, with empty virtual hooks for loading, unloading, updating and
 * drawing, plus a fade state machine in which FadeIn ends in Active and FadeOut ends in Hidden.
 */
using Microsoft.Xna.Framework;

namespace AlterEgo2 {
    public abstract class Screen {
        private int fadeCount;
        private float fadeTime = 20f;

        public enum ScreenState {
            FadeIn,
            Active,
            FadeOut,
            Hidden
        }

        public ScreenState screenState;
        public float alpha = 1;
        public ScreenManager ScreenManager;

        protected Screen() { }

        public virtual void LoadContent() { }

        public virtual void Unload() { }

        public virtual void Draw(GameTime gameTime) { }

        public virtual void Update(GameTime gameTime) { }

        public void UpdateFades(GameTime gameTime) {
            // Each call advances one of 20 steps. When fading in, alpha falls from 0.95 to 0; when
            // fading out, it rises from 0.05 to 1. The count then resets for the next fade.
            if (screenState == ScreenState.FadeIn) {
                fadeCount++;
                alpha = (fadeTime - fadeCount) / fadeTime;
                if (fadeCount >= fadeTime) {
                    screenState = ScreenState.Active;
                    fadeCount = 0;
                }
            }
            if (screenState == ScreenState.FadeOut) {
                fadeCount++;
                alpha = fadeCount / fadeTime;
                if (fadeCount >= fadeTime) {
                    screenState = ScreenState.Hidden;
                    fadeCount = 0;
                }
            }
        }
    }
}
