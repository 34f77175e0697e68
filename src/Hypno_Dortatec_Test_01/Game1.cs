/*
 * Runs a single-screen platform level in which the player walks Dortatec, aims his eyes with the
 * mouse or the right stick, and fires from a pool of three hypnosis bolts at a dummy patrolling
 * one platform and a facepalm patrolling another. Every entity sits in one list indexed by the
 * ENT_ constants, and the same list is handed to KEntityManager, which moves the entities; the
 * collision handlers then read each entity's per-side hit lists through HasEntityHitEntity. Each
 * Update turns input into shared button flags and applies them to Dortatec, or to the dummy once
 * it is taken over. It then runs both enemies' patrol or hypnosis logic, moves everything, and
 * resolves pounding, knock-back and bolt hits. A death starts a timed shutdown, while steering the
 * controlled dummy into the door exits at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TalreLor;

namespace Hypno_Dortatec_Test_01
{
    /// <summary>
    /// Holds all level state: the entity list, current and previous input snapshots, and the flags
    /// and timers that act as the game's state machine. XNA calls the constructor, then Initialize
    /// (which loads content through base.Initialize), then Update and Draw once per frame until
    /// Exit.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Data
        /// <summary>
        /// Each constant is both a list index into characters and the ID given to that entity, so
        /// the F1 overlay prints the same numbers used here; indices 12 and 13 belong to the head
        /// boxes appended last in Initialize.
        /// </summary>
        private const int ENT_DORTATEC = 0;
        private const int ENT_EYES = 1;
        private const int ENT_FACEPALM = 2;
        private const int ENT_DUMMY = 3;
        private const int ENT_PLATFORM_01 = 4;
        private const int ENT_PLATFORM_02 = 5;
        private const int ENT_PLATFORM_03 = 6;
        private const int ENT_PLATFORM_04 = 7;
        private const int ENT_DOOR = 8;
        private const int ENT_BOLT_01 = 9;
        private const int ENT_BOLT_02 = 10;
        private const int ENT_BOLT_03 = 11;
        private const int ENT_DUMMY_HEAD = 12;
        private const int ENT_FACEPALM_HEAD = 13;

        /// <summary>
        /// Holds every entity indexed by its ENT_ constant. Entries from ENT_DORTATEC through
        /// ENT_BOLT_03 are KCharacter and are cast back to it. The two head boxes are plain
        /// TalreLorEntity and must never be cast.
        /// </summary>
        List<TalreLorEntity> characters = new List<TalreLorEntity>();
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        PrimitiveBatch primitiveBatch;
        /// <summary>
        /// Each device keeps this frame's and last frame's state; Update copies new into old at its
        /// very end, so a press is detected by comparing the two, as the F1, Y, W and mouse-button
        /// checks do.
        /// </summary>
        KeyboardState newKeyState, oldKeyState;
        MouseState newMouseState, oldMouseState;
        GamePadState newGamePadState, oldGamePadState;
        Texture2D stubTexture;
        Texture2D dummyTexture, facepalmTexture, DortatecTexture, EyesTexture;
        private Rectangle viewportRect;
        /// <summary>
        /// Constructed at the end of Initialize from the finished list, so every entity, head boxes
        /// included, must be added before this is created.
        /// </summary>
        private KEntityManager entityManager;
        /// <summary>
        /// Toggled by F1 on the keyboard or Y on the pad; when true, Draw prints the aim angle and
        /// both hit-list strings.
        /// </summary>
        bool b_showInfo = false;
        SpriteFont gamefont;
        /// <summary>
        /// Aim direction in degrees, 0 pointing right along the screen and growing
        /// counterclockwise, kept within 0-360 by the input methods. It starts at 0, so Dortatec
        /// first aims straight right and faces right.
        /// </summary>
        double eye_angle = 0;
        /// <summary>
        /// The button flags below are written each frame by ProcessJoesInput or
        /// ProcessJoesInputXBox360 and read by HandleJoesStateChanges, or by HandleDummyAI while
        /// the dummy is controlled.
        /// </summary>
        bool b_fireBolt = false;
        /// <summary>
        /// Aim band 1-5 on the facing side, 1 highest and 5 lowest with 3 level. FireBolt reads the
        /// value left from the previous frame, because HandleJoesStateChanges fires before it
        /// recomputes the band.
        /// </summary>
        int eye_angle_index = 3;
        bool b_jumpButton = false;
        bool b_walkLeftButton = false;
        bool b_walkRightButton = false;
        /// <summary>
        /// While set, the dummy cannot pound Dortatec and stands still until dummy_hypnotized_time
        /// passes max_dummy_hypnotized_time, 5 seconds, unless it is taken over first.
        /// </summary>
        bool b_dummy_hypnotized = false;
        float dummy_hypnotized_time = 0;
        float max_dummy_hypnotized_time = 5;
        /// <summary>
        /// Same pattern for the facepalm with a 3-second limit; while set, the facepalm neither
        /// charges nor knocks Dortatec back.
        /// </summary>
        bool b_facepalm_hypnotized = false;
        float facepalm_hypnotized_time = 0;
        float max_facepalm_hypnotized_time = 3;
        /// <summary>
        /// Debug text rebuilt by UpdateHitListStrings only while gameplay runs; both stay null
        /// until the first such frame.
        /// </summary>
        string JoesHitLists;
        string DummyHitLists;
        /// <summary>
        /// Set when the dummy's pound reaches its striking frame; Update then skips
        /// HandleJoesStateChanges so input can no longer replace the squash animation.
        /// </summary>
        bool b_startJoesDeath = false;
        /// <summary>
        /// Set by either death path: the squash in ProcessDortatecAndDummyCollisions or the throw
        /// into the left edge in HandleDortatecFacepalmCollision.
        /// </summary>
        bool b_dortatecDead = false;
        float dortatecDead_time = 0;
        /// <summary>
        /// Seconds between Dortatec's death and the start of the end-game countdown.
        /// </summary>
        float max_dortatecDead_time = 2;
        /// <summary>
        /// Once set, endGame_time accumulates and Update calls Exit after max_endGame_time, so a
        /// death ends the program a little over five seconds after it happens.
        /// </summary>
        bool b_endGame = false;
        float endGame_time = 0;
        float max_endGame_time = 3;
        /// <summary>
        /// Once set, Dortatec's input steers the dummy and the dummy's hypnosis timer stops. Nothing in
        /// this file clears it.
        /// </summary>
        bool b_dummy_controlled = false;
        /// <summary>
        /// Once set, this latches and stays true until the game ends, so the knock-back keeps
        /// pushing Dortatec left even after contact is lost.
        /// </summary>
        bool b_facepalm_hit = false;
        /// <summary>
        /// Re-arm flags for the pad's jump and fire inputs. A press counts only while its flag is
        /// true, and the flag becomes true again only after the trigger and its paired button are
        /// both released, so starting false means an input held at startup must be let go first.
        /// </summary>
        bool allowLeftTriggerPress = false;
        bool allowRightTriggerPress = false;

        #endregion

        #region Initialization
        /// <summary>
        /// Asks for a 1280x720 back buffer; Initialize reads the viewport the device actually got,
        /// and all layout is computed from that.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            // The sprite sheet and font paths in LoadContent are resolved under this folder.
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // In XNA, base.Initialize calls LoadContent, so the textures passed to AnimatedSprite
            // by the Create methods are loaded before those methods run; moving this call below
            // them would hand them null textures.
            base.Initialize();

            // Every entity receives this rectangle as its Extents, and the platform and spawn
            // coordinates below are all derived from its width and height.
            viewportRect = new Rectangle(0, 0,
                                         graphics.GraphicsDevice.Viewport.Width,
                                         graphics.GraphicsDevice.Viewport.Height);

            // Creation order must match the ENT_ constants: Dortatec 0, eyes 1, facepalm 2, dummy 3,
            // platforms 4-7, door 8, bolts 9-11. The eyes and bolts also read characters[ENT_DORTATEC],
            // so Dortatec must be created first.
            CreateDortatec();
            CreateJoesEyes();
            CreateFacepalm();
            CreateDummy();
            CreatePlatforms();
            CreateDoor();
            CreateHypnosisBolts();

            //dummy's head.
            TalreLorEntity ghead = new TalreLorEntity();
            ghead.Dimensions = new Vector2(16, 16);
            ghead.ID = ENT_DUMMY_HEAD;
            ghead.Active = true;
            ghead.IsBlocking = false;
            ghead.Extents = viewportRect;
            // Appended after the bolts so the dummy's head lands at index 12 and the fist at 13,
            // matching ENT_DUMMY_HEAD and ENT_FACEPALM_HEAD.
            characters.Add(ghead);

            //facepalm's fist.
            TalreLorEntity fist = new TalreLorEntity();
            fist.Dimensions = new Vector2(64, 32);
            fist.ID = ENT_FACEPALM_HEAD;
            fist.Active = true;
            fist.IsBlocking = false;
            fist.Extents = viewportRect;
            characters.Add(fist);

            entityManager = new KEntityManager(characters);
        }

        /// <summary>
        /// Places a non-blocking 160x160 box in the top-right corner; on a 1280-wide screen it
        /// spans x 1120-1280 and y 0-160. Within this file only HandleDummyAI tests contact with
        /// it, and only for a controlled dummy.
        /// </summary>
        private void CreateDoor()
        {
            KCharacter exitDoor = new KCharacter(graphics,
                                    new Vector2(viewportRect.Width - 160, 0),
                                    new Vector2(160, 160),
                                    Vector2.Zero);
            exitDoor.Active = true;
            exitDoor.IsBlocking = false;
            exitDoor.Extents = viewportRect;
            exitDoor.ID = ENT_DOOR;
            exitDoor.NonSpriteColor = Color.DarkRed;
            exitDoor.Type = "gate";
            characters.Add(exitDoor);
        }

        /// <summary>
        /// Builds four blocking 32-pixel-thick ledges from the viewport size. On 1280x720: platform
        /// 1 at (0, 592), 640 wide; platform 2 at about (892, 464), about 388 wide; platform 3 at
        /// (128, 312), 640 wide; platform 4 at (640, 160), 640 wide. Platform 3 is the dummy's
        /// patrol range and platform 4 the facepalm's.
        /// </summary>
        private void CreatePlatforms()
        {
            KCharacter platform01 = new KCharacter(graphics,
                                    new Vector2(0, viewportRect.Height - (8*16)),
                                    new Vector2(viewportRect.Width/2, 32),
                                    Vector2.Zero);
            platform01.Active = true;
            platform01.IsBlocking = true;
            platform01.Extents = viewportRect;
            platform01.ID = ENT_PLATFORM_01;
            platform01.Type = "platform";
            platform01.NonSpriteColor = Color.DarkGoldenrod;
            characters.Add(platform01);

            // Dividing by 3.3f gives a fractional width, about 387.88 for a 1280 screen, so this
            // ledge's left edge is about 892.12 and its right edge reaches the screen edge.
            KCharacter platform02 = new KCharacter(graphics,
                                    new Vector2(viewportRect.Width - (viewportRect.Width/3.3f), viewportRect.Height - (16 * 16)),
                                    new Vector2(viewportRect.Width / 3.3f, 32),
                                    Vector2.Zero);
            platform02.Active = true;
            platform02.IsBlocking = true;
            platform02.Extents = viewportRect;
            platform02.ID = ENT_PLATFORM_02;
            platform02.Type = "platform";
            platform02.NonSpriteColor = Color.DarkGoldenrod;
            characters.Add(platform02);

            KCharacter platform03 = new KCharacter(graphics,
                                    new Vector2(128, viewportRect.Height - (16 * 25.5f)),
                                    new Vector2(viewportRect.Width / 2, 32),
                                    Vector2.Zero);
            platform03.Active = true;
            platform03.IsBlocking = true;
            platform03.Extents = viewportRect;
            platform03.ID = ENT_PLATFORM_03;
            platform03.Type = "platform";
            platform03.NonSpriteColor = Color.DarkGoldenrod;
            characters.Add(platform03);

            // The facepalm patrols this platform. When Dortatec stands on it, the facepalm charges.
            KCharacter platform04 = new KCharacter(graphics,
                                    new Vector2((viewportRect.Width - (viewportRect.Width/2f)), viewportRect.Height - (16 * 35)),
                                    new Vector2(viewportRect.Width/2f, 32),
                                    Vector2.Zero);
            platform04.Active = true;
            platform04.IsBlocking = true;
            platform04.Extents = viewportRect;
            platform04.ID = ENT_PLATFORM_04;
            platform04.Type = "platform";
            platform04.NonSpriteColor = Color.DarkGoldenrod;
            characters.Add(platform04);
        }

        /// <summary>
        /// Creates the dummy as a 96x96 gravity character with x speed capped at 100. On a 720-high
        /// screen its top-left is (128, 216), so its bottom meets platform 3's top at 312 and its
        /// left edge matches the platform's left edge, one of the patrol turning points. It starts
        /// walking right with ten named animations registered.
        /// </summary>
        private void CreateDummy()
        {
            KCharacter Dummy = new KCharacter(graphics,
                                    new Vector2(16 * 8, viewportRect.Height - (16 * 31.5f)),
                                    new Vector2(96, 96),
                                    Vector2.Zero);
            Dummy.ID = ENT_DUMMY;
            Dummy.Active = true;
            Dummy.IsBlocking = false;
            Dummy.Extents = viewportRect;
            Dummy.AllowGravity = true;
            Dummy.NonSpriteColor = Color.Blue;
            Dummy.MaxXSpeed = 100;
            Dummy.Sprite = new AnimatedSprite(dummyTexture);
            // Each animation name gets its own 96-pixel step in the last argument; the two
            // one-frame jump poses share the row at 768 and differ only in the x argument, 0 or
            // 96.
            FrameAnimation newAnimation = new FrameAnimation(4, 96, 96, 0, 0);
            newAnimation.FramesPerSecond = 4;
            Dummy.Sprite.Animations.Add("walk_right", newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 96);
            newAnimation.FramesPerSecond = 4;
            Dummy.Sprite.Animations.Add("walk_left", newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 192);
            newAnimation.FramesPerSecond = 4;
            Dummy.Sprite.Animations.Add("hypnotized_facing_right", newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 288);
            newAnimation.FramesPerSecond = 4;
            Dummy.Sprite.Animations.Add("hypnotized_facing_left", newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 384);
            // The pound animations run at 8 frames per second, twice the walking rate, and
            // ProcessDortatecAndDummyCollisions waits for their frame index 3.
            newAnimation.FramesPerSecond = 8;
            Dummy.Sprite.Animations.Add("pound_dortatec_right" , newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 480);
            newAnimation.FramesPerSecond = 8;
            Dummy.Sprite.Animations.Add("pound_dortatec_left", newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 576);
            newAnimation.FramesPerSecond = 8;
            Dummy.Sprite.Animations.Add("hypnotized_walking_right" , newAnimation);
            newAnimation = new FrameAnimation(4, 96, 96, 0, 672);
            newAnimation.FramesPerSecond = 8;
            Dummy.Sprite.Animations.Add("hypnotized_walking_left" , newAnimation);
            newAnimation = new FrameAnimation(1, 96, 96, 0, 768);
            newAnimation.FramesPerSecond = 8;
            Dummy.Sprite.Animations.Add("hypnotized_jumping_right" , newAnimation);
            newAnimation = new FrameAnimation(1, 96, 96, 96, 768);
            newAnimation.FramesPerSecond = 8;
            Dummy.Sprite.Animations.Add("hypnotized_jumping_left" , newAnimation);
            Dummy.Sprite.CurrentAnimationName = "walk_right";
            Dummy.Sprite.IsAnimating = true;
            Dummy.State = "walk_right";
            Dummy.Moving = KDirection.Right;
            characters.Add(Dummy);

            // The hypnosis state is reset together with creation so a newly built dummy always
            // starts unhypnotized with a 5-second limit.
            b_dummy_hypnotized = false;
            dummy_hypnotized_time = 0;
            max_dummy_hypnotized_time = 5;
        }

        /// <summary>
        /// Creates the facepalm as a 128x128 gravity character capped at x speed 150. On 1280x720
        /// its top-left is (1136, 32), so its bottom meets platform 4's top at 160; it starts
        /// facing and walking left. It returns the character, while Initialize reads it back
        /// through characters[ENT_FACEPALM].
        /// </summary>
        private KCharacter CreateFacepalm()
        {
            KCharacter Facepalm = new KCharacter(graphics,
                                    new Vector2(viewportRect.Width - (16 * 9), viewportRect.Height - (16 * 35) - (16 * 8)),
                                    new Vector2(128, 128),
                                    Vector2.Zero);
            Facepalm.ID = ENT_FACEPALM;
            Facepalm.Active = true;
            Facepalm.IsBlocking = false;
            Facepalm.Extents = viewportRect;
            Facepalm.AllowGravity = true;
            Facepalm.NonSpriteColor = Color.Pink;
            Facepalm.Facing = KDirection.Left;
            Facepalm.MaxXSpeed = 150;
            Facepalm.Sprite = new AnimatedSprite(facepalmTexture);
            FrameAnimation newAnimation = new FrameAnimation(4, 128, 128, 0, 0);
            newAnimation.FramesPerSecond = 4;
            Facepalm.Sprite.Animations.Add("walk_right", newAnimation);
            newAnimation = new FrameAnimation(4, 128, 128, 0, 128);
            newAnimation.FramesPerSecond = 4;
            Facepalm.Sprite.Animations.Add("walk_left", newAnimation);
            newAnimation = new FrameAnimation(4, 128, 128, 0, 256);
            newAnimation.FramesPerSecond = 4;
            Facepalm.Sprite.Animations.Add("hypnotized_facing_right", newAnimation);
            newAnimation = new FrameAnimation(4, 128, 128, 0, 384);
            newAnimation.FramesPerSecond = 4;
            Facepalm.Sprite.Animations.Add("hypnotized_facing_left", newAnimation);
            // The one-frame fist poses are what HandleDortatecFacepalmCollision switches to when
            // the facepalm charges.
            newAnimation = new FrameAnimation(1, 128, 128, 0, 512);
            newAnimation.FramesPerSecond = 4;
            Facepalm.Sprite.Animations.Add("fist_right", newAnimation);
            newAnimation = new FrameAnimation(1, 128, 128, 128, 512);
            newAnimation.FramesPerSecond = 4;
            Facepalm.Sprite.Animations.Add("fist_left", newAnimation);
            Facepalm.Sprite.CurrentAnimationName = "walk_left";
            Facepalm.State = "walk_left";
            Facepalm.Moving = KDirection.Left;
            characters.Add(Facepalm);

            // Reset alongside creation so a new facepalm starts unhypnotized with a 3-second
            // limit.
            b_facepalm_hypnotized = false;
            facepalm_hypnotized_time = 0;
            max_facepalm_hypnotized_time = 3;

            return Facepalm;
        }

        /// <summary>
        /// Creates a fixed pool of three 4x4 bolts, inactive and without gravity, that FireBolt
        /// reuses. FireBolt overwrites each bolt's Position and Velocity when it launches it, so
        /// the spawn point given here matters only until the first shot.
        /// </summary>
        private void CreateHypnosisBolts()
        {
            //create 3 hypnosis bolts
            KCharacter hypnoBolt1 = new KCharacter(graphics, new Vector2(characters[ENT_DORTATEC].Bounds.Left, characters[ENT_DORTATEC].Bounds.Bottom - 96),
                                                   new Vector2(4,4), Vector2.Zero);
            hypnoBolt1.Active = false;
            hypnoBolt1.IsBlocking = false;
            hypnoBolt1.Extents = viewportRect;
            hypnoBolt1.ID = ENT_BOLT_01;
            hypnoBolt1.AllowGravity = false;
            hypnoBolt1.Type = "entity";
            hypnoBolt1.NonSpriteColor = Color.Orange;
            characters.Add(hypnoBolt1);
            KCharacter hypnoBolt2 = new KCharacter(graphics, new Vector2(characters[ENT_DORTATEC].Bounds.Left, characters[ENT_DORTATEC].Bounds.Bottom - 96),
                                                   new Vector2(4, 4), Vector2.Zero);
            hypnoBolt2.Active = false;
            hypnoBolt2.IsBlocking = false;
            hypnoBolt2.Extents = viewportRect;
            hypnoBolt2.ID = ENT_BOLT_02;
            hypnoBolt2.AllowGravity = false;
            hypnoBolt2.Type = "entity";
            hypnoBolt2.NonSpriteColor = Color.Orange;
            characters.Add(hypnoBolt2);
            KCharacter hypnoBolt3 = new KCharacter(graphics, new Vector2(characters[ENT_DORTATEC].Bounds.Left, characters[ENT_DORTATEC].Bounds.Bottom - 96),
                                                   new Vector2(4, 4), Vector2.Zero);
            hypnoBolt3.Active = false;
            hypnoBolt3.IsBlocking = false;
            hypnoBolt3.Extents = viewportRect;
            hypnoBolt3.ID = ENT_BOLT_03;
            hypnoBolt3.AllowGravity = false;
            hypnoBolt3.Type = "entity";
            hypnoBolt3.NonSpriteColor = Color.Orange;
            characters.Add(hypnoBolt3);
        }

        /// <summary>
        /// The eyes are a separate 64x64 overlay, without gravity, that is repositioned over Dortatec
        /// every frame. Their sprite picks one of five aim angles per side.
        /// </summary>
        private void CreateJoesEyes()
        {
            //create dortatec's eyes character...
            KCharacter joesEyes = new KCharacter(graphics,
                                    new Vector2(characters[ENT_DORTATEC].Bounds.Left, characters[ENT_DORTATEC].Bounds.Bottom - 64),
                                    new Vector2(64, 64),
                                    Vector2.Zero);
            joesEyes.Active = true;
            joesEyes.IsBlocking = false;
            joesEyes.Extents = viewportRect; 
            joesEyes.ID = ENT_EYES;
            joesEyes.AllowGravity = false;
            joesEyes.Type = "non_entity";
            // The colour keeps Green's channels but sets alpha to 0.5, so the overlay's plain
            // colour is half transparent.
            Vector4 v = Color.Green.ToVector4();
            v.W = 0.5f;
            Color c = new Color(v);
            joesEyes.NonSpriteColor = c;

            joesEyes.Sprite = new AnimatedSprite(EyesTexture);
            // Left-facing frames sit at x 0 and right-facing ones at x 64. The idle set covers y
            // 0-256 and the walk set y 320-576, one 64-pixel row per aim band 01-05, and
            // HandleJoesStateChanges chooses among them by band index.
            FrameAnimation newAnimation = new FrameAnimation(1, 64, 64, 0, 0);
            joesEyes.Sprite.Animations.Add("eye_idle_left_01", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 0);
            joesEyes.Sprite.Animations.Add("eye_idle_right_01", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 64);
            joesEyes.Sprite.Animations.Add("eye_idle_left_02", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 64);
            joesEyes.Sprite.Animations.Add("eye_idle_right_02", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 128);
            joesEyes.Sprite.Animations.Add("eye_idle_left_03", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 128);
            joesEyes.Sprite.Animations.Add("eye_idle_right_03", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 192);
            joesEyes.Sprite.Animations.Add("eye_idle_left_04", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 192);
            joesEyes.Sprite.Animations.Add("eye_idle_right_04", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 256);
            joesEyes.Sprite.Animations.Add("eye_idle_left_05", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 256);
            joesEyes.Sprite.Animations.Add("eye_idle_right_05", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 320);
            joesEyes.Sprite.Animations.Add("eye_walk_left_01", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 320);
            joesEyes.Sprite.Animations.Add("eye_walk_right_01", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 384);
            joesEyes.Sprite.Animations.Add("eye_walk_left_02", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 384);
            joesEyes.Sprite.Animations.Add("eye_walk_right_02", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 448);
            joesEyes.Sprite.Animations.Add("eye_walk_left_03", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 448);
            joesEyes.Sprite.Animations.Add("eye_walk_right_03", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 512);
            joesEyes.Sprite.Animations.Add("eye_walk_left_04", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 512);
            joesEyes.Sprite.Animations.Add("eye_walk_right_04", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 0, 576);
            joesEyes.Sprite.Animations.Add("eye_walk_left_05", newAnimation);
            newAnimation = new FrameAnimation(1, 64, 64, 64, 576);
            joesEyes.Sprite.Animations.Add("eye_walk_right_05", newAnimation);
            // Every eye animation is a single frame chosen directly from the aim, so nothing here
            // needs to cycle.
            joesEyes.Sprite.IsAnimating = false;
            characters.Add(joesEyes);
            //...joes eyes character
        }

        /// <summary>
        /// Creates Dortatec as a 48x48 gravity character whose top-left is (640, 672) on 1280x720,
        /// so he starts centred on the bottom edge facing right. Idle and jump poses are single
        /// frames along the top row, and walking uses four frames per direction.
        /// </summary>
        private void CreateDortatec()
        {
            KCharacter Dortatec = new KCharacter(graphics,
                                    new Vector2(viewportRect.Width/2, viewportRect.Height - (16*3)),
                                    new Vector2(48, 48),
                                    Vector2.Zero);
            Dortatec.Active = true;
            Dortatec.IsBlocking = false;
            Dortatec.Extents = viewportRect;
            Dortatec.ID = ENT_DORTATEC;
            Dortatec.AllowGravity = true;
            Dortatec.NonSpriteColor = Color.Green;
            Dortatec.Sprite = new AnimatedSprite(DortatecTexture);
            FrameAnimation newAnimation = new FrameAnimation(1, 48, 48, 0, 0);
            newAnimation.FramesPerSecond = 4;
            Dortatec.Sprite.Animations.Add("idle_right", newAnimation);
            newAnimation = new FrameAnimation(1, 48, 48, 48, 0);
            newAnimation.FramesPerSecond = 4;
            Dortatec.Sprite.Animations.Add("idle_left", newAnimation);
            newAnimation = new FrameAnimation(1, 48, 48, 96, 0);
            newAnimation.FramesPerSecond = 4;
            Dortatec.Sprite.Animations.Add("jump_right", newAnimation);
            newAnimation = new FrameAnimation(1, 48, 48, 144, 0);
            newAnimation.FramesPerSecond = 4;
            Dortatec.Sprite.Animations.Add("jump_left", newAnimation);
            newAnimation = new FrameAnimation(4, 48, 48, 0, 48);
            newAnimation.FramesPerSecond = 8;
            Dortatec.Sprite.Animations.Add("walk_right", newAnimation);
            newAnimation = new FrameAnimation(4, 48, 48, 0, 96);
            newAnimation.FramesPerSecond = 8;
            Dortatec.Sprite.Animations.Add("walk_left", newAnimation);
            // The backward-walk animations reuse the forward rows played in reverse, so moving
            // against the facing direction looks like stepping backwards: walk_left_face_right is
            // the walk_right row reversed.
            newAnimation = new FrameAnimation(4, 48, 48, 0, 48);
            newAnimation.FramesPerSecond = 8;
            newAnimation.PlayBackwards = true;
            Dortatec.Sprite.Animations.Add("walk_left_face_right", newAnimation);
            newAnimation = new FrameAnimation(4, 48, 48, 0, 96);
            newAnimation.FramesPerSecond = 8;
            newAnimation.PlayBackwards = true;
            Dortatec.Sprite.Animations.Add("walk_right_face_left", newAnimation);
            // The squash uses two frames, so the death check in ProcessDortatecAndDummyCollisions waits
            // for CurrentFrame >= 1.
            newAnimation = new FrameAnimation(2, 48, 48, 0, 144);
            newAnimation.FramesPerSecond = 8;
            Dortatec.Sprite.Animations.Add("dortatec_squashed_right", newAnimation);
            newAnimation = new FrameAnimation(2, 48, 48, 96, 144);
            newAnimation.FramesPerSecond = 8;
            Dortatec.Sprite.Animations.Add("dortatec_squashed_left", newAnimation);
            Dortatec.Sprite.CurrentAnimationName = "idle_right";
            Dortatec.Facing = KDirection.Right;
            Dortatec.State = "idle_right";
            characters.Add(Dortatec);
        }

        /// <summary>
        /// Runs from inside base.Initialize, before any entity exists. The 1x1 white texture is
        /// filled in code rather than loaded, while the four sprite sheets and the font come from
        /// the content pipeline, where a missing asset makes Content.Load throw.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            primitiveBatch = new PrimitiveBatch(GraphicsDevice);
            stubTexture = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            stubTexture.SetData(new Color[] { Color.White });

            dummyTexture = Content.Load<Texture2D>(@"Sprites/DummyWalk");
            facepalmTexture = Content.Load<Texture2D>(@"Sprites/FacepalmWalk");
            DortatecTexture = Content.Load<Texture2D>(@"Sprites/HypnoWalk");
            EyesTexture = Content.Load<Texture2D>(@"Sprites/JoesEyes");

            gamefont = Content.Load<SpriteFont>(@"Arial");
        }

        protected override void UnloadContent()
        {
        }
        #endregion


        #region Update and Render
        protected override void Update(GameTime gameTime)
        {
            // Seconds since the previous frame, for example about 0.0167 at 60 frames per second;
            // every timer and every Update and move call uses this value.
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The death timer runs even though gameplay updates below stop once b_dortatecDead is set.
            // Once it passes 2 s, the end-game countdown starts.
            if (b_dortatecDead)
            {
                dortatecDead_time += time;
                if (dortatecDead_time > max_dortatecDead_time)
                    b_endGame = true;
            }

            // The end-game timer starts on the same frame the death timer passes its limit, so the
            // two limits add up.
            if (b_endGame)
            {
                endGame_time += time;
                if (endGame_time > max_endGame_time)
                    this.Exit();
            }

            //Allows the game to exit

            newGamePadState = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.Circular);
            if (!newGamePadState.IsConnected)
            {
                newMouseState = Mouse.GetState();
                newKeyState = Keyboard.GetState();
                if (newKeyState.IsKeyDown(Keys.Escape))
                    this.Exit();
            }
            else
            {
                if (newGamePadState.Buttons.Back == ButtonState.Pressed)
                    this.Exit();
            }


            KCharacter Dortatec = (KCharacter)characters[ENT_DORTATEC];
            KCharacter Eyes = (KCharacter)characters[ENT_EYES];
            KCharacter Facepalm = (KCharacter)characters[ENT_FACEPALM];
            KCharacter Dummy = (KCharacter)characters[ENT_DUMMY];
            
            // Gameplay stops once Dortatec is dead or the game is ending. Only collision checks and
            // bounds clamping below keep running.
            if (!b_endGame && !b_dortatecDead)
            {
                if (!newGamePadState.IsConnected)
                {
                    // F1 toggles only on the frame it goes down, because the old state must show
                    // it released.
                    if (newKeyState.IsKeyDown(Keys.F1) && oldKeyState.IsKeyUp(Keys.F1))
                        b_showInfo = !b_showInfo;          
                    ProcessJoesInput();
                }
                else
                {
                    // Y toggles the overlay the same way, detected against oldGamePadState.
                    if (newGamePadState.Buttons.Y == ButtonState.Pressed && oldGamePadState.Buttons.Y == ButtonState.Released)
                        b_showInfo = !b_showInfo;

                    ProcessJoesInputXBox360();
                }
               
                // Dortatec is updated before his state handling so that Mode and hit lists reflect this
                // frame's movement.
                Dortatec.Update(time);

                // Once the squash has begun, Dortatec's input and animation changes are frozen so the
                // death animation plays through.
                if (!b_startJoesDeath)
                {
                    HandleJoesStateChanges(Dortatec, Eyes);
                }

                // The eyes are updated after HandleJoesStateChanges has placed them and picked
                // their frame.
                Eyes.Update(time);

                Facepalm.Update(time);
                // Each enemy's logic runs right after its own Update and before MoveEntities, so
                // the Moving values and head-box positions it sets are in place for this frame's
                // move.
                HandleFacePalmAI(time);

                Dummy.Update(time);
                HandleDummyAI(time);

                // ClearCollisionInfo comes right before MoveEntities. Once gameplay stops, neither
                // runs, so the handlers below keep reading whatever the last move left in the hit
                // lists.
                entityManager.ClearCollisionInfo();
                entityManager.MoveEntities(time);

                // Rebuilt only while gameplay runs, so after a death the overlay shows the last
                // frame before it.
                UpdateHitListStrings(Dortatec, Dummy);
            }

            // These run every frame, even after death, so a pound already under way can carry on
            // into the squash and reach b_dortatecDead.
            ProcessDortatecAndDummyCollisions(Dortatec, Eyes, Dummy);
            HandleDortatecFacepalmCollision();

            ProcessHypnosisBoltsCollisions(Dortatec, Facepalm, Dummy);

            // Only Dortatec and the two enemies are clamped. The bolts are meant to leave the screen so
            // they can be deactivated at its edges.
            entityManager.KeepEntityInBounds(ENT_DORTATEC);
            entityManager.KeepEntityInBounds(ENT_FACEPALM);
            entityManager.KeepEntityInBounds(ENT_DUMMY);

            // Saving the states last makes them next frame's baseline; reading input after this
            // point would break the single-press checks on F1, Y, W and the mouse button.
            oldKeyState = newKeyState;
            oldMouseState = newMouseState;
            oldGamePadState = newGamePadState;
            base.Update(gameTime);
        }


        /// <summary>
        /// An unhypnotized dummy pounds Dortatec only when both stand on the ground facing each other.
        /// If Dortatec touches it while airborne, it just keeps walking.
        /// </summary>
        private void ProcessDortatecAndDummyCollisions(KCharacter Dortatec, KCharacter Eyes, KCharacter Dummy)
        {
            // Contact with the dummy is tested by HasEntityHitEntity, so both entities must list
            // each other in some side hit list; the side-specific checks below then decide whether
            // the dummy is facing him.
            if (!b_dummy_hypnotized && HasEntityHitEntity(ENT_DORTATEC, ENT_DUMMY) && Dortatec.Mode == KMode.OnGround)
            {
                if (Dummy.Facing == KDirection.Right)
                {
                    // Both sides of the contact must agree. Dortatec is hit on his left and the dummy
                    // on its right, which means the dummy faces Dortatec.
                    if (Dortatec.leftHitList.Contains(Dummy) && Dummy.rightHitList.Contains(Dortatec))
                    {
                        Dummy.Sprite.CurrentAnimationName = "pound_dortatec_right";
                        Dortatec.Moving = KDirection.Stop;
                        Dummy.Moving = KDirection.Stop;
                    }
                }
                else if (Dummy.Facing == KDirection.Left)
                {
                    if (Dortatec.rightHitList.Contains(Dummy) && Dummy.leftHitList.Contains(Dortatec))
                    {
                        Dummy.Sprite.CurrentAnimationName = "pound_dortatec_left";
                        Dortatec.Moving = KDirection.Stop;
                        Dummy.Moving = KDirection.Stop;
                    }
                }


                // The pound kills on its fourth frame (index 3). Dortatec is then squashed, and he is
                // marked dead once the squash reaches its second frame.
                if (Dummy.Sprite.CurrentAnimationName == "pound_dortatec_left" && Dummy.Sprite.CurrentAnimation.CurrentFrame >= 3)
                {
                    // Stopping the dummy's animation holds it on the striking frame, and
                    // b_startJoesDeath keeps HandleJoesStateChanges from overwriting the squash
                    // chosen next.
                    b_startJoesDeath = true;
                    Dummy.Sprite.IsAnimating = false;
                    Dortatec.Sprite.CurrentAnimationName = "dortatec_squashed_right";
                    // Moves the eyes down, 28 pixels above Dortatec's bottom instead of 70, to sit on
                    // the flattened sprite.
                    Eyes.Position = new Vector2(Dortatec.Bounds.Right - 68, Dortatec.Bounds.Bottom - 28);
                    if (Dortatec.Sprite.CurrentAnimation.CurrentFrame >= 1)
                    {
                        Dortatec.Sprite.IsAnimating = false;
                        b_dortatecDead = true;
                    }
                }
                else if (Dummy.Sprite.CurrentAnimationName == "pound_dortatec_right" && Dummy.Sprite.CurrentAnimation.CurrentFrame >= 3)
                {
                    b_startJoesDeath = true;
                    Dummy.Sprite.IsAnimating = false;
                    Dortatec.Sprite.CurrentAnimationName = "dortatec_squashed_left";
                    Eyes.Position = new Vector2(Dortatec.Bounds.Left + 4, Dortatec.Bounds.Bottom - 28);
                    if (Dortatec.Sprite.CurrentAnimation.CurrentFrame >= 1)
                    {
                        Dortatec.Sprite.IsAnimating = false;
                        b_dortatecDead = true;
                    }
                }
            }
            else if(!b_dummy_hypnotized && HasEntityHitEntity(ENT_DORTATEC, ENT_DUMMY) &&!(Dortatec.Mode == KMode.OnGround))
            {
                // An airborne Dortatec does not stop the dummy: it resumes moving the way it faces
                // with its walk animation, which also replaces a pound animation set before he
                // left the ground.
                Dummy.Moving = Dummy.Facing;
                if(Dummy.Facing == KDirection.Left)
                    Dummy.Sprite.CurrentAnimationName = "walk_left";
                else if(Dummy.Facing == KDirection.Right)
                    Dummy.Sprite.CurrentAnimationName = "walk_right";
            }
        }

        /// <summary>
        /// A hypnotized facepalm is harmless. Dortatec landing on platform 4 makes it charge left at
        /// speed 1500. Once it touches Dortatec, he is thrown left and dies on hitting the left edge of
        /// the screen.
        /// </summary>
        private void HandleDortatecFacepalmCollision()
        {
            // Fetches the facepalm, Dortatec and his eyes by index; all three are KCharacter.
            KCharacter fp = (KCharacter)characters[ENT_FACEPALM];
            KCharacter j = (KCharacter)characters[ENT_DORTATEC];
            KCharacter jEyes = (KCharacter)characters[ENT_EYES];

            if(b_facepalm_hypnotized)
                return;

            // Standing on platform 4 means Dortatec's bottom hit list holds it. The charge
            // settings are applied every such frame, so they override a turn-around made by
            // HandleFacePalmAI earlier in the same Update. MaxXSpeed stays 1500 afterwards, since
            // nothing in this file sets it back to 150.
            if (j.bottomHitList.Contains(characters[ENT_PLATFORM_04]))
            {
                fp.Facing = KDirection.Left;
                fp.Moving = KDirection.Left;
                fp.Sprite.CurrentAnimationName = "fist_left";
                fp.MaxXSpeed = 1500;
            }

            if (!b_facepalm_hit)
                b_facepalm_hit = (!b_facepalm_hypnotized && HasEntityHitEntity(ENT_DORTATEC, ENT_FACEPALM));

            if (b_facepalm_hit)
            {
                // The throw applies only while the facepalm faces left; if it faces right when
                // contact latches, Dortatec is not pushed, though the latch stays set.
                if (fp.Facing == KDirection.Left)
                {
                    j.Moving = KDirection.Left;
                    // Dortatec is pushed left at 2000, faster than the charge, so he separates from the
                    // fist.
                    j.MaxXSpeed = 2000;
                    // Death from the throw depends only on reaching the left extent. Making
                    // Dortatec inactive also makes every later HasEntityHitEntity call with him as
                    // first argument return false.
                    if (j.HitLeftExtents)
                    {
                        b_dortatecDead = true;
                        j.Active = false;
                        jEyes.Active = false;
                    }
                }
            }
        }

        /// <summary>
        /// A bolt hypnotizes an enemy only when it touches the head box and Dortatec faces the enemy. A
        /// bolt that touches the body, or is fired from behind, passes through. Any platform or
        /// screen edge removes the bolt.
        /// </summary>
        private void ProcessHypnosisBoltsCollisions(KCharacter Dortatec, KCharacter FacePalm, KCharacter Dummy)
        {
            // The three bolts are reached as ENT_BOLT_01 + i, list indices 9 to 11; an inactive
            // bolt is skipped entirely.
            for (int i = 0; i < 3; i++ )
            {
                if (characters[ENT_BOLT_01 + i].Active)
                {
                    if (!b_dummy_hypnotized)
                    {
                        // The body test must pass before the head test, so a bolt has to touch the
                        // dummy's body and its head box in the same frame to hypnotize it.
                        if (HasEntityHitEntity(ENT_BOLT_01 + i, ENT_DUMMY))
                        {
                            // Dortatec and the dummy must face opposite ways. The check uses facing
                            // only, not which side of the dummy Dortatec stands on.
                            if ((Dortatec.Facing == KDirection.Right && Dummy.Facing == KDirection.Left) ||
                                (Dortatec.Facing == KDirection.Left && Dummy.Facing == KDirection.Right))
                            {
                                if (HasEntityHitEntity(ENT_BOLT_01 + i, ENT_DUMMY_HEAD))
                                {
                                    // Deactivating the bolt makes the platform checks below return
                                    // false for it, since HasEntityHitEntity checks entA's Active
                                    // flag first.
                                    characters[ENT_BOLT_01 + i].Active = false;
                                    b_dummy_hypnotized = true;
                                }
                            }
                        }
                    }

                    if (!b_facepalm_hypnotized)
                    {
                        if (HasEntityHitEntity(ENT_BOLT_01 + i, ENT_FACEPALM))
                        {
                            if ((Dortatec.Facing == KDirection.Right && FacePalm.Facing == KDirection.Left) ||
                                (Dortatec.Facing == KDirection.Left && FacePalm.Facing == KDirection.Right))
                            {
                                if (HasEntityHitEntity(ENT_BOLT_01 + i, ENT_FACEPALM_HEAD))
                                {
                                    characters[ENT_BOLT_01 + i].Active = false;
                                    b_facepalm_hypnotized = true;
                                }
                            }
                        }
                    }

                    // Hitting any of the four platforms removes the bolt, so bolts cannot pass
                    // through ledges to reach an enemy.
                    if (HasEntityHitEntity(ENT_BOLT_01 + i, ENT_PLATFORM_01) ||
                        HasEntityHitEntity(ENT_BOLT_01 + i, ENT_PLATFORM_02) ||
                        HasEntityHitEntity(ENT_BOLT_01 + i, ENT_PLATFORM_03) ||
                        HasEntityHitEntity(ENT_BOLT_01 + i, ENT_PLATFORM_04))
                    {
                        characters[ENT_BOLT_01 + i].Active = false;
                    }

                    if (characters[ENT_BOLT_01 + i].HitTopExtents ||
                        characters[ENT_BOLT_01 + i].HitBottomExtents ||
                        characters[ENT_BOLT_01 + i].HitLeftExtents ||
                        characters[ENT_BOLT_01 + i].HitRightExtents)
                    {
                        characters[ENT_BOLT_01 + i].Active = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when entA is active, both entities report HasBeenHit, entB's four side
        /// lists contain entA, and entA's four side lists contain entB. Only entA's Active flag is
        /// checked. Example: a bolt in the dummy's leftHitList with the dummy in the bolt's
        /// rightHitList gives true. An index outside the list makes the indexer throw.
        /// </summary>
        public bool HasEntityHitEntity(int entA, int entB)
        {
            if (characters[entA].Active)
            {
                if (characters[entA].HasBeenHit && characters[entB].HasBeenHit)
                {
                    bool ATouchesB = characters[entB].bottomHitList.Contains(characters[entA]) ||
                                     characters[entB].topHitList.Contains(characters[entA])    ||
                                     characters[entB].leftHitList.Contains(characters[entA])   ||
                                     characters[entB].rightHitList.Contains(characters[entA]);
                    bool BTouchesA = characters[entA].bottomHitList.Contains(characters[entB]) ||
                                     characters[entA].topHitList.Contains(characters[entB])    ||
                                     characters[entA].leftHitList.Contains(characters[entB])   ||
                                     characters[entA].rightHitList.Contains(characters[entB]);
                    if (ATouchesB && BTouchesA)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies one frame of input to Dortatec: places the eyes, then either takes over the
        /// dummy or fires a bolt, sets facing from eye_angle, applies jump and walk, and finally
        /// picks his body animation and the eye frame for the aim band.
        /// </summary>
        private void HandleJoesStateChanges(KCharacter Dortatec, KCharacter Eyes)
        {
            // The eyes are snapped to Dortatec before the control check, so they follow him even while
            // the dummy is being steered.
            if (Dortatec.Facing == KDirection.Left)
                Eyes.Position = new Vector2(Dortatec.Bounds.Right - 68, Dortatec.Bounds.Bottom - 70);
            else if (Dortatec.Facing == KDirection.Right)
                Eyes.Position = new Vector2(Dortatec.Bounds.Left + 4, Dortatec.Bounds.Bottom - 70);

            // While the dummy is controlled, Dortatec ignores input. Movement buttons go to
            // HandleDummyAI instead.
            if (b_dummy_controlled)
                return;

            // Pressing fire while touching a hypnotized dummy takes control of it instead of
            // shooting; the return skips the rest of this frame, and on later frames the
            // b_dummy_controlled check returns before this point.
            if (b_dummy_hypnotized && HasEntityHitEntity(ENT_DORTATEC, ENT_DUMMY))
            {
                if (b_fireBolt)
                {
                    b_fireBolt = false;
                    b_dummy_controlled = true;
                    return;
                }
            }
            else
            {
                if (b_fireBolt)
                {
                    b_fireBolt = false;
                    FireBolt(Dortatec, Eyes);
                }
            }

            // Angles are in degrees counterclockwise from screen right, 0-360. At exactly 90 or
            // 270, the second test wins and Dortatec faces right.
            if (eye_angle >= 90 && eye_angle <= 270)
                Dortatec.Facing = KDirection.Left;
            if ((eye_angle <= 90 && eye_angle >= 0) || (eye_angle >= 270 && eye_angle <= 360))
                Dortatec.Facing = KDirection.Right;

            // A jump is requested by setting Mode, and only from the ground; a press made while
            // airborne is dropped, not saved for landing.
            if (b_jumpButton)
                if(Dortatec.Mode == KMode.OnGround)
                    Dortatec.Mode = KMode.Jumping;

            // Right is applied after left, so right would win if both flags were set; both input
            // methods set at most one of them.
            if (b_walkLeftButton)
                Dortatec.Moving = KDirection.Left;
            if (b_walkRightButton)
                Dortatec.Moving = KDirection.Right;
            // With neither walk flag set, Dortatec is stopped, so walking lasts only while the key
            // or stick is held.
            if (!b_walkLeftButton && !b_walkRightButton)
                Dortatec.Moving = KDirection.Stop;

            // The body animation combines facing and movement: airborne always shows the jump
            // pose, moving with the facing shows the forward walk, and moving against it shows the
            // reversed walk, for example walk_right_face_left when facing left but moving right.
            if (Dortatec.Facing == KDirection.Left)
            {
                if (Dortatec.Mode != KMode.OnGround)
                    Dortatec.Sprite.CurrentAnimationName = "jump_left";
                else if (Dortatec.Moving == KDirection.Left)
                    Dortatec.Sprite.CurrentAnimationName = "walk_left";
                else if (Dortatec.Moving == KDirection.Right)
                    Dortatec.Sprite.CurrentAnimationName = "walk_right_face_left";
                else if (Dortatec.Moving == KDirection.Stop && Dortatec.Mode == KMode.OnGround)
                    Dortatec.Sprite.CurrentAnimationName = "idle_left";
                
                // The middle three bands are 22.5 degrees wide around 180, with wider end bands up
                // to 90 and 270. For example 100 gives band 1, 180 gives band 3, 200 gives band 4
                // and 260 gives band 5.
                if(eye_angle >= 90 && eye_angle < 146.25 )
                    eye_angle_index = 1;
                else if(eye_angle >= 146.25 && eye_angle < 168.75)
                    eye_angle_index = 2;
                else if (eye_angle >= 168.75 && eye_angle < 191.25)
                    eye_angle_index = 3;
                else if (eye_angle >= 191.25 && eye_angle < 213.75)
                    eye_angle_index = 4;
                else if (eye_angle >= 213.75 && eye_angle <= 270)
                    eye_angle_index = 5;

                if (Dortatec.Sprite.CurrentAnimationName == "walk_left" || Dortatec.Sprite.CurrentAnimationName == "walk_right_face_left")
                {
                    switch (eye_angle_index)
                    {
                       case 1:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_left_01";
                            break;
                        case 2:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_left_02";
                            break;
                        case 3:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_left_03";
                            break;
                        case 4:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_left_04";
                            break;
                        case 5:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_left_05";
                            break;
                    }
                }
                else if (Dortatec.Sprite.CurrentAnimationName == "idle_left" || Dortatec.Sprite.CurrentAnimationName == "jump_left")
                {
                    switch (eye_angle_index)
                    {
                        case 1:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_left_01";
                            break;
                        case 2:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_left_02";
                            break;
                        case 3:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_left_03";
                            break;
                        case 4:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_left_04";
                            break;
                        case 5:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_left_05";
                            break;
                    }
                }
            }


            if(Dortatec.Facing == KDirection.Right)
            {
                if (Dortatec.Mode != KMode.OnGround)
                    Dortatec.Sprite.CurrentAnimationName = "jump_right";
                else if (Dortatec.Moving == KDirection.Right)
                    Dortatec.Sprite.CurrentAnimationName = "walk_right";
                else if (Dortatec.Moving == KDirection.Left)
                    Dortatec.Sprite.CurrentAnimationName = "walk_left_face_right";
                else if (Dortatec.Moving == KDirection.Stop && Dortatec.Mode == KMode.OnGround)
                    Dortatec.Sprite.CurrentAnimationName = "idle_right";
                
                // Mirror of the left-side bands around 0/360. Exactly 0 is the middle of band 3.
                if (eye_angle <= 90 && eye_angle > 33.75)
                    eye_angle_index = 1;
                else if (eye_angle <= 33.75 && eye_angle > 11.25)
                    eye_angle_index = 2;
                else if ((eye_angle <= 11.25 && eye_angle >= 0) || (eye_angle <= 360 && eye_angle > 348.75))
                    eye_angle_index = 3;
                else if (eye_angle <= 348.75 && eye_angle > 326.25)
                    eye_angle_index = 4;
                else if (eye_angle <= 326.25 && eye_angle >= 270)
                    eye_angle_index = 5;

                Eyes.Position = new Vector2(Dortatec.Bounds.Left+4, Dortatec.Bounds.Bottom - 70);

                if (Dortatec.Sprite.CurrentAnimationName == "walk_right" || Dortatec.Sprite.CurrentAnimationName == "walk_left_face_right")
                {
                    switch (eye_angle_index)
                    {
                        case 1:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_right_01";
                            break;
                        case 2:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_right_02";
                            break;
                        case 3:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_right_03";
                            break;
                        case 4:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_right_04";
                            break;
                        case 5:
                            Eyes.Sprite.CurrentAnimationName = "eye_walk_right_05";
                            break;
                    }
                }                
                else if (Dortatec.Sprite.CurrentAnimationName == "idle_right" || Dortatec.Sprite.CurrentAnimationName == "jump_right")
                {
                    switch (eye_angle_index)
                    {
                        case 1:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_right_01";
                            break;
                        case 2:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_right_02";
                            break;
                        case 3:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_right_03";
                            break;
                        case 4:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_right_04";
                            break;
                        case 5:
                            Eyes.Sprite.CurrentAnimationName = "eye_idle_right_05";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Launches the first inactive bolt of the three from the eye point for the current facing
        /// and band, aimed along eye_angle at speed 300. If all three are active the press does
        /// nothing.
        /// </summary>
        private void FireBolt(KCharacter Dortatec, KCharacter Eyes)
        {
            int index = 0;
            while(index < 3) // 3 bolts...
            {
                KCharacter bolt = (KCharacter)characters[ENT_BOLT_01 + index];
                if (!bolt.Active)
                {
                    bolt.Active = true;
                    // Subtracting half the bolt's size turns each offset below into the bolt's
                    // centre; for the 4x4 bolt that is 2 in each direction.
                    float boltWidthHalf = bolt.Bounds.Width / 2;
                    float boltHeightHalf = bolt.Bounds.Height / 2;
                    if (Dortatec.Facing == KDirection.Right)
                    {
                        // Offsets are points inside the 64x64 eye overlay, one per band. Facing
                        // right, band 3 centres the bolt at (44, 26) from the overlay's top-left;
                        // facing left, band 3 uses (18, 26).
                        switch (eye_angle_index)
                        {
                            case 1:                        
                                bolt.Position = new Vector2(Eyes.Bounds.X + 34 - boltWidthHalf, Eyes.Bounds.Y + 8 - boltHeightHalf);
                                break;
                            case 2:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 42 - boltWidthHalf, Eyes.Bounds.Y + 16 - boltHeightHalf);
                                break;
                            case 3:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 44 - boltWidthHalf, Eyes.Bounds.Y + 26 - boltHeightHalf);
                                break;
                            case 4:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 42 - boltWidthHalf, Eyes.Bounds.Y + 38 - boltHeightHalf);
                                break;
                            case 5:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 36 - boltWidthHalf, Eyes.Bounds.Y + 46 - boltHeightHalf);
                                break;
                        }                        
                    }
                    if (Dortatec.Facing == KDirection.Left)
                    {
                        switch (eye_angle_index)
                        {
                            case 1:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 26 - boltWidthHalf, Eyes.Bounds.Y + 8 - boltHeightHalf);                                
                                break;
                            case 2:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 20 - boltWidthHalf, Eyes.Bounds.Y + 16 - boltHeightHalf);
                                break;
                            case 3:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 18 - boltWidthHalf, Eyes.Bounds.Y + 26 - boltHeightHalf);
                                break;
                            case 4:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 20 - boltWidthHalf, Eyes.Bounds.Y + 38 - boltHeightHalf);
                                break;
                            case 5:
                                bolt.Position = new Vector2(Eyes.Bounds.X + 26 - boltWidthHalf, Eyes.Bounds.Y + 46 - boltHeightHalf);
                                break;
                        }
                    }

                    // Screen Y grows downward, so the sine is negated: 90 degrees gives (0, -1),
                    // straight up, and 315 gives about (0.71, 0.71), down and right, which at
                    // speed 300 is about (212, 212).
                    float radiansAngle = MathHelper.ToRadians((float)eye_angle);
                    Vector2 Direction = new Vector2((float)Math.Cos(radiansAngle), -(float)Math.Sin(radiansAngle));
                    if (Direction != Vector2.Zero)
                        Direction.Normalize();
                    bolt.Velocity = Vector2.Multiply(Direction, 300);
                    // Returning after the first free bolt means each press launches at most one
                    // bolt.
                    return;
                }
                index++;
            }
        }

        /// <summary>
        /// Turns keyboard and mouse into the shared flags: W and the left mouse button count only
        /// on the frame they go down, A and D count while held with A taking priority, and the
        /// cursor position sets eye_angle.
        /// </summary>
        private void ProcessJoesInput()
        {
            KCharacter Dortatec = (KCharacter)characters[ENT_DORTATEC];
            if (newKeyState.IsKeyDown(Keys.W) && oldKeyState.IsKeyUp(Keys.W))
                b_jumpButton = true;
            else
                b_jumpButton = false;

            if (newKeyState.IsKeyDown(Keys.A))
            {
                b_walkLeftButton = true;
                b_walkRightButton = false;
            }
            else if (newKeyState.IsKeyDown(Keys.D))
            {
                b_walkRightButton = true;
                b_walkLeftButton = false;
            }
            else
            {
                b_walkLeftButton = false;
                b_walkRightButton = false;
            }

            if (newMouseState.LeftButton == ButtonState.Pressed && oldMouseState.LeftButton == ButtonState.Released)
                b_fireBolt = true;
            else
                b_fireBolt = false;

            // The aim is measured from the top centre of Dortatec's bounds.
            Vector2 source = Dortatec.Position + new Vector2(Dortatec.Bounds.Width / 2, 0);
            Vector2 target = new Vector2(newMouseState.X, newMouseState.Y) - source;

            // Within 24 pixels of that point, the angle is left unchanged to avoid jitter when the
            // cursor sits over Dortatec.
            if (target.Length() > 24)
            {
                // Screen Y points down, so the Atan2 result is negated to make up positive. A
                // cursor 100 pixels straight above gives target (0, -100), Atan2 of -90, negated
                // to 90; a cursor at (100, 100) down and right gives -45, which wraps to 315.
                eye_angle = MathHelper.ToDegrees((float)Math.Atan2(((double)target.Y), ((double)target.X)) * -1);
                if (eye_angle < 0)
                    eye_angle += 360;
            }
        }

        /// <summary>
        /// Turns pad input into the same flags: left trigger past 0.2 or D-pad up jumps, right
        /// trigger past 0.2 or A fires, each once per press through the re-arm flags; the D-pad or
        /// left stick walks, with left taking priority; and the right stick aims.
        /// </summary>
        private void ProcessJoesInputXBox360()
        {
            KCharacter Dortatec = (KCharacter)characters[ENT_DORTATEC];

            if (allowLeftTriggerPress)
            {
                if (newGamePadState.Triggers.Left >= 0.2f || newGamePadState.DPad.Up == ButtonState.Pressed)
                {
                    allowLeftTriggerPress = false;
                    b_jumpButton = true;
                }
                else
                    b_jumpButton = false;
            }
            else
            {
                // While disarmed, jump stays false even if the trigger is still held, so holding
                // it gives a single jump.
                b_jumpButton = false;
                if (newGamePadState.Triggers.Left < 0.2f && newGamePadState.DPad.Up == ButtonState.Released)
                {
                    allowLeftTriggerPress = true;

                }
            }


            if (allowRightTriggerPress)
            {
                if (newGamePadState.Triggers.Right >= 0.2f || newGamePadState.Buttons.A == ButtonState.Pressed)
                {
                    allowRightTriggerPress = false;
                    b_fireBolt = true;
                }
                else
                    b_fireBolt = false;
            }
            else
            {
                if (newGamePadState.Triggers.Right < 0.2f && newGamePadState.Buttons.A == ButtonState.Released)
                {
                    allowRightTriggerPress = true;
                    b_fireBolt = false;
                }
            }

            // Any left stick deflection moves Dortatec. The dead zone comes only from the
            // GamePadDeadZone.Circular read in Update.
            if (newGamePadState.DPad.Left == ButtonState.Pressed || newGamePadState.ThumbSticks.Left.X < 0)
            {
                b_walkLeftButton = true;
                b_walkRightButton = false;
            }
            else if (newGamePadState.DPad.Right == ButtonState.Pressed || newGamePadState.ThumbSticks.Left.X > 0)
            {
                b_walkRightButton = true;
                b_walkLeftButton = false;
            }
            else
            {
                b_walkLeftButton = false;
                b_walkRightButton = false;
            }

            Vector2 source = Dortatec.Position + new Vector2(Dortatec.Bounds.Width / 2, 0);

            // The aim changes only when some axis passes plus or minus 0.8, so a diagonal such as
            // (0.7, 0.7) leaves the previous angle in place.
            if (newGamePadState.ThumbSticks.Right.X < 0.8f && newGamePadState.ThumbSticks.Right.X > -0.8f &&
                 newGamePadState.ThumbSticks.Right.Y < 0.8f && newGamePadState.ThumbSticks.Right.Y > -0.8f)
            {
                // ignore null input
            }
            else
            {
                // Thumbstick Y is positive upward in XNA, so unlike the mouse path no negation is
                // needed: stick up (0, 1) gives 90, and stick left (-1, 0) gives 180.
                eye_angle = MathHelper.ToDegrees((float)Math.Atan2(((double)newGamePadState.ThumbSticks.Right.Y),
                                                            ((double)newGamePadState.ThumbSticks.Right.X)));
                if (eye_angle < 0)
                    eye_angle += 360;
                if (eye_angle > 360)
                    eye_angle -= 360;
            }
        }

        /// <summary>
        /// Clears to black, draws the sprite entities in one deferred alpha-blended batch, adds a
        /// mouse crosshair made of lines, and prints the debug text when b_showInfo is set.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            KCharacter Dortatec = (KCharacter)characters[ENT_DORTATEC];
            KCharacter FacePalm = (KCharacter)characters[ENT_FACEPALM];
            KCharacter Dummy = (KCharacter)characters[ENT_DUMMY];
            KCharacter Eyes = (KCharacter)characters[ENT_EYES];

            // Draw the sprite.

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Draws everything from ENT_DUMMY onward except the two head boxes, which are plain
            // TalreLorEntity and cannot be cast. The dummy is drawn here and drawn again below.
            for (int index = ENT_DUMMY; index < characters.Count; ++index)
            {
                if (index != ENT_DUMMY_HEAD && index != ENT_FACEPALM_HEAD)
                {
                    KCharacter entity = (KCharacter)characters[index];
                    entity.Draw(spriteBatch);
                }
            }

            // Characters are drawn after the scenery so they appear on top of it. Eyes come last
            // to overlay Dortatec.
            FacePalm.Draw(spriteBatch);
            Dummy.Draw(spriteBatch);
            Dortatec.Draw(spriteBatch);
            Eyes.Draw(spriteBatch);

            spriteBatch.End();

            // The crosshair is a 32-pixel horizontal and a 32-pixel vertical white line through
            // the cursor. It reads Mouse.GetState directly rather than newMouseState, so it tracks
            // the mouse even while a pad is connected.
            primitiveBatch.Begin(PrimitiveType.LineList);
            primitiveBatch.AddVertex(new Vector2(Mouse.GetState().X - 16, Mouse.GetState().Y), Color.White);
            primitiveBatch.AddVertex(new Vector2(Mouse.GetState().X + 16, Mouse.GetState().Y), Color.White);
            primitiveBatch.AddVertex(new Vector2(Mouse.GetState().X, Mouse.GetState().Y - 16), Color.White);
            primitiveBatch.AddVertex(new Vector2(Mouse.GetState().X, Mouse.GetState().Y + 16), Color.White);
            primitiveBatch.End();
            
            if (b_showInfo)
            {
                // A separate batch after the lines puts the text on top of everything drawn before
                // it.
                spriteBatch.Begin();
                string characterInfo = "";
                // The aim angle comes first, then both hit-list texts; C# concatenation treats
                // their initial null as an empty string.
                characterInfo = "eye angle = " + eye_angle.ToString() + JoesHitLists + DummyHitLists;
                spriteBatch.DrawString(gamefont, characterInfo, new Vector2(10, 10), Color.White);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Builds the overlay text listing the entity IDs in each of Dortatec's and the dummy's four hit
        /// lists.
        /// </summary>
        private void UpdateHitListStrings(KCharacter dortatecChar, KCharacter dummyChar)
        {
            // Each non-empty list prints a label and then every ID followed by "; ", for example
            // "Left hits = 3; " when the dummy touches Dortatec's left side; an empty list prints
            // a line such as "No Left Hits". The dummy's block below follows the same layout.
            JoesHitLists = "\nDortatec\n";
            if (dortatecChar.leftHitList.Count > 0)
            {
                JoesHitLists += "Left hits = ";
                foreach (TalreLorEntity ent in dortatecChar.leftHitList)
                {
                    JoesHitLists += ent.ID.ToString();
                    JoesHitLists += "; ";
                }
                JoesHitLists += "\n";
            }
            else
            {
                JoesHitLists += "No Left Hits\n";
            }

            if (dortatecChar.rightHitList.Count > 0)
            {
                JoesHitLists += "Right hits = ";
                foreach (TalreLorEntity ent in dortatecChar.rightHitList)
                {
                    JoesHitLists += ent.ID.ToString();
                    JoesHitLists += "; ";
                }
                JoesHitLists += "\n";
            }
            else
            {
                JoesHitLists += "No Right Hits\n";
            }

            if (dortatecChar.topHitList.Count > 0)
            {
                JoesHitLists += "Top hits = ";
                foreach (TalreLorEntity ent in dortatecChar.topHitList)
                {
                    JoesHitLists += ent.ID.ToString();
                    JoesHitLists += "; ";
                }
                JoesHitLists += "\n";
            }
            else
            {
                JoesHitLists += "No Top Hits\n";
            }

            if (dortatecChar.bottomHitList.Count > 0)
            {
                JoesHitLists += "Bottom hits = ";
                foreach (TalreLorEntity ent in dortatecChar.bottomHitList)
                {
                    JoesHitLists += ent.ID.ToString();
                    JoesHitLists += "; ";
                }
                JoesHitLists += "\n";
            }
            else
            {
                JoesHitLists += "No Bottom Hits\n";
            }
            // Adds whether Dortatec reports HitBottomExtents, useful when he stands on the bottom
            // edge rather than on a platform.
            JoesHitLists += "\nHitting Bottom = " + dortatecChar.HitBottomExtents.ToString();
            JoesHitLists += "\n";

            DummyHitLists = "\nDummy:\n";
            if (dummyChar.leftHitList.Count > 0)
            {
                DummyHitLists += "Left hits = ";
                foreach (TalreLorEntity ent in dummyChar.leftHitList)
                {
                    DummyHitLists += ent.ID.ToString();
                    DummyHitLists += "; ";
                }
                DummyHitLists += "\n";
            }
            else
            {
                DummyHitLists += "No Left Hits\n";
            }

            if (dummyChar.rightHitList.Count > 0)
            {
                DummyHitLists += "Right hits = ";
                foreach (TalreLorEntity ent in dummyChar.rightHitList)
                {
                    DummyHitLists += ent.ID.ToString();
                    DummyHitLists += "; ";
                }
                DummyHitLists += "\n";
            }
            else
            {
                DummyHitLists += "No Right Hits\n";
            }

            if (dummyChar.topHitList.Count > 0)
            {
                DummyHitLists += "Top hits = ";
                foreach (TalreLorEntity ent in dummyChar.topHitList)
                {
                    DummyHitLists += ent.ID.ToString();
                    DummyHitLists += "; ";
                }
                DummyHitLists += "\n";
            }
            else
            {
                DummyHitLists += "No Top Hits\n";
            }

            if (dummyChar.bottomHitList.Count > 0)
            {
                DummyHitLists += "Bottom hits = ";
                foreach (TalreLorEntity ent in dummyChar.bottomHitList)
                {
                    DummyHitLists += ent.ID.ToString();
                    DummyHitLists += "; ";
                }
                DummyHitLists += "\n";
            }
            else
            {
                DummyHitLists += "No Bottom Hits\n";
            }
            DummyHitLists += "\n";
        }

        /// <summary>
        /// Outlines a rectangle as four line pairs for a LineList. The -1 keeps the lines on the
        /// rectangle's own last column and row, so a box at (0, 0) that is 10 wide runs from x 0 to
        /// 9. With batch false, the caller must already be inside primitiveBatch.Begin with
        /// PrimitiveType.LineList and end it later, which lets several boxes share one batch.
        /// </summary>
        private void DrawBox(Rectangle where, Color color, bool batch)
        {
            if (batch)
                primitiveBatch.Begin(PrimitiveType.LineList);

            primitiveBatch.AddVertex(new Vector2(where.X, where.Y), color);
            primitiveBatch.AddVertex(new Vector2(where.X + where.Width - 1, where.Y), color);

            primitiveBatch.AddVertex(new Vector2(where.X + where.Width - 1, where.Y), color);
            primitiveBatch.AddVertex(new Vector2(where.X + where.Width - 1, where.Y + where.Height - 1), color);

            primitiveBatch.AddVertex(new Vector2(where.X + where.Width - 1, where.Y + where.Height - 1), color);
            primitiveBatch.AddVertex(new Vector2(where.X, where.Y + where.Height - 1), color);

            primitiveBatch.AddVertex(new Vector2(where.X, where.Y + where.Height - 1), color);
            primitiveBatch.AddVertex(new Vector2(where.X, where.Y), color);


            if (batch)
                primitiveBatch.End();
        }

        /// <summary>
        /// Runs after Facepalm.Update each frame. Hypnotized, the facepalm stands still facing its
        /// last way until the 3-second limit passes, then walks on that way. Otherwise it patrols
        /// platform 4, turning at either edge. In every case the fist box is then moved to its
        /// leading side.
        /// </summary>
        private void HandleFacePalmAI(float gt)
        {
            KCharacter Facepalm = (KCharacter)characters[ENT_FACEPALM];
            KCharacter platform = (KCharacter)characters[ENT_PLATFORM_04];
            if (b_facepalm_hypnotized)
            {
                Facepalm.Moving = KDirection.Stop;
                if (Facepalm.Facing == KDirection.Right)
                    Facepalm.Sprite.CurrentAnimationName = "hypnotized_facing_right";
                else if (Facepalm.Facing == KDirection.Left)
                    Facepalm.Sprite.CurrentAnimationName = "hypnotized_facing_left";

                // gt accumulates per frame; at 60 frames per second, about 0.0167 each, the limit
                // of 3 is passed after about 180 frames.
                facepalm_hypnotized_time += gt;

                if(facepalm_hypnotized_time > max_facepalm_hypnotized_time)
                {
                    facepalm_hypnotized_time = 0;
                    b_facepalm_hypnotized = false;

                    if (Facepalm.Facing == KDirection.Right)
                    {
                        Facepalm.Sprite.CurrentAnimationName = "walk_right";
                        Facepalm.Moving = KDirection.Right;
                    }
                    else if (Facepalm.Facing == KDirection.Left)
                    {
                        Facepalm.Sprite.CurrentAnimationName = "walk_left";
                        Facepalm.Moving = KDirection.Left;
                    }
                }
            }
            else
            {
                if (Facepalm.Moving == KDirection.Left)
                {
                    // Snapping onto the edge before turning undoes any overshoot from this frame.
                    // With platform 4 spanning x 640-1280, a facepalm moving left whose Left
                    // reaches 636 is placed at 640 and turned right.
                    if (Facepalm.Bounds.Left <= platform.Bounds.Left)
                    {
                        Vector2 position = Facepalm.Position;
                        position.X = platform.Bounds.Left;
                        Facepalm.Position = position;
                        Facepalm.Moving = KDirection.Right;
                        Facepalm.Facing = KDirection.Right;
                        Facepalm.Sprite.CurrentAnimationName = "walk_right";
                    }
                }
                else if (Facepalm.Moving == KDirection.Right)
                {
                    if (Facepalm.Bounds.Right >= platform.Bounds.Right)
                    {
                        Vector2 position = Facepalm.Position;
                        // For a 128-wide facepalm and a platform ending at 1280, the snap puts its
                        // X at 1152.
                        position.X = platform.Bounds.Right - Facepalm.Bounds.Width;
                        Facepalm.Position = position;
                        Facepalm.Moving = KDirection.Left;
                        Facepalm.Facing = KDirection.Left;
                        Facepalm.Sprite.CurrentAnimationName = "walk_left";
                    }
                }
            }

            if (Facepalm.Facing == KDirection.Right)
            {
                // Both offsets sit 64 pixels down the 128-tall body; the 64-wide fist box covers x
                // 48-112 of it facing right and x 16-80 facing left.
                characters[ENT_FACEPALM_HEAD].Position = Vector2.Add(Facepalm.Position, new Vector2(48,64));
            }
            else if (Facepalm.Facing == KDirection.Left)
            {
                characters[ENT_FACEPALM_HEAD].Position = Vector2.Add(Facepalm.Position,new Vector2(16,64));
            }
        }

        /// <summary>
        /// While hypnotized and not controlled, the dummy counts down and then resumes patrolling.
        /// While controlled, it follows Dortatec's buttons and exits the game on touching the door.
        /// Otherwise it patrols platform 3. The head box follows at the end in every case.
        /// </summary>
        private void HandleDummyAI(float gt)
        {
            KCharacter Dummy = (KCharacter)characters[ENT_DUMMY];
            KCharacter platform = (KCharacter)characters[ENT_PLATFORM_03];

            if (b_dummy_hypnotized)
            {
                if (!b_dummy_controlled)
                {
                    Dummy.Moving = KDirection.Stop;
                    if (Dummy.Facing == KDirection.Right)
                        Dummy.Sprite.CurrentAnimationName = "hypnotized_facing_right";
                    else if (Dummy.Facing == KDirection.Left)
                        Dummy.Sprite.CurrentAnimationName = "hypnotized_facing_left";

                    dummy_hypnotized_time += gt;

                    // At 60 frames per second the sum passes 5 after about 300 frames; the dummy
                    // then walks on the way it was facing.
                    if (dummy_hypnotized_time > max_dummy_hypnotized_time)
                    {
                        dummy_hypnotized_time = 0;
                        b_dummy_hypnotized = false;

                        if (Dummy.Facing == KDirection.Right)
                        {
                            Dummy.Sprite.CurrentAnimationName = "walk_right";
                            Dummy.Moving = KDirection.Right;
                        }
                        else if (Dummy.Facing == KDirection.Left)
                        {
                            Dummy.Sprite.CurrentAnimationName = "walk_left";
                            Dummy.Moving = KDirection.Left;
                        }
                    }
                }
                else
                {
                    // Reaching the door ends the program at once, without the delay that a death
                    // goes through.
                    if (HasEntityHitEntity(ENT_DUMMY, ENT_DOOR))
                        this.Exit();

                    // Reuses Dortatec's input flags, which Dortatec ignores while b_dummy_controlled is set.
                    if (b_jumpButton)
                        if (Dummy.Mode == KMode.OnGround)
                            Dummy.Mode = KMode.Jumping;

                    // Mode is read after the jump request above, so on the frame the jump starts a
                    // held walk already selects the jumping pose; a mode other than OnGround or
                    // Jumping leaves the animation as it was.
                    if (b_walkLeftButton)
                    {
                        if (Dummy.Mode == KMode.OnGround)
                            Dummy.Sprite.CurrentAnimationName = "hypnotized_walking_left";
                        else if (Dummy.Mode == KMode.Jumping)
                            Dummy.Sprite.CurrentAnimationName = "hypnotized_jumping_left";
                        Dummy.Facing = KDirection.Left;
                        Dummy.Moving = KDirection.Left;
                        Dummy.Sprite.IsAnimating = true;
                    }
                    else if (b_walkRightButton)
                    {
                        if (Dummy.Mode == KMode.OnGround)
                            Dummy.Sprite.CurrentAnimationName = "hypnotized_walking_right";
                        else if (Dummy.Mode == KMode.Jumping)
                            Dummy.Sprite.CurrentAnimationName = "hypnotized_jumping_right";
                        Dummy.Facing = KDirection.Right;
                        Dummy.Moving = KDirection.Right;
                        Dummy.Sprite.IsAnimating = true;
                    }
                    else
                    {
                        // With no walk input, the hypnotized stance is restored only on the
                        // ground; in the air the current pose stays while the dummy stops.
                        if (Dummy.Mode == KMode.OnGround)
                            if (Dummy.Facing == KDirection.Left)
                                Dummy.Sprite.CurrentAnimationName = "hypnotized_facing_left";
                            else if (Dummy.Facing == KDirection.Right)
                                Dummy.Sprite.CurrentAnimationName = "hypnotized_facing_right";
                        Dummy.Moving = KDirection.Stop;
                    }
                }
            }
            else
            {
                // The same edge-snap patrol as the facepalm's, on platform 3; on a 1280-wide
                // screen that platform spans x 128 to 768, so a 96-wide dummy turns left at X 672.
                if (Dummy.Moving == KDirection.Left)
                {
                    if (Dummy.Bounds.Left <= platform.Bounds.Left)
                    {
                        Vector2 position = Dummy.Position;
                        position.X = platform.Bounds.Left;
                        Dummy.Position = position;
                        Dummy.Moving = KDirection.Right;
                        Dummy.Facing = KDirection.Right;
                        Dummy.Sprite.CurrentAnimationName = "walk_right";
                    }
                }
                else if (Dummy.Moving == KDirection.Right)
                {
                    if (Dummy.Bounds.Right >= platform.Bounds.Right)
                    {
                        Vector2 position = Dummy.Position;
                        position.X = platform.Bounds.Right - Dummy.Bounds.Width;
                        Dummy.Position = position;
                        Dummy.Moving = KDirection.Left;
                        Dummy.Facing = KDirection.Left;
                        Dummy.Sprite.CurrentAnimationName = "walk_left";
                    }
                }
            }

            if (Dummy.Facing == KDirection.Right)
            {
                // The 16x16 head box sits 16 pixels below the dummy's top, at x 64-80 of the
                // 96-wide body when facing right and at x 16-32 when facing left.
                characters[ENT_DUMMY_HEAD].Position = Vector2.Add(Dummy.Position, new Vector2(64, 16));
            }
            else if (Dummy.Facing == KDirection.Left)
            {
                characters[ENT_DUMMY_HEAD].Position = Vector2.Add(Dummy.Position, new Vector2(16, 16));
            }

        }
        #endregion
    }
}
