/*
 * Draws debug gizmo shapes from line segments: a circle drawn as a polygon, and a line ending in a
 * two-stroke arrowhead.
 */
using UnityEngine;

namespace MeltaRa.Utillities
{
    public static class GizmosExtra
    {
        public static void GizmosDrawCircle(Vector3 position, Vector3 up, float size, int divisions)
        {
            var axis = Quaternion.Euler(90, 0, 0) * (up * size);
            for (int i = 0; i < divisions; ++i)
            {
                // Each step turns the radius vector by 360/divisions degrees about up; with 8
                // divisions that is 45 degrees per chord.
                var newAxis = Quaternion.AngleAxis(360.0f / divisions, up) * axis;
                Gizmos.DrawLine(position + axis, position + newAxis);
                axis = newAxis;
            }
        }

        public static void GizmosDrawArrow(Vector3 from, Vector3 to, float arrowSize)
        {
            Gizmos.DrawLine(from, to);
            var dir = to - from;
            dir = dir.normalized * arrowSize;
            // Both strokes rotate the direction about Z, so the head opens in the XY plane.
            Gizmos.DrawLine(to, to - Quaternion.Euler(0, 0, 45) * dir);
            Gizmos.DrawLine(to, to - Quaternion.Euler(0, 0, -45) * dir);
        }
    }
}
