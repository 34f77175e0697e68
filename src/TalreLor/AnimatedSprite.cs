/*
 * Draws one texture at a position using the source rectangle of whichever named frame animation is
 * current, and advances that animation on each update. The caller fills Animations, may pick one
 * by name, then calls Update with elapsed time and Draw inside an open SpriteBatch. If no name was
 * picked, the first key the dictionary enumerates becomes current on the first update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalreLor
{
    public class AnimatedSprite
    {
        public Texture2D texture;
        public Dictionary<string, FrameAnimation> Animations = new Dictionary<string, FrameAnimation>();

        private string currentAnimation = null;
        private bool b_animating = true;

        public float Speed
        {
            get { return speed; }
            // Clamped, so a zero or negative speed is stored as 0.1.
            set { speed = (float)Math.Max(value, 0.1f); }
        }

        public bool IsAnimating
        {
            get { return b_animating; }
            set { b_animating = value; }    
        }

        public FrameAnimation CurrentAnimation
        {
            get
            {
                if (!string.IsNullOrEmpty(currentAnimation))
                    return Animations[currentAnimation];

                return null;
            }
        }

        public string CurrentAnimationName
        {
            get
            {
                return currentAnimation;
            }
            set
            {
                // Unknown names are ignored, so the previous animation stays current.
                if (Animations.ContainsKey(value))
                    currentAnimation = value;
            }
        }

        public Vector2 Position = Vector2.Zero;
        private float speed = 2f;


        public AnimatedSprite(Texture2D texture)
        {
            this.texture = texture;
        }

        public void Update(float time)
        {
            if (!IsAnimating) return;

            FrameAnimation anim = CurrentAnimation;
            if(anim == null)
            {
                if(Animations.Count > 0)
                {
                    string[] keys = new string[Animations.Count];
                    Animations.Keys.CopyTo(keys, 0);
                    currentAnimation = keys[0];
                    anim = CurrentAnimation;
                }
                else
                    return;
            }
            
            anim.Update(time);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            FrameAnimation anim = CurrentAnimation;

            // Nothing is drawn until an animation is current, which only Update or the name setter
            // arranges.
            if (anim != null)
                spriteBatch.Draw(texture, Position, anim.CurrentRect, Color.White);
        }
    }
}
