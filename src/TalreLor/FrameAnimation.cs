using Microsoft.Xna.Framework;

namespace TalreLor
{
    /// <summary>
    /// One row of equally sized frames on a sprite sheet. The frames stand side by side, the
    /// first at (xOffset, yOffset), and loop at FramesPerSecond.
    /// </summary>
    public class FrameAnimation
    {
        private int frameCount;
        private Rectangle firstFrame;
        private int step = 0;
        private float timer = 0;

        /// <summary>
        /// Left at zero, as the eyes leave it, the animation never advances.
        /// </summary>
        public float FramesPerSecond = 0;

        /// <summary>
        /// Plays the row from its last frame to its first.
        /// </summary>
        public bool PlayBackwards = false;

        /// <summary>
        /// The index of the frame showing, counted from the left of the row.
        /// </summary>
        public int CurrentFrame
        {
            get
            {
                if (PlayBackwards)
                    return frameCount - 1 - step;
                return step;
            }
        }

        /// <summary>
        /// The source rectangle of the current frame on the sprite sheet.
        /// </summary>
        public Rectangle CurrentRect
        {
            get
            {
                return new Rectangle(firstFrame.X + CurrentFrame * firstFrame.Width, firstFrame.Y,
                                     firstFrame.Width, firstFrame.Height);
            }
        }

        public FrameAnimation(int frameCount, int frameWidth, int frameHeight, int xOffset, int yOffset)
        {
            this.frameCount = frameCount;
            firstFrame = new Rectangle(xOffset, yOffset, frameWidth, frameHeight);
        }

        /// <summary>
        /// time is the frame's elapsed seconds. Each 1 / FramesPerSecond of it moves one frame on,
        /// and the last frame wraps to the first.
        /// </summary>
        public void Update(float time)
        {
            float frameTime = 1f / FramesPerSecond;
            timer += time;
            while (timer >= frameTime)
            {
                timer -= frameTime;
                step = (step + 1) % frameCount;
            }
        }
    }
}
