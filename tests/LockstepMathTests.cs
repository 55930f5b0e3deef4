/*
 * Checks fixed-point maths in which 1000 stands for 1. It covers vector scaling and division, dot
 * products, lengths, square roots, whole-degree sine and cosine in thousandths, and angles in
 * millidegrees.
 */
using Dalvodor.Lockstep.Math;
using Xunit;

namespace Siege.Tests
{
    public class LockstepMathTests
    {
        [Fact]
        public void VectorScalarsAndDotProductsAreReadAtScaleThousand()
        {
            var v = new Vector2Fixed(3000, 4000);

            // Scalars are fixed too: 3000 × 500 / 1000 = 1500 halves the vector, and so does 3000
            // × 1000 / 2000 = 1500.
            Assert.Equal(new Vector2Fixed(1500, 2000), v * 500L);
            Assert.Equal(new Vector2Fixed(1500, 2000), v / 2000L);
            // The dot product is 3000×3000 + 4000×4000 = 25,000,000, rescaled by 1000 to 25000
            // (25.0); the length is 5.0 and the unit vector is (0.6, 0.8).
            Assert.Equal(25000L, v * v);
            Assert.Equal(25000L, v.LengthSquared);
            Assert.Equal(5000L, v.Length);
            Assert.Equal(new Vector2Fixed(600, 800), v.Normalized);
            Assert.Equal(Vector2Fixed.Zero, Vector2Fixed.Zero.Normalized);
        }

        [Fact]
        public void SquareRootsFloorAndTakeFixedPointSquares()
        {
            // The square root of 2.0 floors to 1.414. Plain ISqrt floors 8 to 2 and takes
            // long.MaxValue without overflow.
            Assert.Equal(1414L, 2000L.ISqrtFixed());
            Assert.Equal(0L, 0L.ISqrtFixed());
            Assert.Equal(2L, 8L.ISqrt());
            Assert.Equal(3037000499L, long.MaxValue.ISqrt());
        }

        [Theory]
        [InlineData(0, 0, 1000)]
        [InlineData(90, 1000, 0)]
        [InlineData(210, -500, -866)]
        [InlineData(-90, -1000, 0)]
        [InlineData(450, 1000, 0)]
        [InlineData(-721, -17, 1000)]
        public void TrigTakesAnyWholeDegreeAndReturnsThousandths(int degrees, int sin, int cos)
        {
            // Angles wrap: 450 acts as 90, and -721 as -1, which gives sin -0.017 and cos 1.000.
            Assert.Equal(sin, Trig.Sin(degrees));
            Assert.Equal(cos, Trig.Cos(degrees));
        }

        [Theory]
        [InlineData(0, 1000, 0)]
        [InlineData(1000, 0, 90000)]
        [InlineData(0, -1000, 180000)]
        [InlineData(-1000, 0, -90000)]
        [InlineData(0, 0, 0)]
        public void HeadingIsCompassMillidegreesFromPlusY(long dx, long dy, long heading)
        {
            // Only the offset counts, so the start point is arbitrary. West gives -90000, not
            // 270000, and a zero offset gives 0.
            var from = new Vector2Fixed(700, -300);
            Assert.Equal(heading, Vector2Fixed.Heading(from, from + new Vector2Fixed(dx, dy)));
        }

        [Fact]
        public void Atan2IsMillidegreesFromPlusXCounterClockwise()
        {
            // The first argument acts as y: (500, 866) gives 30°, and (-1, 1000) gives about
            // -0.057°, which is -57 millidegrees give or take one.
            Assert.InRange(Trig.Atan2Deg(500, 866), 29999L, 30001L);
            Assert.InRange(Trig.Atan2Deg(1000, -1000), 134999L, 135001L);
            Assert.InRange(Trig.Atan2Deg(-1, 1000), -58L, -57L);
        }
    }
}
