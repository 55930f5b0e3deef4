using System;

namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// Fixed-point 2D vector at scale 1000: 1000 is one Unity unit, and a scalar multiplied in or
    /// divided by is read at the same scale, so v * 500 halves v and v / 2000 halves it too. A
    /// dot product and LengthSquared are divided by 1000 to stay at that scale; Length and
    /// Normalized (length 1000) use exact integer square roots. Simulation Y is Unity's Z.
    /// </summary>
    [Serializable]
    public struct Vector2Fixed
    {
        public long X;
        public long Y;

        public static readonly Vector2Fixed Zero = new Vector2Fixed(0, 0);
        public static readonly Vector2Fixed Up = new Vector2Fixed(0, 1000);
        public static readonly Vector2Fixed Down = new Vector2Fixed(0, -1000);

        public Vector2Fixed(long x, long y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Takes Unity units, rounded to the nearest thousandth, e.g. 1.5 becomes 1500.
        /// </summary>
        public Vector2Fixed(float x, float y)
        {
            X = (long)System.Math.Round(x * 1000.0);
            Y = (long)System.Math.Round(y * 1000.0);
        }

        public long Length
        {
            get { return (X * X + Y * Y).ISqrt(); }
        }

        public long LengthSquared
        {
            get { return (X * X + Y * Y) / 1000L; }
        }

        /// <summary>
        /// Same direction at length 1000; the zero vector stays zero.
        /// </summary>
        public Vector2Fixed Normalized
        {
            get
            {
                long length = Length;
                if (length == 0)
                {
                    return Zero;
                }
                return new Vector2Fixed(X * 1000L / length, Y * 1000L / length);
            }
        }

        public Vector2Fixed Abs()
        {
            return new Vector2Fixed(System.Math.Abs(X), System.Math.Abs(Y));
        }

        /// <summary>
        /// Compass heading from one point to another in thousandths of a degree: 0 faces +Y and
        /// 90000 faces +X. It can be negative (down to -180000), and equal points give 0.
        /// </summary>
        public static long Heading(Vector2Fixed from, Vector2Fixed to)
        {
            return Trig.Atan2Deg(to.X - from.X, to.Y - from.Y);
        }

        public static long Distance(Vector2Fixed a, Vector2Fixed b)
        {
            return (a - b).Length;
        }

        /// <summary>
        /// Unity position on the ground plane: X stays X, Y becomes Z, both divided by 1000.
        /// </summary>
        public UnityEngine.Vector3 ToVector3()
        {
            return new UnityEngine.Vector3(X / 1000f, 0f, Y / 1000f);
        }

        public static Vector2Fixed operator +(Vector2Fixed a, Vector2Fixed b)
        {
            return new Vector2Fixed(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2Fixed operator -(Vector2Fixed a, Vector2Fixed b)
        {
            return new Vector2Fixed(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2Fixed operator -(Vector2Fixed a)
        {
            return new Vector2Fixed(-a.X, -a.Y);
        }

        public static Vector2Fixed operator *(Vector2Fixed a, long scalar)
        {
            return new Vector2Fixed(a.X * scalar / 1000L, a.Y * scalar / 1000L);
        }

        public static Vector2Fixed operator /(Vector2Fixed a, long scalar)
        {
            return new Vector2Fixed(a.X * 1000L / scalar, a.Y * 1000L / scalar);
        }

        /// <summary>
        /// Dot product at the fixed-point scale.
        /// </summary>
        public static long operator *(Vector2Fixed a, Vector2Fixed b)
        {
            return (a.X * b.X + a.Y * b.Y) / 1000L;
        }

        public static bool operator ==(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2Fixed && this == (Vector2Fixed)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7);
        }
    }

    /// <summary>
    /// Unity-side conversion back into the simulation's fixed point.
    /// </summary>
    public static class Vector3Extensions
    {
        /// <summary>
        /// Ground-plane point: X and Z in Unity units become X and Y times 1000.
        /// </summary>
        public static Vector2Fixed ToVector2Fixed(this UnityEngine.Vector3 vector)
        {
            return new Vector2Fixed(vector.x, vector.z);
        }
    }
}
