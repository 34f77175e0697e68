/*
 * Turns a character's movement requests into velocity each frame and draws it as an animated
 * sprite or, without one, as a flat tinted rectangle. Update has two paths chosen by AllowGravity:
 * a gravity path driven by the Jumping, Flying, Falling and OnGround modes, and a free path that
 * sets velocity straight from the Moving direction. Callers set Mode, Moving and the flags, then
 * call Update before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
/**************************************************
*  The KCharacter class derives from TalreLorEntity
*  used to animated player characters.
**************************************************/
 
 
namespace TalreLor {
    public class KCharacter : TalreLorEntity {
        /// <summary>
        /// b_allowGravity picks the Update path; b_jump is cleared when a jump starts, while
        /// b_moveUp and b_moveDown are only stored and copied here.
        /// </summary>
        private bool b_jump = false, b_moveUp = false, b_moveDown = false, b_allowGravity = false;
 
        /// <summary>
        /// Rates are multiplied by the frame time, so they are per second; negative Y is upward,
        /// and gravity also serves as the cap on downward speed.
        /// </summary>
        private float gravity = 2000.0f, maxXSpeed = 500.0f, maxYSpeed = 300.0f, jumpVel = -800.0f, resistance = 1500.0f;
 
        private string state = "idle_right";
 
        private KDirection moving = KDirection.Stop, facing = KDirection.Right;
 
        private KMode mode = KMode.OnGround;
 
        private GraphicsDeviceManager gdm = null;
 
        /// <summary>
        /// A 1x1 white texture stretched over Bounds and tinted by nonSpriteColor when no sprite is
        /// set.
        /// </summary>
        private Texture2D nonSprite = null;
 
        private Color nonSpriteColor = Color.White;
 
        private AnimatedSprite sprite = null;
 
        public AnimatedSprite Sprite { get { return sprite; } set { sprite = value; } }
 
        public string State { get { return state; } set { state = value; } }
 
        public KMode Mode { get { return mode; } set { mode = value; } }
 
        public KDirection Facing { get { return facing; } set { facing = value; } }
 
        public KDirection Moving { get { return moving; } set { moving = value; } }
 
        public Color NonSpriteColor { get { return nonSpriteColor; } set { nonSpriteColor = value; } }
 
        public bool Jump { get { return b_jump; } set { b_jump = value; } }
 
        public bool MoveUp { get { return b_moveUp; } set { b_moveUp = value; } }
 
        public bool MoveDown { get { return b_moveDown; } set { b_moveDown = value; } }
 
        public float MaxXSpeed { get { return maxXSpeed; } set { maxXSpeed = value; } }
 
        public float MaxYSpeed { get { return maxYSpeed; } set { maxYSpeed = value; } }
 
        public bool AllowGravity { get { return b_allowGravity; } set { b_allowGravity = value; } }
 
        public float Gravity { get { return gravity; } set { gravity = value; } }
 
        public KCharacter(GraphicsDeviceManager graphics) {
            gdm = graphics;
            // Needs a created GraphicsDevice, since the texture is made on it.
            nonSprite = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            nonSprite.SetData<Color>(new Color[] { Color.White });
        }
 
        public KCharacter(GraphicsDeviceManager graphics, Vector2 pos, Vector2 dim, Vector2 vel)
            : base (pos, dim, vel){
            gdm = graphics;
            nonSprite = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            nonSprite.SetData<Color>(new Color[] { Color.White });
        }
 
        /// <summary>
        /// The Texture2D is shared with the source rather than created again, so the copy makes no
        /// new texture.
        /// </summary>
        public KCharacter(KCharacter c)
            : base(c){
            gdm = c.gdm;
            b_jump = c.b_jump;
            b_allowGravity = c.b_allowGravity;
            b_moveUp = c.b_moveUp;
            b_moveDown = c.b_moveDown;
            facing = c.facing;
            moving = c.moving; 
            state = c.state;
            mode = c.mode;
            jumpVel = c.jumpVel;
            gravity = c.gravity;
            maxXSpeed = c.maxXSpeed;
            maxYSpeed = c.maxYSpeed;
            resistance = c.resistance;
            nonSprite = c.nonSprite;
            sprite = c.sprite;
        }
 
        /// <summary>
        /// Example at time 0.016 with gravity 2000: VelY grows by 32 per frame.
        /// </summary>
        public void Update(float time) {
            if (b_allowGravity) {
                if (Mode == KMode.Falling) {
                    if (HitBottomExtents) Mode = KMode.OnGround;
                    else if (BottomHit) {
                        // Only bottom hits whose Type is "platform" end a fall; other hit types
                        // let the character keep falling.
                        int i = 0;
                        while (i < bottomHitList.Count) {
                            if (bottomHitList[i].Type == "platform") {
                                Mode = KMode.OnGround;
                                break;
                            }
                            i++;
                        }
                    }
                    // Gravity is still added below, so a grounded character ends the frame with a
                    // small downward VelY.
                    if (Mode == KMode.OnGround) VelY = 0.0f;
                }
                else if (Mode == KMode.Jumping) {
                    // Jumping lasts one frame: with jumpVel -800 the first airborne frame gives
                    // -800 + 32 = -768.
                    b_jump = false;
                    Mode = KMode.Flying;
                    VelY = jumpVel;
                }
                else if (Mode == KMode.Flying) Mode = KMode.Falling;
 
                VelY += gravity * time;
 
                // VelY is capped at 2000 with the default gravity.
                if (VelY >= gravity) VelY = gravity;
 
                if (moving == KDirection.Left) {
                    VelX = -maxXSpeed;
                }
                else if (moving == KDirection.Right) {
                    VelX = maxXSpeed;
                }
                else {
                    // With no input, speed decays toward zero: 500 minus 1500 * 0.1 leaves 350,
                    // and the clamp keeps it from crossing zero and reversing.
                    if (VelX < 0) {
                        VelX += resistance * time;
                        if (VelX >= 0) VelX = 0;
                    }
                    else if (VelX > 0) {
                        VelX -= resistance * time;
                        if (VelX <= 0) VelX = 0;
                    }
                }
 
                if (HitLeftExtents || HitRightExtents) VelX = 0;
            }
            else {
                // Left and Right set only X, Up and Down set only Y, and Stop zeroes both, so
                // moving Left keeps the last VelY.
                if (moving == KDirection.Left) VelX = -maxXSpeed;
                else if (moving == KDirection.Right) VelX = maxXSpeed;
                else if (moving == KDirection.Stop) VelX = 0;
                if (moving == KDirection.Up) VelY = -maxYSpeed;
                else if (moving == KDirection.Down) VelY = maxYSpeed;
                else if (moving == KDirection.Stop) VelY = 0;
            }
 
            if (sprite != null) {
                sprite.Update(time);
                // The sprite follows the top-left corner of Bounds after its own update.
                sprite.Position = new Vector2((float)Bounds.X, (float)Bounds.Y);
            }
        }
 
        public void Draw(SpriteBatch spriteBatch) {
            // Inactive characters are not drawn.
            if (Active) {
                if (sprite == null) spriteBatch.Draw(nonSprite, Bounds, nonSpriteColor);
                else sprite.Draw(spriteBatch);
            }
        }
    }
}
