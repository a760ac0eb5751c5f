using UnityEngine;

/// <summary>
/// Small maths helpers.
/// </summary>
public static class Maths
{
    /// <summary>
    /// A modulo that is never negative, e.g. Mod(-1, 12) is 11.
    /// </summary>
    public static int Mod(int a, int n)
    {
        return ((a % n) + n) % n;
    }

    /// <summary>
    /// The point at t along the cubic Bezier curve from p0 to p3 with control points p1 and p2.
    /// </summary>
    public static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1.0f - t;
        return (u * u * u * p0) + (3.0f * u * u * t * p1) + (3.0f * u * t * t * p2) + (t * t * t * p3);
    }

    /// <summary>
    /// A timing curve from (0,0) to (1,1) shaped by two control points, as in a CSS cubic-bezier.
    /// </summary>
    public class KeySpline
    {
        private Vector2 cp1;
        private Vector2 cp2;

        public KeySpline(Vector2 controlPoint1, Vector2 controlPoint2)
        {
            cp1 = controlPoint1;
            cp2 = controlPoint2;
        }

        /// <summary>
        /// The curve's y where its x is the given value (0 to 1).
        /// </summary>
        public float Bezier(float x)
        {
            x = Mathf.Clamp01(x);
            // Find the curve parameter whose x matches by bisection; x rises with it.
            float lo = 0.0f, hi = 1.0f, s = x;
            for (int i = 0; i < 24; ++i)
            {
                s = (lo + hi) * 0.5f;
                if (Coord(s, cp1.x, cp2.x) < x)
                {
                    lo = s;
                }
                else
                {
                    hi = s;
                }
            }
            return Coord(s, cp1.y, cp2.y);
        }

        private static float Coord(float s, float c1, float c2)
        {
            float u = 1.0f - s;
            return (3.0f * u * u * s * c1) + (3.0f * u * s * s * c2) + (s * s * s);
        }
    }
}
