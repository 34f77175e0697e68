/*
 * Plays the real Game1 through ScriptedGame to check rules the jobs depend on: how an eye angle
 * maps to a numbered band and pose, how a bolt passes through the dummy's body, and how a dummy
 * touched from the air walks on.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using TalreLor;
using Xunit;
using static Hypno_Dortatec_Test_01.Tests.ScriptedGame;

namespace Hypno_Dortatec_Test_01.Tests
{
    /// <summary>
    /// The rules of Game1 that the jobs rest on.
    /// </summary>
    public class GameRuleTests
    {
        [Fact]
        public void EyeBandsCoverBothHalvesOfTheCircle()
        {
            // Each angle's band differs from the one before, so a band left stale shows.
            double[] angles = { 90, 0, 33.75, 11.25, 326.25, 360, 270, 348.75, 120, 191.25, 146.25, 213.75, 168.75, 269.9 };
            // On the right half, 90 gives band 1, 0 and 360 give band 3, and 270 gives band 5; the
            // left half mirrors it, with 120 at 1, 168.75 at 3 and 269.9 at 5.
            int[] bands = { 1, 3, 2, 3, 5, 3, 5, 4, 1, 4, 2, 5, 3, 5 };
            string[] poses = new string[angles.Length];
            int[] seen = new int[angles.Length];
            // The method is private, so it is found by reflection and invoked directly with
            // Dortatec and the eyes, once for each angle, all within frame 2.
            MethodInfo handleJoesStateChanges = typeof(Game1).GetMethod("HandleJoesStateChanges", BindingFlags.NonPublic | BindingFlags.Instance);
            Play(2, g =>
            {
                if (g.Frame != 2)
                    return;
                for (int i = 0; i < angles.Length; i++)
                {
                    g.SetField("eye_angle", angles[i]);
                    handleJoesStateChanges.Invoke(g, new object[] { g.Character(ENT_DORTATEC), g.Character(ENT_EYES) });
                    seen[i] = g.Field<int>("eye_angle_index");
                    poses[i] = g.Character(ENT_EYES).Sprite.CurrentAnimationName;
                }
            });

            Assert.Equal(bands, seen);
            // The first eight angles lie on the right half and the rest on the left; each pose
            // joins that side's prefix with its band, as in "eye_idle_right_0" + 3.
            for (int i = 0; i < angles.Length; i++)
                Assert.Equal((i < 8 ? "eye_idle_right_0" : "eye_idle_left_0") + bands[i], poses[i]);
        }

        [Fact]
        public void ABoltPassesTheDummysBodyAndEndsOnAPlatform()
        {
            int fireFrame = 0;
            bool endedOnPlatform = false, metTheBody = false, passed = false;
            ScriptedGame game = Play(300, g =>
            {
                TalreLorEntity bolt = g.Entities[ENT_BOLT_01];
                KCharacter dummy = g.Character(ENT_DUMMY);
                if (g.Frame == 1)
                {
                    // Straight down onto platform 3.
                    g.Place(ENT_DORTATEC, 620, 264);
                    g.PointAt(644, 400);
                }
                if (g.Frame == 3 || g.Frame == 4)
                    MouseButton(g.Frame == 3);
                if (g.Frame == 12)
                {
                    // By frame 12 the downward bolt is expected to have stopped: inactive and
                    // still above y 312.
                    endedOnPlatform = !bolt.Active && bolt.Position.Y < 312;
                    // Level to the left, under the head of the dummy walking toward him.
                    g.PointAt(444, 264);
                }
                // From frame 13 it fires once the dummy's X reaches 279; a nonzero fireFrame is
                // then taken to mean the shot is away.
                g.ClickWhen(g.Frame > 12 && dummy.Position.X >= 279, ref fireFrame);
                if (fireFrame > 0 && g.HasEntityHitEntity(ENT_BOLT_01, ENT_DUMMY))
                    metTheBody = true;
                // The run ends once the bolt, having touched the dummy, is left of it; the bolt
                // must still be active and the dummy not hypnotized.
                if (metTheBody && bolt.Position.X < dummy.Position.X)
                {
                    passed = bolt.Active;
                    g.Exit();
                }
            });

            Assert.True(endedOnPlatform);
            Assert.True(metTheBody);
            Assert.True(passed);
            Assert.False(game.Flag("b_dummy_hypnotized"));
        }

        [Fact]
        public void TheDummyTouchedFromTheAirWalksOn()
        {
            bool touchedInTheAir = false, dummyKeptWalking = true;
            ScriptedGame game = Play(150, g =>
            {
                KCharacter dortatec = g.Character(ENT_DORTATEC);
                KCharacter dummy = g.Character(ENT_DUMMY);
                if (g.Frame == 1)
                    g.Place(ENT_DORTATEC, 400, 264);
                // He jumps over the dummy walking toward him.
                if (dummy.Bounds.Right >= 370 && dortatec.Mode == KMode.OnGround && !touchedInTheAir)
                {
                    // W and A together jump him left over the dummy; the touchedInTheAir condition
                    // stops further jumps once a mid-air touch has been seen.
                    Key(Keys.W, true);
                    Key(Keys.A, true);
                }
                if (g.HasEntityHitEntity(ENT_DORTATEC, ENT_DUMMY))
                {
                    // One airborne contact is enough, but every frame of contact must find the
                    // dummy walking right.
                    touchedInTheAir |= dortatec.Mode != KMode.OnGround;
                    dummyKeptWalking &= dummy.Moving == KDirection.Right && dummy.Sprite.CurrentAnimationName == "walk_right";
                }
            });

            Assert.True(touchedInTheAir);
            Assert.True(dummyKeptWalking);
            Assert.False(game.Flag("b_startJoesDeath"));
        }
    }
}
