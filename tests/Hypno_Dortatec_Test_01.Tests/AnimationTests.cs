/*
 * Checks FrameAnimation's stepping, looping, backward play and its stall at a zero rate, then how
 * AnimatedSprite chooses and advances its current animation, all without a game or graphics
 * device.
 */
using Microsoft.Xna.Framework;
using TalreLor;
using Xunit;

namespace Hypno_Dortatec_Test_01.Tests
{
    public class AnimationTests
    {
        private static FrameAnimation Row(bool backwards)
        {
            // Four 96-pixel frames from (0, 384); at 4 frames a second each frame lasts 1 / 4 =
            // 0.25 seconds.
            FrameAnimation animation = new FrameAnimation(4, 96, 96, 0, 384);
            animation.FramesPerSecond = 4;
            animation.PlayBackwards = backwards;
            return animation;
        }

        [Fact]
        public void FramesStepAtFramesPerSecondAndLoop()
        {
            FrameAnimation animation = Row(false);

            animation.Update(0.2f);
            Assert.Equal(0, animation.CurrentFrame);
            Assert.Equal(new Rectangle(0, 384, 96, 96), animation.CurrentRect);

            // The timer reaches 0.2 + 0.05 = 0.25, one whole frame time, so step becomes 1 and the
            // rectangle moves one frame width to x 96.
            animation.Update(0.05f);
            Assert.Equal(1, animation.CurrentFrame);
            Assert.Equal(new Rectangle(96, 384, 96, 96), animation.CurrentRect);

            // 0.75 seconds is three more frame times: step goes 2, 3, then (3 + 1) % 4 = 0.
            animation.Update(0.75f);
            Assert.Equal(0, animation.CurrentFrame);
        }

        [Fact]
        public void BackwardsPlaysFromTheLastFrameToTheFirst()
        {
            FrameAnimation animation = Row(true);
            int[] seen = new int[5];
            for (int i = 0; i < 5; i++)
            {
                seen[i] = animation.CurrentFrame;
                animation.Update(0.25f);
            }
            Assert.Equal(new[] { 3, 2, 1, 0, 3 }, seen);
            // A fresh backward row has step 0, so CurrentFrame is 4 - 1 - 0 = 3 and its x is 3 ×
            // 96 = 288.
            Assert.Equal(new Rectangle(288, 384, 96, 96), Row(true).CurrentRect);
        }

        [Fact]
        public void WithoutFramesPerSecondItNeverAdvances()
        {
            FrameAnimation animation = new FrameAnimation(4, 64, 64, 64, 576);
            // With FramesPerSecond at 0 the frame time is 1 / 0, positive infinity, so the while
            // loop never runs, however much time is passed.
            animation.Update(10);
            Assert.Equal(new Rectangle(64, 576, 64, 64), animation.CurrentRect);
        }

        [Fact]
        public void TheSpriteAnimatesOnlyItsCurrentAnimation()
        {
            // Expects Update to choose an animation and advance it to frame 1, an unknown name to
            // leave the current name unchanged, and IsAnimating false to hold the frame through a
            // further Update.
            AnimatedSprite sprite = new AnimatedSprite(null);
            sprite.Animations.Add("walk_right", Row(false));
            sprite.Animations.Add("walk_left", Row(false));

            // With no name set, Update picks one.
            sprite.Update(0.25f);
            string picked = sprite.CurrentAnimationName;
            Assert.NotNull(picked);
            Assert.Equal(1, sprite.CurrentAnimation.CurrentFrame);

            sprite.CurrentAnimationName = "no_such_animation";
            Assert.Equal(picked, sprite.CurrentAnimationName);

            sprite.IsAnimating = false;
            sprite.Update(0.25f);
            Assert.Equal(1, sprite.CurrentAnimation.CurrentFrame);
        }
    }
}
