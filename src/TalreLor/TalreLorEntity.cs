/*
 * Holds one movable rectangle's state for KEntityManager: float position, size and velocity, plus
 * an integer Bounds that the Position and Dimensions setters keep in step. It also holds an
 * Extents rectangle limiting movement, and the side contact flags and hit lists that the manager
 * writes during moves and clears each frame. A new entity is inactive and of type "entity", so it
 * must be set Active before the manager moves it or tests it for contact.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TalreLor
{
    public class TalreLorEntity
    {
        private int id = -1;
        private Vector2 position = Vector2.Zero;
        private Vector2 dimensions = Vector2.Zero;
        private Vector2 velocity = Vector2.Zero;
        /// <summary>
        /// Integer copy of position and size; the setters truncate, so X 10.7 becomes 10.
        /// </summary>
        private Rectangle bounds = Rectangle.Empty;
        private Rectangle extents = Rectangle.Empty;

        private bool leftHit = false;
        private bool topHit = false;
        private bool rightHit = false;
        private bool bottomHit = false;

        private bool hitLeftExtents = false;
        private bool hitTopExtents = false;
        private bool hitBottomExtents = false;
        private bool hitRightExtents = false;

        private bool isBlocking = false;
        private bool active = false;

        private string type = "entity";

        /// <summary>
        /// Other entities touching each side this frame; the manager keeps these lists symmetric
        /// and ClearAllHitLists empties them.
        /// </summary>
        public List<TalreLorEntity> leftHitList = new List<TalreLorEntity>();
        public List<TalreLorEntity> topHitList = new List<TalreLorEntity>();
        public List<TalreLorEntity> rightHitList = new List<TalreLorEntity>();
        public List<TalreLorEntity> bottomHitList = new List<TalreLorEntity>();

        // Properties

        public string Type { get { return type;  } set { type = value; } }
        public int ID { get { return id;  } set { id = value;  } }

        public bool LeftHit { get { return leftHit;  } set { leftHit = value; } }
        public bool TopHit { get { return topHit; } set { topHit = value; } }
        public bool RightHit { get { return rightHit;  } set { rightHit = value; } }
        public bool BottomHit { get { return bottomHit;  } set { bottomHit = value; } }
        /// <summary>
        /// True if any side was touched this frame; extent flags are not counted.
        /// </summary>
        public bool HasBeenHit { get {
                if(leftHit || topHit || rightHit || bottomHit)
                    return true;

                return false;
            } }

        public bool HitLeftExtents { get { return hitLeftExtents; } set { hitLeftExtents = value; } }
        public bool HitTopExtents { get { return hitTopExtents;  } set { hitTopExtents = value; } }
        public bool HitBottomExtents { get { return hitBottomExtents;  } set { hitBottomExtents = value; } }
        public bool HitRightExtents { get { return hitRightExtents;  } set { hitRightExtents = value; } }

        public bool IsBlocking { get { return isBlocking;  }
            set { isBlocking = value; } }

        public Vector2 Position { get { return position;  } set {
                position = value;
                bounds.X = (int)position.X;
                bounds.Y = (int)position.Y;
            } }
        public Vector2 Dimensions {
            get { return dimensions;  } set {
                dimensions = value;
                bounds.Width = (int)dimensions.X;
                bounds.Height = (int)dimensions.Y;
            }
        }
        public Vector2 Velocity { get { return velocity; } set { velocity = value; } }
        /// <summary>
        /// Vector2 is a struct, so Velocity.X cannot be assigned through the Velocity property;
        /// VelX and VelY change one component of the stored field.
        /// </summary>
        public float VelX {
            get { return velocity.X;  }
            set { velocity.X = value; }
        }
        public float VelY {
            get { return velocity.Y;  }
            set { velocity.Y = value; }
        }

        /// <summary>
        /// Only X and Y flow back to the position. Width and Height do not update Dimensions, which
        /// collision uses, so the two sizes can differ.
        /// </summary>
        public Rectangle Bounds {
            get { return bounds;  } set {
                bounds = value;
                position.X = bounds.X;
                position.Y = bounds.Y;
            }
        }

        public bool Active { get { return active;  } set { active = value;  } }

        public Rectangle Extents { get { return extents;  } set { extents = value; } }

        // Constructors
        public TalreLorEntity() { }

        /// <summary>
        /// The entity stays inactive, with empty Extents.
        /// </summary>
        public TalreLorEntity(Vector2 pos, Vector2 dim, Vector2 vel)
        {
            position = pos;
            dimensions = dim;
            velocity = vel;
            bounds = new Rectangle((int)position.X, (int)position.Y, (int)dimensions.X, (int)dimensions.Y);
        }

        /// <summary>
        /// Copies only geometry, velocity, Active and Extents. ID, Type, IsBlocking, hit flags and
        /// hit lists keep their defaults, so the copy starts non-blocking with empty lists.
        /// </summary>
        public TalreLorEntity(TalreLorEntity e)
        {
            position = e.position;
            dimensions = e.dimensions;
            velocity = e.velocity;
            active = e.active;
            bounds = e.bounds;
            extents = e.extents;
        }

        /// <summary>
        /// The axis moves in KEntityManager clear their own pair before testing, so flags on
        /// entities it does not move stay set until this runs.
        /// </summary>
        public void ResetExtentHitChecks()
        {
            hitTopExtents = false;
            hitLeftExtents = false;
            hitBottomExtents = false;
            hitRightExtents = false;
        }

        public void ResetHitChecks()
        {
            leftHit = false;
            topHit = false;
            rightHit = false;
            bottomHit = false;
        }

        public void ClearAllHitLists()
        {
            leftHitList.Clear();
            rightHitList.Clear();
            topHitList.Clear();
            bottomHitList.Clear();
        }
    }
}
