/*
 * Builds a KEntityManager over hand-made entities inside a 1000 by 1000 extent, runs one
 * ClearCollisionInfo and MoveEntities step, and checks the positions, velocities, hit flags and
 * per-side hit lists that blocking and non-blocking contacts leave on both entities.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TalreLor;
using Xunit;

namespace Hypno_Dortatec_Test_01.Tests
{
    public class EntityManagerTests
    {
        private static TalreLorEntity Entity(float x, float y, float w, float h, float velX, float velY, bool blocking)
        {
            TalreLorEntity entity = new TalreLorEntity(new Vector2(x, y), new Vector2(w, h), new Vector2(velX, velY));
            entity.Active = true;
            entity.IsBlocking = blocking;
            // Extents of 1000 by 1000 at the origin keep the edges out of the way in every test
            // except the one that moves entities past them.
            entity.Extents = new Rectangle(0, 0, 1000, 1000);
            return entity;
        }

        private static KEntityManager Move(float time, params TalreLorEntity[] entities)
        {
            KEntityManager manager = new KEntityManager(new List<TalreLorEntity>(entities));
            // Cleared first, so the hit lists hold only the contacts of this one move.
            manager.ClearCollisionInfo();
            manager.MoveEntities(time);
            return manager;
        }

        [Fact]
        public void ABlockingContactStopsTheMoverFlushOnEitherAxis()
        {
            TalreLorEntity walker = Entity(0, 0, 32, 32, 200, 0, false);
            TalreLorEntity wall = Entity(100, -10, 100, 60, 0, 0, true);
            TalreLorEntity faller = Entity(500, 300, 48, 48, 0, 200, false);
            TalreLorEntity floor = Entity(480, 400, 200, 100, 0, 0, true);

            // The walker's 200 × 0.5 = 100 would put its right side at 132, inside the wall that
            // starts at x 100, so it is expected flush at 100 - 32 = 68; the faller reaching 300 +
            // 100 = 400 overlaps the floor top at 400, so it rests at 400 - 48 = 352.
            Move(0.5f, walker, wall, faller, floor);

            Assert.Equal(new Vector2(68, 0), walker.Position);
            Assert.Equal(0, walker.VelX);
            Assert.Contains(wall, walker.rightHitList);
            Assert.Contains(walker, wall.leftHitList);
            Assert.Equal(new Vector2(500, 352), faller.Position);
            Assert.Equal(0, faller.VelY);
            Assert.Contains(floor, faller.bottomHitList);
            Assert.Contains(faller, floor.topHitList);
        }

        [Fact]
        public void AMoverThatSpansAThinObstacleInOneStepStillStopsAtIt()
        {
            TalreLorEntity faller = Entity(0, 0, 48, 48, 0, 200, false);
            TalreLorEntity thinFloor = Entity(-10, 60, 100, 8, 0, 0, true);
            TalreLorEntity riser = Entity(300, 300, 48, 48, 0, -200, false);
            TalreLorEntity thinCeiling = Entity(290, 240, 100, 8, 0, 0, true);
            TalreLorEntity rightWalker = Entity(500, 0, 32, 32, 200, 0, false);
            TalreLorEntity thinRightWall = Entity(550, -10, 8, 60, 0, 0, true);
            TalreLorEntity leftWalker = Entity(700, 300, 32, 32, -200, 0, false);
            TalreLorEntity thinLeftWall = Entity(650, 290, 8, 60, 0, 0, true);

            // Each mover covers 100 pixels and ends wholly past its 8-pixel obstacle, so no
            // overlap remains at its end position; the stops are still expected flush: 60 - 48 =
            // 12, 240 + 8 = 248, 550 - 32 = 518 and 650 + 8 = 658.
            Move(0.5f, faller, thinFloor, riser, thinCeiling, rightWalker, thinRightWall, leftWalker, thinLeftWall);

            Assert.Equal(new Vector2(0, 12), faller.Position);
            Assert.Contains(thinFloor, faller.bottomHitList);
            Assert.Equal(new Vector2(300, 248), riser.Position);
            Assert.Equal(new Vector2(518, 0), rightWalker.Position);
            Assert.Equal(new Vector2(658, 300), leftWalker.Position);
        }

        [Fact]
        public void NonBlockingContactsAreListedOnBothSidesUntilCleared()
        {
            TalreLorEntity bolt = Entity(0, 0, 32, 32, 200, 0, false);
            TalreLorEntity dummy = Entity(100, -10, 100, 60, 0, 0, false);

            KEntityManager manager = Move(0.5f, bolt, dummy);

            // A non-blocking dummy lets the bolt travel its full 100 pixels, while both entities
            // still record the contact on facing sides.
            Assert.Equal(new Vector2(100, 0), bolt.Position);
            Assert.True(bolt.RightHit && dummy.LeftHit);
            Assert.Equal(new[] { dummy }, bolt.rightHitList);
            Assert.Equal(new[] { bolt }, dummy.leftHitList);

            manager.ClearCollisionInfo();
            Assert.False(bolt.HasBeenHit || dummy.HasBeenHit);
            Assert.Empty(bolt.rightHitList);
            Assert.Empty(dummy.leftHitList);
        }

        [Fact]
        public void ExtentsAreFlaggedAndKeepEntityInBoundsClampsThem()
        {
            TalreLorEntity upLeft = Entity(5, 5, 32, 32, -100, -100, false);
            TalreLorEntity downRight = Entity(900, 900, 32, 32, 100, 100, false);

            // One second at 100 per second takes upLeft to 5 - 100 = -95 and downRight to 1000;
            // the edges are flagged, but the positions are left out of bounds.
            KEntityManager manager = Move(1, upLeft, downRight);

            Assert.True(upLeft.HitLeftExtents && upLeft.HitTopExtents);
            Assert.True(downRight.HitRightExtents && downRight.HitBottomExtents);
            Assert.Equal(new Vector2(-95, -95), upLeft.Position);

            // KeepEntityInBounds takes a list index, here 0 and 1 in the order given to Move; it
            // is expected to clamp to 0 on the low side and to 1000 - 32 = 968 on the high side,
            // and to zero the velocity.
            manager.KeepEntityInBounds(0);
            manager.KeepEntityInBounds(1);

            Assert.Equal(Vector2.Zero, upLeft.Position);
            Assert.Equal(Vector2.Zero, upLeft.Velocity);
            Assert.Equal(new Vector2(968, 968), downRight.Position);
            Assert.Equal(Vector2.Zero, downRight.Velocity);
        }

        [Fact]
        public void InactiveEntitiesAndOtherTypesDoNotMove()
        {
            TalreLorEntity walker = Entity(0, 0, 32, 32, 200, 0, false);
            TalreLorEntity inactiveWall = Entity(100, -10, 100, 60, 0, 0, true);
            inactiveWall.Active = false;
            TalreLorEntity inactiveMover = Entity(500, 500, 32, 32, 100, 0, false);
            inactiveMover.Active = false;
            TalreLorEntity platform = Entity(700, 700, 32, 32, 100, 0, false);
            platform.Type = "platform";

            // The inactive wall neither stops the walker nor records a hit, and the inactive mover
            // and the one typed "platform" keep their start positions despite their velocities.
            Move(0.5f, walker, inactiveWall, inactiveMover, platform);

            Assert.Equal(new Vector2(100, 0), walker.Position);
            Assert.False(walker.HasBeenHit || inactiveWall.HasBeenHit);
            Assert.Equal(new Vector2(500, 500), inactiveMover.Position);
            Assert.Equal(new Vector2(700, 700), platform.Position);
        }
    }
}
