/*
 * Turns a list of control points into a dense, Catmull-Rom-smoothed polyline and answers queries
 * along it. Initialize samples the curve into points and stores per-segment lengths and their sum.
 * The query methods map a normalised index from 0 to 1 onto that polyline by multiplying it by
 * points.Length, giving a segment number and a fraction within it. Points are kept in local space,
 * and results are converted to world space through the transform.
 */
using UnityEngine;
using System.Collections;
using System;

namespace BookPlayer.Components
{
    public class SplineComponent : BaseComponent
    {
        [NonSerialized]
        public UnityEngine.Vector3[] points;
        [NonSerialized]
        public float[] length;
        [NonSerialized]
        public float totalLength;
        [NonSerialized]
        public bool closed;

        /// <summary>
        /// The index is scaled by points.Length, and the fraction selects a point between
        /// neighbours. For example, with 11 points, 0.5 gives 5.5, a midpoint lerp between
        /// points[5] and points[6].
        /// </summary>
        public UnityEngine.Vector3 GetPointAt(float index) {
            if (points.Length == 0) {
                return UnityEngine.Vector3.zero;
            }

            if (points.Length == 1) {
                return points[0];
            }

            float i = points.Length * Mathf.Clamp01(index);
            int p = Mathf.FloorToInt(i) % points.Length;
            Vector3 prev = points[p];
            
            // The last point has no segment after it, so it is returned without interpolation.
            if (p == points.Length - 1) {
                return transform.TransformPoint(prev);
            }

            Vector3 next = points[(p + 1) % points.Length];

            return transform.TransformPoint(Vector3.Lerp(prev, next, i % 1));
        }

        /// <summary>
        /// The rotation turns dir onto the current segment's direction. At the last point the
        /// neighbour used is the previous point instead of the next one.
        /// </summary>
        public UnityEngine.Quaternion GetRotationAt(float index, Vector3 dir) {
            if (points.Length <= 1) {
                return UnityEngine.Quaternion.identity;
            }

            float i = points.Length * Mathf.Clamp01(index);
            int p = Mathf.FloorToInt(i) % points.Length;
            Vector3 prev = points[p];
            Vector3 next = points[p + (p == points.Length - 1 ? -1 : 1)];

            return UnityEngine.Quaternion.FromToRotation(dir, next - prev);
        }

        public UnityEngine.Vector3 GetClosestPoint(Vector3 point, out float index, out float olength, out float distance) {
            // Work is done in local space, so the distance returned is in local units.
            point = transform.InverseTransformPoint(point);

            float minDist = float.MaxValue;
            Vector3 minPoint = Vector3.zero;
            float minIndex = -1;
            float minLength = 0;

            float len = 0;

            // Closed splines also test the wrap segment from the last point back to the first.
            for (int i = 0, imax = points.Length - (closed ? 0 : 1); i < imax; i++) {
                Vector3 prevPoint = points[i];
                Vector3 nextPoint = points[(i + 1) % points.Length];

                Vector3 dir = nextPoint - prevPoint;
                float segLen = length[i];
                dir.Normalize();
                // The query point is projected onto the segment and clamped to it. For example, in
                // segment 2 with length 4, a projection of 1 gives index 2.25 and arc length equal
                // to the earlier segments plus 1.
                float p = Vector3.Dot(point - prevPoint, dir);
                p = Mathf.Clamp(p, 0, segLen);
                Vector3 pointAt = prevPoint + dir * p;
                float index_ = i + p / segLen;
                float distance_ = (point - pointAt).magnitude;
                float length_ = len + p;

                if (distance_ < minDist) {
                    minDist = distance_;
                    minPoint = pointAt;
                    minIndex = index_;
                    minLength = length_;
                }
                len += segLen;
            }

            distance = minDist;
            // The segment index is normalised by points.Length to match the index used by
            // GetPointAt.
            index = minIndex/points.Length%1;
            olength = minLength;

            return transform.TransformPoint(minPoint);
        }

        /// <summary>
        /// Walks the segments, subtracting each length until the remainder fits. With equal
        /// segments of length 2, len 3 ends in segment 1 at half way, giving (1 + 0.5) /
        /// points.Length. Lengths beyond the total return 1.
        /// </summary>
        public float LengthToIndex(float len) {
            
            for (int i = 0; i < points.Length; i++) {
                float segLen = length[i];

                if (len <= segLen) {
                    return (i + len/segLen)/points.Length;
                }
                len -= segLen;
            }
            return 1.0f;
        }

