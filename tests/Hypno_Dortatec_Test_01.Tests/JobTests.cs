/*
 * Runs each player job end to end in the real Game1 under ScriptedGame, whose script runs frame by
 * frame to place entities, move the pointer, press keys, buttons or a virtual pad, read fields and
 * flags, and exit. Values are captured inside the script and asserted once Play returns. Hypnosis
 * follows a frozen enemy over a frame count taken at 60 frames a second, and ShootTheDummysHead is
 * shared by the two tests that hypnotize the dummy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Hypno_Dortatec_Test_01.Stubs;
using TalreLor;
using Xunit;
using static Hypno_Dortatec_Test_01.Tests.ScriptedGame;

namespace Hypno_Dortatec_Test_01.Tests
{
    /// <summary>
    /// One test a job, through the real Game1 on its own loop.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartBuildsTheLevelAndDrawsIt()
        {
            // The run exits once Screen holds a captured frame, so every pixel read below comes
            // from a draw made after frame 3, with the pointer at (400, 450).
            ScriptedGame game = Play(60, g =>
            {
                if (g.Frame == 1)
                    g.PointAt(400, 450);
                if (g.Frame == 3)
                    g.CaptureNextDraw = true;
                if (g.Screen != null)
                    g.Exit();
            });

            // The IDs must match list positions, because the tests index Entities directly by the
            // ENT_ constants.
            Assert.Equal(14, game.Entities.Count);
            for (int i = 0; i < game.Entities.Count; i++)
                Assert.Equal(i, game.Entities[i].ID);
            Assert.Equal(new Rectangle(1120, 0, 160, 160), game.Character(ENT_DOOR).Bounds);
            Assert.Equal(Color.DarkRed, game.Pixel(1270, 80));
            Assert.Equal(Color.Pink, game.Pixel(1200, 80));
            Assert.Equal(Color.Blue, game.Pixel(176, 264));
            Assert.Equal(Color.Green, game.Pixel(660, 716));
            Assert.Equal(Color.DarkGoldenrod, game.Pixel(100, 600));
            // These white pixels lie close to (400, 450), where the pointer was moved; a white
            // pixel in either the x 399 or the x 400 column passes.
            Assert.Equal(Color.White, game.Pixel(410, 450));
            Assert.True(game.Pixel(399, 440) == Color.White || game.Pixel(400, 440) == Color.White);
        }

        [Fact]
        public void WalkAndJump()
        {
            float afterRight = 0, afterLeft = 0, atEdge = -1, highest = 720, heldJumpY = 0, landedBottom = 0;
            // Every start value differs from what its check expects, so a checkpoint frame that is
            // never reached fails rather than passes.
            KMode heldJumpMode = KMode.Jumping, landedMode = KMode.Jumping;
            ScriptedGame game = Play(200, g =>
            {
                KCharacter dortatec = g.Character(ENT_DORTATEC);
                if (g.Frame == 1)
                    Key(Keys.D, true);
                if (g.Frame == 11)
                {
                    Key(Keys.D, false);
                    Key(Keys.A, true);
                    afterRight = dortatec.Position.X;
                }
                if (g.Frame == 22)
                    afterLeft = dortatec.Position.X;
                // Placed at x 20 with A still held from frame 11, he is expected to stop at
                // exactly 0 by frame 45 and go no further left.
                if (g.Frame == 30)
                    g.Place(ENT_DORTATEC, 20, 672);
                if (g.Frame == 45)
                {
                    Key(Keys.A, false);
                    atEdge = dortatec.Position.X;
                }
                if (g.Frame == 70)
                {
                    g.Place(ENT_DORTATEC, 700, 672);
                    Key(Keys.W, true);
                }
                // Y grows downward, so the least Y seen is the top of the jump, and it must be
                // more than 100 pixels above 672.
                if (g.Frame > 70 && g.Frame < 130)
                    highest = Math.Min(highest, dortatec.Position.Y);
                if (g.Frame == 130)
                {
                    // W is still held at frame 130, yet he is expected back at 672 and on the
                    // ground, so holding jump must not keep him in the air.
                    heldJumpY = dortatec.Position.Y;
                    heldJumpMode = dortatec.Mode;
                    Key(Keys.W, false);
                }
                if (g.Frame == 132)
                {
                    // A jump to the left from x 760 is expected to land by frame 190 with its
                    // bottom at 592, above the level he started from.
                    g.Place(ENT_DORTATEC, 760, 672);
                    Key(Keys.W, true);
                    Key(Keys.A, true);
                }
                if (g.Frame == 190)
                {
                    landedBottom = dortatec.Bounds.Bottom;
                    landedMode = dortatec.Mode;
                    g.Exit();
                }
            });

            Assert.True(afterRight > 640 + 60);
            Assert.True(afterLeft < afterRight - 60);
            Assert.Equal(0, atEdge);
            Assert.True(highest < 672 - 100);
            Assert.Equal(672, heldJumpY);
            Assert.Equal(KMode.OnGround, heldJumpMode);
            Assert.Equal(592, landedBottom);
            Assert.Equal(KMode.OnGround, landedMode);
        }

        [Fact]
        public void AimAndFire()
        {
            // Start values that no check accepts, so a frame that is never reached cannot pass.
            KDirection facingUpLeft = KDirection.Stop, facingUpRight = KDirection.Stop;
            double angleUpRight = 0, angleLevel = 1;
            string eyesUpRight = null, eyesLevel = null;
            Vector2 spawned = Vector2.Zero, velocity = Vector2.Zero;
            int boltsAfterFourClicks = 0, lastBoltGoneAt = 0;
            ScriptedGame game = Play(300, g =>
            {
                KCharacter dortatec = g.Character(ENT_DORTATEC);
                // Dortatec's top centre is (664, 672).
                if (g.Frame == 1)
                    g.PointAt(564, 572);
                // From the top centre, (564, 572) is 100 left and 100 up and (764, 572) is 100
                // right and 100 up, an angle of 45 degrees; (964, 672) is level, an angle of 0.
                if (g.Frame == 3)
                {
                    facingUpLeft = dortatec.Facing;
                    g.PointAt(764, 572);
                }
                if (g.Frame == 5)
                {
                    facingUpRight = dortatec.Facing;
                    angleUpRight = g.Field<double>("eye_angle");
                    eyesUpRight = g.Character(ENT_EYES).Sprite.CurrentAnimationName;
                    g.PointAt(964, 672);
                }
                if (g.Frame == 7)
                {
                    angleLevel = g.Field<double>("eye_angle");
                    eyesLevel = g.Character(ENT_EYES).Sprite.CurrentAnimationName;
                }
                // Presses on odd frames and releases on even ones from 7 to 14, which makes four
                // clicks; the first press comes on the frame the level aim is read.
                if (g.Frame >= 7 && g.Frame <= 14)
                    MouseButton(g.Frame % 2 == 1);
                if (g.Frame == 8)
                {
                    // Read one frame after the first press; at 300 per second and 60 frames a
                    // second, that frame's move is the 5 pixels added to X.
                    spawned = g.Character(ENT_BOLT_01).Position;
                    velocity = g.Character(ENT_BOLT_01).Velocity;
                }
                if (g.Frame == 15)
                    boltsAfterFourClicks = g.ActiveBolts();
                if (g.Frame > 15 && g.ActiveBolts() == 0)
                {
                    lastBoltGoneAt = g.Frame;
                    g.Exit();
                }
            });

            Assert.Equal(KDirection.Left, facingUpLeft);
            Assert.Equal(KDirection.Right, facingUpRight);
            Assert.Equal(45, angleUpRight, 0);
            Assert.Equal("eye_idle_right_01", eyesUpRight);
            Assert.Equal(0, angleLevel);
            Assert.Equal("eye_idle_right_03", eyesLevel);
            // Band 3's eye pixel is (44, 26) in the eyes at (644, 650), less half the bolt; the
            // bolt has moved one frame, 5 pixels.
            Assert.Equal(686 + 5, spawned.X, 2);
            // 644 + 44 - 2 = 686 and 650 + 26 - 2 = 674, which takes half the bolt as 2 pixels.
            Assert.Equal(674, spawned.Y, 2);
            Assert.Equal(new Vector2(300, 0), velocity);
            // Four clicks are expected to leave only three bolts active at frame 15.
            Assert.Equal(3, boltsAfterFourClicks);
            // The last bolt is expected to be gone between frames 100 and 140.
            Assert.InRange(lastBoltGoneAt, 100, 140);
        }

        /// <summary>
        /// Dortatec stands on platform 3 facing left, aiming 8 degrees up, and fires as the
        /// walking dummy comes into range, so the bolt meets its head.
        /// </summary>
        private static bool ShootTheDummysHead(ScriptedGame g, ref int fireFrame)
        {
            if (g.Frame == 1)
            {
                g.Place(ENT_DORTATEC, 620, 264);
                g.PointAt(444, 236);
            }
            // Fires once the dummy's X reaches 279; the flag it returns lets the caller know the
            // hit has landed.
            g.ClickWhen(g.Character(ENT_DUMMY).Position.X >= 279, ref fireFrame);
            return g.Flag("b_dummy_hypnotized");
        }

        /// <summary>
        /// Follows a hypnotized enemy: frozen just after the hit, still frozen 10 frames before
        /// its time is up and walking on in the way it faces 10 frames after.
        /// </summary>
        private class Hypnosis
        {
            private readonly int enemy;
            private readonly string flag;
            private readonly int frames;
            private int hypnotizedAt;
            /// <summary>
            /// Up and null match none of the expected values, so a checkpoint that is never reached
            /// fails the asserts.
            /// </summary>
            private KDirection movingWhileFrozen = KDirection.Up, movingAfter = KDirection.Up;
            private string frozenAnimation, afterAnimation;
            private bool frozenNearTheEnd;

            public Hypnosis(int enemy, string flag, float seconds)
            {
                this.enemy = enemy;
                this.flag = flag;
                // Counts frames at 60 a second: 5 seconds gives 300 frames and 3 seconds gives
                // 180.
                frames = (int)(seconds * 60);
            }

            public void Watch(ScriptedGame g)
            {
                KCharacter character = g.Character(enemy);
                // A hypnotizedAt of 0 means not yet seen; the first frame with the flag set is
                // recorded, and the checks fall 2, frames - 10 and frames + 10 after it, which for
                // the dummy's 300 frames is 290 and 310.
                if (hypnotizedAt == 0 && g.Flag(flag))
                    hypnotizedAt = g.Frame;
                else if (hypnotizedAt > 0 && g.Frame == hypnotizedAt + 2)
                {
                    movingWhileFrozen = character.Moving;
                    frozenAnimation = character.Sprite.CurrentAnimationName;
                }
                else if (hypnotizedAt > 0 && g.Frame == hypnotizedAt + frames - 10)
                    frozenNearTheEnd = g.Flag(flag);
                else if (hypnotizedAt > 0 && g.Frame == hypnotizedAt + frames + 10)
                {
                    movingAfter = character.Moving;
                    afterAnimation = character.Sprite.CurrentAnimationName;
                    // Exiting at the last checkpoint ends the run, so a TimedOut of false shows
                    // that every checkpoint was reached.
                    g.Exit();
                }
            }

            public void AssertFrozenThenWalking(ScriptedGame game, string facing)
            {
                Assert.False(game.TimedOut);
                Assert.Equal(KDirection.Stop, movingWhileFrozen);
                Assert.Equal("hypnotized_facing_" + facing, frozenAnimation);
                Assert.True(frozenNearTheEnd);
                Assert.False(game.Flag(flag));
                Assert.Equal(facing == "left" ? KDirection.Left : KDirection.Right, movingAfter);
                Assert.Equal("walk_" + facing, afterAnimation);
            }
        }

        [Fact]
        public void HypnotizeTheDummy()
        {
            int fireFrame = 0;
            Hypnosis hypnosis = new Hypnosis(ENT_DUMMY, "b_dummy_hypnotized", 5);
            ScriptedGame game = Play(600, g =>
            {
                ShootTheDummysHead(g, ref fireFrame);
                hypnosis.Watch(g);
            });

            hypnosis.AssertFrozenThenWalking(game, "right");
        }

        [Fact]
        public void HypnotizeTheFacepalm()
        {
            int fireFrame = 0;
            Hypnosis hypnosis = new Hypnosis(ENT_FACEPALM, "b_facepalm_hypnotized", 3);
            ScriptedGame game = Play(600, g =>
            {
                if (g.Frame == 1)
                {
                    // Dortatec on platform 3 aims 21 degrees up, over the end of platform 4, at
                    // the fist; the dummy walks the floor, out of his way.
                    g.Place(ENT_DORTATEC, 300, 264);
                    g.Place(ENT_DUMMY, 128, 624);
                    g.PointAt(624, 149);
                }
                // The shot leaves when the fist's X has come down to 882.
                g.ClickWhen(g.Character(ENT_FACEPALM).Position.X <= 882, ref fireFrame);
                hypnosis.Watch(g);
            });

            hypnosis.AssertFrozenThenWalking(game, "left");
        }

        [Fact]
        public void TakeOverTheDummyAndWalkItIntoTheDoor()
        {
            int fireFrame = 0, step = 0, stepFrame = 0;
            float dummyX = 0, dortatecX = 0, dummyMovedRight = 0, dortatecMoved = 1, dummyY = 0, dummyRose = 0;
            ScriptedGame game = Play(900, g =>
            {
                KCharacter dummy = g.Character(ENT_DUMMY);
                KCharacter dortatec = g.Character(ENT_DORTATEC);
                // step moves the job through stages: shoot the head, walk left into the frozen
                // dummy, stop on contact, fire once standing still, then steer. The else-if chain
                // lets only one stage act in each frame.
                if (step == 0 && ShootTheDummysHead(g, ref fireFrame))
                {
                    // Walk into the frozen dummy.
                    Key(Keys.A, true);
                    step = 1;
                }
                else if (step == 1 && g.HasEntityHitEntity(ENT_DORTATEC, ENT_DUMMY))
                {
                    Key(Keys.A, false);
                    step = 2;
                }
                else if (step == 2 && dortatec.Velocity.X == 0)
                {
                    // Standing still in the dummy, he fires.
                    MouseButton(true);
                    // Pressed on the first frame his X velocity is 0 and released on the next, a
                    // single click made from inside the dummy.
                    step = 3;
                    stepFrame = g.Frame;
                }
                else if (step == 3 && g.Frame == stepFrame + 1)
                    MouseButton(false);
                else if (step == 3 && g.Frame == stepFrame + 30)
                {
                    dummyX = dummy.Position.X;
                    dortatecX = dortatec.Position.X;
                    // Thirty frames after the click both positions are noted and D is held; twenty
                    // frames later the dummy must have moved more than 25 pixels right while
                    // Dortatec has not moved at all.
                    Key(Keys.D, true);
                }
                else if (step == 3 && g.Frame == stepFrame + 50)
                {
                    dummyMovedRight = dummy.Position.X - dummyX;
                    dortatecMoved = dortatec.Position.X - dortatecX;
                    dummyY = dummy.Position.Y;
                    Key(Keys.W, true);
                }
                else if (step == 3 && g.Frame == stepFrame + 60)
                {
                    // Ten frames of W must lift the dummy more than 50 pixels; Y grows downward,
                    // so the rise is the earlier Y less the later one.
                    dummyRose = dummyY - dummy.Position.Y;
                    Key(Keys.W, false);
                    // Over platform 4, left of the door; D is still held.
                    g.Place(ENT_DUMMY, 1000, 64);
                    // No Exit follows step 4, so a TimedOut of false means the run ended without
                    // the script ending it, and the door contact is checked afterwards.
                    step = 4;
                }
            });

            Assert.False(game.TimedOut);
            Assert.Equal(4, step);
            Assert.True(game.Flag("b_dummy_controlled"));
            Assert.True(dummyMovedRight > 25);
            Assert.Equal(0, dortatecMoved);
            Assert.True(dummyRose > 50);
            Assert.True(game.HasEntityHitEntity(ENT_DUMMY, ENT_DOOR));
        }

        [Fact]
        public void TheDummyPoundsDortatecAndTheGameEnds()
        {
            int deadAt = 0;
            string squash = null;
            ScriptedGame game = Play(900, g =>
            {
                // The dummy walks right along platform 3 into Dortatec.
                if (g.Frame == 1)
                    g.Place(ENT_DORTATEC, 400, 264);
                // Catches the death frame and Dortatec's animation only once, on the first frame
                // the flag is set.
                if (deadAt == 0 && g.Flag("b_dortatecDead"))
                {
                    deadAt = g.Frame;
                    squash = g.Character(ENT_DORTATEC).Sprite.CurrentAnimationName;
                }
            });

            Assert.False(game.TimedOut);
            Assert.True(deadAt > 0);
            Assert.Equal("dortatec_squashed_left", squash);
            Assert.Equal("pound_dortatec_right", game.Character(ENT_DUMMY).Sprite.CurrentAnimationName);
            // With no Exit in the script, the run is expected to end 295 to 305 frames after the
            // death, about 5 seconds at 60 frames a second.
            Assert.InRange(game.Frame - deadAt, 295, 305);
        }

        [Fact]
        public void TheFacepalmChargesAndThrowsDortatecToHisDeath()
        {
            bool charged = false;
            ScriptedGame game = Play(900, g =>
            {
                KCharacter facepalm = g.Character(ENT_FACEPALM);
                // Dortatec drops onto platform 4.
                if (g.Frame == 1)
                    g.Place(ENT_DORTATEC, 700, 100);
                // The charge is recognised as the facepalm having a top speed of 1500 while it
                // shows "fist_left"; one such frame is enough.
                if (facepalm.MaxXSpeed == 1500 && facepalm.Sprite.CurrentAnimationName == "fist_left")
                    charged = true;
            });

            Assert.False(game.TimedOut);
            Assert.True(charged);
            Assert.True(game.Flag("b_facepalm_hit"));
            Assert.True(game.Flag("b_dortatecDead"));
            Assert.False(game.Character(ENT_DORTATEC).Active);
            Assert.Equal(0, game.Character(ENT_DORTATEC).Position.X);
        }

        [Fact]
        public void F1TogglesTheInfoOverlay()
        {
            bool shownWhileHeld = false, overlayDrawn = false, clearedAfterSecondPress = true;
            ScriptedGame game = Play(60, g =>
            {
                if (g.Frame == 1)
                    Key(Keys.F1, true);
                if (g.Frame == 5)
                {
                    shownWhileHeld = g.Flag("b_showInfo");
                    g.CaptureNextDraw = true;
                }
                if (g.Frame > 5 && g.Screen != null && !overlayDrawn)
                {
                    // Scans the 100 by 20 block from (10, 10) of the captured frame for any pixel
                    // with red above 128.
                    for (int x = 10; x < 110; x++)
                        for (int y = 10; y < 30; y++)
                            overlayDrawn |= g.Pixel(x, y).R > 128;
                    Key(Keys.F1, false);
                }
                // The second press waits until the game's own newKeyState shows F1 up, so the game
                // sees a fresh press rather than one long hold; from then on F1 stays down through
                // frame 45.
                if (overlayDrawn && !g.Field<KeyboardState>("newKeyState").IsKeyDown(Keys.F1) && g.Frame < 40)
                    Key(Keys.F1, true);
                if (g.Frame == 45)
                {
                    clearedAfterSecondPress = g.Flag("b_showInfo");
                    g.Exit();
                }
            });

            Assert.True(shownWhileHeld);
            Assert.True(overlayDrawn);
            Assert.False(clearedAfterSecondPress);
        }

        [Fact]
        public void EscapeQuits()
        {
            ScriptedGame game = Play(60, g =>
            {
                if (g.Frame == 2)
                    Key(Keys.Escape, true);
            });
            // Released after Play returns, because the script stops being called once the game
            // quits.
            Key(Keys.Escape, false);

            Assert.False(game.TimedOut);
            Assert.True(game.Frame < 6);
        }

        [Fact]
        public void TheXBox360PadPlaysTheGame()
        {
            VirtualXBox360Pad pad = null;
            float startX = 0, walkedLeft = 0;
            double aim = 0;
            int bolts = 0;
            bool overlay = false;
            KMode modeAfterTrigger = KMode.OnGround;
            ScriptedGame game = Play(120, g =>
            {
                KCharacter dortatec = g.Character(ENT_DORTATEC);
                switch (g.Frame)
                {
                    case 1:
                        // Made on frame 1 inside the running game, where SDL has already been
                        // started, as the pad needs.
                        pad = new VirtualXBox360Pad();
                        break;
                    case 3:
                        startX = dortatec.Position.X;
                        // The left stick held fully left from frame 3 to frame 12 must walk him
                        // more than 60 pixels left.
                        pad.SetAxis(VirtualXBox360Pad.AxisLeftX, -1);
                        break;
                    case 13:
                        walkedLeft = startX - dortatec.Position.X;
                        pad.SetAxis(VirtualXBox360Pad.AxisLeftX, 0);
                        // 30 degrees up and to the right: SDL's stick Y points down.
                        pad.SetAxis(VirtualXBox360Pad.AxisRightX, 0.866f);
                        // (0.866, -0.5) is cos 30° and minus sin 30°; with SDL's Y pointing down,
                        // that aims 30 degrees above the right, which is read back as eye_angle on
                        // frame 16.
                        pad.SetAxis(VirtualXBox360Pad.AxisRightY, -0.5f);
                        break;
                    case 16:
                        aim = g.Field<double>("eye_angle");
                        // A is held for three frames and must leave one bolt; Y is then held for
                        // three frames and must turn the info flag on.
                        pad.SetButton(VirtualXBox360Pad.ButtonA, true);
                        break;
                    case 19:
                        bolts = g.ActiveBolts();
                        pad.SetButton(VirtualXBox360Pad.ButtonA, false);
                        pad.SetButton(VirtualXBox360Pad.ButtonY, true);
                        break;
                    case 22:
                        overlay = g.Flag("b_showInfo");
                        pad.SetButton(VirtualXBox360Pad.ButtonY, false);
                        // SetAxis turns a trigger's 1 into 1 × 2 - 1 = 1, full scale 32767, and
                        // its 0 into -1, or -32767; held for four frames, the trigger must leave
                        // him off the ground.
                        pad.SetAxis(VirtualXBox360Pad.AxisLeftTrigger, 1);
                        break;
                    case 26:
                        modeAfterTrigger = dortatec.Mode;
                        pad.SetAxis(VirtualXBox360Pad.AxisLeftTrigger, 0);
                        // Back is pressed and never released, so a TimedOut of false means it
                        // ended the game.
                        pad.SetButton(VirtualXBox360Pad.ButtonBack, true);
                        break;
                }
            });
            // The null check covers a run that ended before frame 1; otherwise the pad is detached
            // through OnGameThread once the run is over.
            if (pad != null)
                OnGameThread(() => { pad.Detach(); return 0; });

            Assert.True(walkedLeft > 60);
            Assert.Equal(30, aim, 0);
            Assert.Equal(1, bolts);
            Assert.True(overlay);
            Assert.NotEqual(KMode.OnGround, modeAfterTrigger);
            Assert.False(game.TimedOut);
        }
    }
}
