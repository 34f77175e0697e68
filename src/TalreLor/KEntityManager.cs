/*
 * Moves rectangular entities by their velocities and finds contacts between them, one axis at a
 * time. MoveEntities steps each active entity whose Type is "entity" first along X, then along Y
 * from the X-resolved position. Each step sweeps a rectangle over the old and new spots and tests
 * it against every other active entity with the four edge checks. When either entity blocks, it
 * snaps the mover flush and zeroes that velocity component, and it records the contact on both
 * entities' flags and hit lists. Each frame, ClearCollisionInfo must run before MoveEntities, and
 * KeepEntityInBounds after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TalreLor
{

    /// <summary>
    /// Float rectangle stored as origin and size, with edges derived from them: (2, 3, 10, 4) has R
    /// 12 and B 7.
    /// </summary>
    public struct FRectangle
    {
        public float X, Y, W, H;

        public FRectangle(float x, float y, float w, float h)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
        }

        public float L { get { return X; } }
        public float T { get { return Y; } }
        public float R { get { return X + W; } }
        public float B { get { return Y + H; } }

    }



    class KEntityManager
    {
        /// <summary>
        /// The same list object the caller passed in, so entities the caller adds or toggles are
        /// seen on the next pass; entities are addressed by index into it.
        /// </summary>
        public List<TalreLorEntity> entities;

        public KEntityManager(List<TalreLorEntity> entityList)
        {
            entities = entityList;
        }

        /// <summary>
        /// Clears side flags and hit lists on every entity, active or not; extent flags are left
        /// alone, since each axis move resets its own pair.
        /// </summary>
        public void ClearCollisionInfo()
        {
            for(int i = 0; i < entities.Count; i++)
            {
                entities[i].ClearAllHitLists();
                entities[i].ResetHitChecks();
            }
        }

        /// <summary>
        /// gt scales velocity, so VelX 50 and gt 0.5 move an entity 25 units. Entities move in list
        /// order, so later ones test against positions and hit lists already changed earlier in the
        /// same pass. Entities of other types never move but are still collided against.
        /// </summary>
        public void MoveEntities(float gt)
        {
            for(int i = 0; i < entities.Count; ++i)
            {
                if (!entities[i].Active) continue;

                if (entities[i].Type == "entity" ) 
                {
                    MoveEntityX(i, gt); // Move and check collisions
                    MoveEntityY(i, gt);
                }
            }
        }

        /// <summary>
        /// Returns the smallest rectangle holding both: (0, 0, 10, 10) and (5, 2, 10, 10) give L 0,
        /// T 0, R 15, B 12, so (0, 0, 15, 12).
        /// </summary>
        public FRectangle MergeRectangles(FRectangle rectOne, FRectangle rectTwo)
        {
            FRectangle merged = new FRectangle();
            float newTop, newLeft, newBottom, newRight;

            // newLeft
            if (rectOne.L < rectTwo.L)
                newLeft = rectOne.L;
            else
                newLeft = rectTwo.L;

            // newRight
            if (rectOne.R > rectTwo.R)
                newRight = rectOne.R;
            else
                newRight = rectTwo.R;

            // newTop
            if (rectOne.T < rectTwo.T)
                newTop = rectOne.T;
            else
                newTop = rectTwo.T;

            // newBottom
            if (rectOne.B > rectTwo.B)
                newBottom = rectOne.B;
            else
                newBottom = rectTwo.B;

            float newWidth = newRight - newLeft;
            float newHeight = newBottom - newTop;

            merged = new FRectangle(newLeft, newTop, newWidth, newHeight);


            return merged;
        }

        /// <summary>
        /// Returns B's right edge when A's left edge lies strictly inside B horizontally, or A spans
        /// B from side to side so that a fast sweep cannot pass through a thin B, and the two
        /// overlap vertically. Otherwise it returns -1. All comparisons are strict, so flush
        /// edges do not count. Rectangles with identical top and bottom edges also fail the overlap
        /// test.
        /// </summary>
        private float CheckLeft(FRectangle rectA, FRectangle rectB)
        {
            float result = -1;

            bool aTopInBTop = rectA.T > rectB.T && rectA.T < rectB.B;
            bool aBottomInBTop = rectA.B > rectB.T && rectA.B < rectB.B;
            bool bTopInATop = rectB.T > rectA.T && rectB.T < rectA.B;
            bool bBottomInATop = rectB.B > rectA.T && rectB.B < rectA.B;

            // If these rectangles are even in the same area
            if(aTopInBTop || aBottomInBTop || bTopInATop || bBottomInATop)
            {
                // The next second checks if there's info we need
                if((rectA.L < rectB.R && rectA.L > rectB.L) || (rectA.L < rectB.L && rectA.R > rectB.R))
                    result = rectB.R;
            }
            // For A (5, 0, 10, 10) and B (0, 2, 8, 4), B's top 2 lies inside A's span 0 to 10 and
            // A's left 5 is between 0 and 8, so 8 is returned.
            return result;
        }

        /// <summary>
        /// Mirror of CheckLeft. Returns B's left edge when A's right edge lies strictly inside B or
        /// A spans B, or -1.
        /// </summary>
        private float CheckRight(FRectangle rectA, FRectangle rectB)
        {
            float result = -1;

            bool aTopInBTop = rectA.T > rectB.T && rectA.T < rectB.B;
            bool aBottomInBTop = rectA.B > rectB.T && rectA.B < rectB.B;
            bool bTopInATop = rectB.T > rectA.T && rectB.T < rectA.B;
            bool bBottomInATop = rectB.B > rectA.T && rectB.B < rectA.B;

            // If these rectangles are even in the same area
            if (aTopInBTop || aBottomInBTop || bTopInATop || bBottomInATop)
            {
                // The next second checks if there's info we need
                if ((rectA.R > rectB.L && rectA.R < rectB.R) || (rectA.L < rectB.L && rectA.R > rectB.R))
                    result = rectB.L;
            }
            // For A (0, 0, 10, 10) and B (8, 2, 8, 4), B's top lies inside A and A's right 10 is
            // between 8 and 16, so 8 is returned.
            return result;
        }

        /// <summary>
        /// Returns B's bottom edge when A's top lies strictly inside B vertically, or A spans B from
        /// top to bottom, and they overlap horizontally, or -1.
        /// </summary>
        private float CheckUp(FRectangle rectA, FRectangle rectB)
        {
            float result = -1;

            bool aLeftInBLeft = rectA.L > rectB.L && rectA.L < rectB.R;
            bool aRightInBLeft = rectA.R > rectB.L && rectA.R < rectB.R;
            bool bLeftInARight = rectB.L > rectA.L && rectB.L < rectA.R;
            bool bRightInARight = rectB.R > rectA.L && rectB.R < rectA.R;

            // If these rectangles are even in the same area
            if (aLeftInBLeft || aRightInBLeft || bLeftInARight || bRightInARight)
            {
                // The next second checks if there's info we need
                if ((rectA.T < rectB.B && rectA.T > rectB.T) || (rectA.T < rectB.T && rectA.B > rectB.B))
                    result = rectB.B;
            }
            // For A (0, 5, 10, 10) and B (2, 0, 4, 8), B's left 2 lies inside A's span and A's top
            // 5 is between 0 and 8, so 8 is returned.
            return result;
        }

        /// <summary>
        /// Returns B's top edge when A's bottom lies strictly inside B vertically, or A spans B from
        /// top to bottom, and they overlap horizontally, or -1.
        /// </summary>
        private float CheckDown(FRectangle rectA, FRectangle rectB)
        {
            float result = -1;

            bool aLeftInBLeft = rectA.L > rectB.L && rectA.L < rectB.R;
            bool aRightInBLeft = rectA.R > rectB.L && rectA.R < rectB.R;
            bool bLeftInARight = rectB.L > rectA.L && rectB.L < rectA.R;
            bool bRightInARight = rectB.R > rectA.L && rectB.R < rectA.R;

            // If these rectangles are even in the same area
            if (aLeftInBLeft || aRightInBLeft || bLeftInARight || bRightInARight)
            {
                // The next second checks if there's info we need
                if ((rectA.B > rectB.T && rectA.B < rectB.B) || (rectA.T < rectB.T && rectA.B > rectB.B))
                    result = rectB.T;
            }
            // For A (0, 0, 4, 10) and B (2, 8, 10, 5), A's right 4 lies inside B's span and A's
            // bottom 10 is between 8 and 13, so 8 is returned.
            return result;

        }

        /// <summary>
        /// Works on a local copy of the position and writes it back only at the end, so every other
        /// entity is tested against the swept rectangle built before any snapping.
        /// </summary>
        private void MoveEntityX(int entIndex, float time)
        {
            if (!entities[entIndex].Active) return;

            Vector2 newPosition = Vector2.Zero;
            newPosition = entities[entIndex].Position;
            // For example, X 100, VelX -50 and time 0.5 give a target X of 75.
            newPosition.X += entities[entIndex].Velocity.X * time;

            // Flag collision on the entity if they hit... the extents.
            entities[entIndex].HitLeftExtents = false;
            entities[entIndex].HitRightExtents = false;
            // This only sets flags; KeepEntityInBounds does the clamping. The right limit
            // subtracts the width so that the right edge stays inside: with Extents.Right 800 and
            // width 32, any X above 768 is flagged.
            if (newPosition.X < entities[entIndex].Extents.Left)
                entities[entIndex].HitLeftExtents = true;
            else if (newPosition.X > entities[entIndex].Extents.Right - entities[entIndex].Dimensions.X) // -width
                entities[entIndex].HitRightExtents = true;

            FRectangle newRect, oldRect, collidedRect;
            oldRect = new FRectangle(entities[entIndex].Position.X, entities[entIndex].Position.Y, entities[entIndex].Dimensions.X, entities[entIndex].Dimensions.Y);
            newRect = new FRectangle(newPosition.X, newPosition.Y, entities[entIndex].Dimensions.X, entities[entIndex].Dimensions.Y);

            // Sweeping over both positions means a step that jumps past a thin entity still
            // overlaps it: old X 100, target 75 and width 10 give a sweep from 75 to 110.
            collidedRect = MergeRectangles(oldRect, newRect);

            for (int i = 0; i < entities.Count; ++i)
            {
                if (!entities[i].Active) continue;
                if (i == entIndex) continue;

                bool didLeftHit = false, didRightHit = false, blocking = false;

                FRectangle levelRect;
                levelRect = new FRectangle(entities[i].Position.X, entities[i].Position.Y, entities[i].Dimensions.X, entities[i].Dimensions.Y);

                float leftResult = CheckLeft(collidedRect, levelRect);

                if (leftResult > -1)
                {
                    if (entities[i].IsBlocking || entities[entIndex].IsBlocking)
                         blocking = true;

                    // The mover snaps only when moving toward the contact; a hit found while it is
                    // still or moving away is recorded without moving it.
                    if (entities[entIndex].Velocity.X < 0)
                    {
                        if (blocking)
                        {
                            blocking = false;
                            // This puts the mover's left edge on the other's right edge and stops
                            // its horizontal motion.
                            newPosition.X = leftResult;
                            entities[entIndex].VelX = 0;
                        }
                    }

                    entities[entIndex].LeftHit = true;
                    // The other entity is flagged on the opposite side.
                    entities[i].RightHit = true;
                    didLeftHit = true;
                }

                float rightResult = CheckRight(collidedRect, levelRect);

                if (rightResult > -1f)
                {
                    if (entities[i].IsBlocking || entities[entIndex].IsBlocking)
                        blocking = true;

                    if (entities[entIndex].Velocity.X > 0)
                    {
                        if (blocking)
                        {
                            blocking = false;
                            // Subtracting the width puts the mover's right edge, not its origin,
                            // on the other's left edge.
                            newPosition.X = rightResult - entities[entIndex].Dimensions.X;
                            entities[entIndex].VelX = 0;
                        }
                    }

                    entities[entIndex].RightHit = true;
                    entities[i].LeftHit = true;
                    didRightHit = true;
                }
                

                // A contact recorded earlier this frame, when entity i moved into this one,
                // carries over even if this sweep misses it. After snapping the edges are flush,
                // and the strict checks ignore flush edges.
                if (entities[i].rightHitList.Contains(entities[entIndex]))
                {
                    if (entities[i].RightHit)
                    {
                        entities[entIndex].LeftHit = true;
                        didLeftHit = true;
                    }
                }

                if (entities[i].leftHitList.Contains(entities[entIndex]))
                {
                    if (entities[i].LeftHit)
                    {
                        entities[entIndex].RightHit = true;
                        didRightHit = true;
                    }
                }

                // Hit lists stay symmetric, since a left hit on the mover is a right hit on the
                // other, and the Contains checks keep each pair listed once per frame.
                if (didLeftHit)
                {
                    if (!entities[entIndex].leftHitList.Contains(entities[i]))
                    {
                        entities[entIndex].leftHitList.Add(entities[i]);
                    }

                    if (!entities[i].rightHitList.Contains(entities[entIndex]))
                    {
                        entities[i].rightHitList.Add(entities[entIndex]);
                    }
                }

                if (didRightHit)
                {
                    if (!entities[entIndex].rightHitList.Contains(entities[i]))
                    {
                        entities[entIndex].rightHitList.Add(entities[i]);
                    }

                    if (!entities[i].leftHitList.Contains(entities[entIndex]))
                    {
                        entities[i].leftHitList.Add(entities[entIndex]);
                    }
                }
            }

            // Writing through Position also updates the integer Bounds, and MoveEntityY then
            // starts from this X-resolved position.
            entities[entIndex].Position = newPosition;
        }

        private void MoveEntityY(int entIndex, float time)
        {
            if (!entities[entIndex].Active) return;

            Vector2 newPosition = Vector2.Zero;
            newPosition = entities[entIndex].Position;
            newPosition.Y += entities[entIndex].Velocity.Y * time;

            // Flag collision on the entity if they hit... the extents.
            entities[entIndex].HitTopExtents = false;
            entities[entIndex].HitBottomExtents = false;
            // Same rule as the X pass: Top, and Bottom minus the height, bound the origin, and
            // only flags are set.
            if (newPosition.Y < entities[entIndex].Extents.Top)
                entities[entIndex].HitTopExtents = true;
            else if (newPosition.Y > entities[entIndex].Extents.Bottom - entities[entIndex].Dimensions.Y) // -height
                entities[entIndex].HitBottomExtents = true;

            FRectangle newRect, oldRect, collidedRect;
            oldRect = new FRectangle(entities[entIndex].Position.X, entities[entIndex].Position.Y, entities[entIndex].Dimensions.X, entities[entIndex].Dimensions.Y);
            newRect = new FRectangle(newPosition.X, newPosition.Y, entities[entIndex].Dimensions.X, entities[entIndex].Dimensions.Y);

            collidedRect = MergeRectangles(oldRect, newRect);

            for (int i = 0; i < entities.Count; ++i)
            {
                if (!entities[i].Active) continue;
                if (i == entIndex) continue;

                bool didTopHit = false, didBottomHit = false, blocking = false;

                FRectangle levelRect;
                levelRect = new FRectangle(entities[i].Position.X, entities[i].Position.Y, entities[i].Dimensions.X, entities[i].Dimensions.Y);

                float topResult = CheckUp(collidedRect, levelRect);

                if (topResult > -1)
                {
                    if (entities[i].IsBlocking || entities[entIndex].IsBlocking)
                        blocking = true;

                    // Negative Y velocity means moving toward smaller Y, so the mover's top is
                    // snapped to the other's bottom edge.
                    if (entities[entIndex].Velocity.Y < 0)
                    {
                        if (blocking)
                        {
                            blocking = false;
                            newPosition.Y = topResult;
                            entities[entIndex].VelY = 0;
                        }
                    }

                    entities[entIndex].TopHit = true;
                    entities[i].BottomHit = true;
                    didTopHit = true;
                }

                float bottomResult = CheckDown(collidedRect, levelRect);

                if (bottomResult > -1f)
                {
                    if (entities[i].IsBlocking || entities[entIndex].IsBlocking)
                        blocking = true;

                    if (entities[entIndex].Velocity.Y > 0)
                    {
                        if (blocking)
                        {
                            blocking = false;
                            // For example, another entity's top at 300 and a mover height of 48
                            // place the mover at Y 252, resting on it.
                            newPosition.Y = bottomResult - entities[entIndex].Dimensions.Y;
                            entities[entIndex].VelY = 0;
                        }
                    }

                    entities[entIndex].BottomHit = true;
                    entities[i].TopHit = true;
                    didBottomHit = true;
                }

                // This carries over contacts from the other entity's own earlier move, as in the X
                // pass.
                if (entities[i].bottomHitList.Contains(entities[entIndex]))
                {
                    if (entities[i].BottomHit)
                    {
                        didTopHit = true;
                        entities[entIndex].TopHit = true;
                    }
                }

                if (entities[i].topHitList.Contains(entities[entIndex]))
                {
                    if (entities[i].TopHit)
                    {
                        didBottomHit = true;
                        entities[entIndex].BottomHit = true;
                    }
                }

                if (didBottomHit)
                {
                    if (!entities[entIndex].bottomHitList.Contains(entities[i]))
                    {
                        entities[entIndex].bottomHitList.Add(entities[i]);
                    }

                    if (!entities[i].topHitList.Contains(entities[entIndex]))
                    {
                        entities[i].topHitList.Add(entities[entIndex]);
                    }

                }

                if (didTopHit)
                {
                    if (!entities[entIndex].topHitList.Contains(entities[i]))
                    {
                        entities[entIndex].topHitList.Add(entities[i]);
                    }

                    if (!entities[i].bottomHitList.Contains(entities[entIndex]))
                    {
                        entities[i].bottomHitList.Add(entities[entIndex]);
                    }

                }

            }

            entities[entIndex].Position = newPosition;
        }

        /// <summary>
        /// Reads the extent flags left by this entity's last MoveEntityX and MoveEntityY, so it
        /// must follow MoveEntities. MoveEntities does not call it, so the caller chooses which
        /// entities to clamp.
        /// </summary>
        public void KeepEntityInBounds(int entIndex)
        {
            Vector2 newPosition = entities[entIndex].Position;

            // Left is checked before right and top before bottom, but the move methods set at most
            // one flag of each pair.
            if (entities[entIndex].HitLeftExtents)
            {
                newPosition.X = entities[entIndex].Extents.Left;
                entities[entIndex].VelX = 0;
            }
            else if (entities[entIndex].HitRightExtents)
            {
                newPosition.X = entities[entIndex].Extents.Right - entities[entIndex].Dimensions.X;
                entities[entIndex].VelX = 0;
            }


            if (entities[entIndex].HitTopExtents)
            {
                newPosition.Y = entities[entIndex].Extents.Top;
                entities[entIndex].VelY = 0;
            }
            else if (entities[entIndex].HitBottomExtents)
            {
                // The far edges subtract the size, so with Extents.Bottom 600 and height 48 the
                // entity lands at Y 552.
                newPosition.Y = entities[entIndex].Extents.Bottom - entities[entIndex].Dimensions.Y;
                entities[entIndex].VelY = 0;
            }

            entities[entIndex].Position = newPosition;
        }

    }

}