        /// <summary>
        /// This is the inverse of LengthToIndex: the lengths of whole segments before the target
        /// are summed, plus a fraction of the target segment. Indexes past the last segment return
        /// totalLength.
        /// </summary>
        public float IndexToLength(float index) {
            float i = index * points.Length;
            int segment = Mathf.FloorToInt(i);
            float len = 0;

            for (int j = 0; j < points.Length; j++) {
                if (j == segment) {
                    return len + length[j] * (i % 1);
                }
                len += length[j];
            }
            return totalLength;
        }

        /// <summary>
        /// Catmull-Rom cubic with tangents (p2 - p0)/2 and (p3 - p1)/2. It returns p1 at t = 0 and
        /// p2 at t = 1.
        /// </summary>
        private float Interpolate(float p0, float p1, float p2, float p3, float t) {
            float a = (p2 - p0) * 0.5f;
            float b = (p3 - p1) * 0.5f;
            float t2 = t * t;
            float t3 = t * t2;

            return (2 * p1 - 2 * p2 + a + b) * t3 + (-3 * p1 + 3 * p2 - 2 * a - b) * t2 + a * t + p1;
        }

        private Vector3 GetInterpolatedPoint(Vector3[] points, float t, bool closed) {
            // Open curves have n-1 spans and closed curves have n, with the closed one wrapping
            // back to the start. For example, 4 open points at t = 0.5 give index 1.5, the
            // midpoint of the span from points[1] to points[2].
            float index = (points.Length - (closed ? 0 : 1)) * t;
            int intIndex = Mathf.FloorToInt(index);
            float mod = index - intIndex;
            Vector3 p0, p1, p2, p3;
            if (closed) {
                // Non-positive indexes are shifted up by a multiple of the point count so the
                // modulo lookups stay in range.
                intIndex += (intIndex > 0 ? 0 : (Mathf.FloorToInt(Mathf.Abs(intIndex)/points.Length) + 1) * points.Length);

                p0 = points[(intIndex - 1 + points.Length) % points.Length];
                p1 = points[intIndex % points.Length];
                p2 = points[(intIndex + 1) % points.Length];
                p3 = points[(intIndex + 2) % points.Length];
            } else {
                // At the open ends the missing neighbours repeat the first or last point, so the
                // curve still passes through the endpoints.
                p0 = points[(intIndex == 0 ? intIndex : intIndex - 1) % points.Length];
                p1 = points[intIndex % points.Length];
                p2 = points[(intIndex > points.Length - 2 ? points.Length - 1 : intIndex + 1) % points.Length];
                p3 = points[(intIndex > points.Length - 3 ? points.Length - 1 : intIndex + 2) % points.Length];
            }

            return new Vector3(
                Interpolate(p0.x, p1.x, p2.x, p3.x, mod),
                Interpolate(p0.y, p1.y, p2.y, p3.y, mod),
                Interpolate(p0.z, p1.z, p2.z, p3.z, mod)
            );
        }

        public override void Initialize(Hashtable data)
        {
            Vector3[] gPoints = data.Get<Vector3[]>("points");
            // smooth, clamped to 1 to 50, is the number of samples per control point. Adding one
            // extra sample makes t run from 0 to 1 inclusive. For example, 4 points with smooth 5
            // give 21 samples.
            int smooth = Mathf.Clamp(data.GetInt("smooth", 1), 1, 50);
            closed = data.Get<bool>("closed", false);

            int lenght = smooth * gPoints.Length;
            points = new Vector3[lenght + 1];
            for (int i = 0; i <= lenght; i++) {
                points[i] = GetInterpolatedPoint(gPoints, 1.0f * i/lenght, closed);
            }

            totalLength = 0f;
            length = new float[points.Length];
            
            // The last entry has no following segment and stays zero. The other entries hold the
            // distance to the next sample.
            length[points.Length - 1] = 0;
            for (int i = 0, imax = points.Length-1; i < imax; i++) {
                float l = Vector3.Distance(points[i + 1], points[i]);
                length[i] = l;
                totalLength += l;
            }
        }
    }
}
