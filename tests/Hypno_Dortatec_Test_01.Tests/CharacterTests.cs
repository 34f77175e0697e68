/*
 * Drives single KCharacter instances through Update with hand-set modes, flags and hit lists, and
 * checks jumping, falling, landing, resistance and gravity-free movement by the velocities that
 * result; the expected numbers fit a gravity of 2000 per second, as 500 + 2000 × 0.1 = 700.
 */
using Microsoft.Xna.Framework;
using TalreLor;
using Xunit;

namespace Hypno_Dortatec_Test_01.Tests
{
    public class CharacterTests
    {
        private static GraphicsDeviceManager graphics;

        /// <summary>
        /// A KCharacter needs a graphics device; it borrows that of a game that has run.
        /// </summary>
        private static KCharacter Character(KMode mode, float velX, float velY)
        {
            // The device comes from a one-frame game run and is kept in the static field, so only
            // the first character made in this class plays a game.
            if (graphics == null)
                graphics = ScriptedGame.Play(1, g => { }).Field<GraphicsDeviceManager>("graphics");
            KCharacter character = ScriptedGame.OnGameThread(() =>
                new KCharacter(graphics, new Vector2(100, 100), new Vector2(48, 48), new Vector2(velX, velY)));
            character.AllowGravity = true;
            character.Mode = mode;
            return character;
        }

        [Fact]
        public void AJumpFliesThenFalls()
        {
            KCharacter character = Character(KMode.Jumping, 0, 0);
            character.Jump = true;

            character.Update(0.1f);
            Assert.Equal(KMode.Flying, character.Mode);
            Assert.False(character.Jump);
            // One 0.1-second step of gravity, 2000 × 0.1 = 200, added to the -800 the jump starts
            // with.
            Assert.Equal(-800 + 200, character.VelY, 3);

            character.Update(0.1f);
            Assert.Equal(KMode.Falling, character.Mode);
        }

        [Fact]
        public void AFallLandsOnlyOnAPlatformOrTheBottomEdge()
        {
            KCharacter character = Character(KMode.Falling, 0, 500);
            TalreLorEntity other = new TalreLorEntity();
            character.BottomHit = true;
            character.bottomHitList.Add(other);

            // The only entity below has no "platform" type, so the character is expected to keep
            // falling and gain 200, from 500 to 700.
            character.Update(0.1f);
            Assert.Equal(KMode.Falling, character.Mode);
            Assert.Equal(700, character.VelY, 3);

            other.Type = "platform";
            character.Update(0.1f);
            Assert.Equal(KMode.OnGround, character.Mode);
            // 200 rather than 700 + 200 = 900: the speed built up in the fall is expected to be
            // dropped on landing, which leaves one step of gravity.
            Assert.Equal(200, character.VelY, 3);

            KCharacter atBottom = Character(KMode.Falling, 0, 500);
            atBottom.HitBottomExtents = true;
            atBottom.Update(0.1f);
            Assert.Equal(KMode.OnGround, atBottom.Mode);
        }

        [Fact]
        public void TheFallSpeedIsCappedAtTheGravity()
        {
            KCharacter character = Character(KMode.Falling, 0, 1990);
            character.Update(0.1f);
            Assert.Equal(2000, character.VelY);
        }

        [Fact]
        public void ResistanceStopsAWalkerAndASideEdgeStopsHimAtOnce()
        {
            KCharacter sliding = Character(KMode.OnGround, -500, 0);
            sliding.Update(0.1f);
            // Resistance of 1500 per second gives -500 + 150 = -350; a further 0.3 s would carry
            // it on to +100, so expecting exactly 0 checks that it stops at zero and does not
            // reverse.
            Assert.Equal(-350, sliding.VelX, 3);
            sliding.Update(0.3f);
            Assert.Equal(0, sliding.VelX);

            KCharacter walking = Character(KMode.OnGround, 0, 0);
            walking.Moving = KDirection.Right;
            walking.HitRightExtents = true;
            // With the right edge hit, VelX is expected to stay 0 even though Moving is Right.
            walking.Update(0.1f);
            Assert.Equal(0, walking.VelX);
        }

        [Fact]
        public void WithoutGravityItMovesOnlyWhileDirected()
        {
            KCharacter character = Character(KMode.OnGround, 0, 0);
            character.AllowGravity = false;

            character.Moving = KDirection.Up;
            character.Update(0.1f);
            // Up gives 300 straight up; after Stop both axes are expected to be zero within a
            // single step.
            Assert.Equal(new Vector2(0, -300), character.Velocity);

            character.Moving = KDirection.Stop;
            character.Update(0.1f);
            Assert.Equal(Vector2.Zero, character.Velocity);
        }
    }
}
