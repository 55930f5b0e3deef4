/*
 * Two mutable int fields with component-wise addition and absolute value; as a struct, each
 * assignment copies it, and the default value is (0, 0).
 */
using System;

namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// Integer pair used for grid box indices and offsets.
    /// </summary>
    [Serializable]
    public struct Vector2Int
    {
        public int X;
        public int Y;

        public Vector2Int(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Vector2Int Abs()
        {
            // Math.Abs throws OverflowException when a component is int.MinValue.
            return new Vector2Int(System.Math.Abs(X), System.Math.Abs(Y));
        }

        public static Vector2Int operator +(Vector2Int a, Vector2Int b)
        {
            return new Vector2Int(a.X + b.X, a.Y + b.Y);
        }
    }
}
