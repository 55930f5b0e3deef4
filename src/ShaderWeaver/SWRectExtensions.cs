/*
 * Extension methods for Unity's Rect. They return the (xMin, yMin) corner or scale a rect's size
 * around a pivot point, by default its center, using either one factor or separate x and y
 * factors.
 */
using UnityEngine;

namespace ShaderWeaver
{
	public static class SWRectExtensions
	{
		public static Vector2 TopLeft(this Rect rect)
		{
            return new Vector2(rect.xMin, rect.yMin);
		}

        public static Rect ScaleSizeBy(this Rect rect, float scale) 
        {
            return ScaleSizeBy(rect, scale, rect.center);
        }

        public static Rect ScaleSizeBy(this Rect rect, float scale, Vector2 pivotPoint) 
        {
            // Moves the rect so the pivot sits at the origin, scales each edge, then moves it
            // back, which keeps the pivot fixed. For example, (0,0)-(2,2) scaled by 2 about (1,1)
            // becomes (-1,-1)-(3,3).
            Rect result = rect;
            result.x -= pivotPoint.x;
            result.y -= pivotPoint.y;
            result.xMin *= scale;
            result.xMax *= scale;
            result.yMin *= scale;
            result.yMax *= scale;
            result.x += pivotPoint.x;
            result.y += pivotPoint.y;
            return result;
        }

        public static Rect ScaleSizeBy(this Rect rect, Vector2 scale) 
        {
            return ScaleSizeBy(rect, scale, rect.center);
        }

        public static Rect ScaleSizeBy(this Rect rect, Vector2 scale, Vector2 pivotPoint) 
        {
            // Same steps as the uniform version, with scale.x applied to the x edges and scale.y
            // applied to the y edges.
            Rect result = rect;
            result.x -= pivotPoint.x;
            result.y -= pivotPoint.y;
            result.xMin *= scale.x;
            result.xMax *= scale.x;
            result.yMin *= scale.y;
            result.yMax *= scale.y;
            result.x += pivotPoint.x;
            result.y += pivotPoint.y;
            return result;
        }
	}
}
