/*
 * Recognizes single-stroke 2D drawings by comparing them with stored templates. SavePattern and
 * Recognize both pass points through Process. Process turns any stroke into 64 evenly spaced
 * points, rotates them so the line from the first point to the centroid lies along +x, scales them
 * to a 250 square and centres them on the origin. Recognize then tries each template over
 * rotations within ±45°, keeps the lowest mean point distance and turns it into a 0–1 score. The
 * template list is the only state, and it only grows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RuneSystem.Detection
{
    /// <summary>The $1 unistroke recognizer (Wobbrock, Wilson, Li 2007) matching strokes against saved templates.</summary>
    public class DollarRecognizer
    {
        /// <summary>
        /// Every processed stroke has exactly this many points, which PathDistance relies on when
        /// it pairs candidate and template points by index.
        /// </summary>
        private const int NumPoints = 64;
        private const float SquareSize = 250f;
        /// <summary>
        /// The rotation search range and its stopping width, in radians: ±45° (about 0.785) and 2°
        /// (about 0.035).
        /// </summary>
        private const float AngleRange = 45f * MathF.PI / 180f;
        private const float AnglePrecision = 2f * MathF.PI / 180f;

        // A bounding-box side under this fraction of the other counts as ~0 (a straight stroke).
        private const float FlatRatio = 1e-3f;

        // A stroke that matches no template well enough, like a scribble, must not cast a spell.
        private const float MinScore = 0.8f;

        private static readonly float Phi = 0.5f * (-1f + MathF.Sqrt(5f));
        /// <summary>
        /// Half the reference square's diagonal, about 176.8, taken as the largest mean distance
        /// that still scores above zero.
        /// </summary>
        private static readonly float HalfDiagonal = 0.5f * MathF.Sqrt(SquareSize * SquareSize + SquareSize * SquareSize);

        /// <summary>
        /// Templates are kept in save order, and names may repeat; Recognize keeps the first of
        /// several equal best distances.
        /// </summary>
        private readonly List<Template> _templates = new List<Template>();

        public DollarRecognizer()
        {
        }

        public class Template
        {
            public string Name { get; }
            public IReadOnlyList<Vector2> Points { get; }

            internal Template(string name, List<Vector2> points)
            {
                Name = name;
                Points = points;
            }
        }

        public class Result
        {
            public Template Match { get; }   // The best template, or null when nothing matches well enough.
            public float Score { get; }      // Similarity to the best template, 0 (none) to 1 (identical).

            internal Result(Template match, float score)
            {
                Match = match;
                Score = score;
            }
        }

        /// <summary>
        /// A stroke that Process rejects (null, empty or with no length) is dropped without notice.
        /// </summary>
        public void SavePattern(string name, IEnumerable<Vector2> points)
        {
            List<Vector2> processed = Process(points);
            if (processed != null)
                _templates.Add(new Template(name, processed));
        }

        public Result Recognize(IEnumerable<Vector2> points)
        {
            List<Vector2> candidate = Process(points);
            // Also taken when no template has been saved, giving a null match and a score of 0.
            if (candidate == null || _templates.Count == 0)
                return new Result(null, 0f);

            float best = float.PositiveInfinity;
            Template match = null;
            foreach (Template template in _templates)
            {
                float d = DistanceAtBestAngle(candidate, template.Points, -AngleRange, AngleRange, AnglePrecision);
                if (d < best)
                {
                    best = d;
                    match = template;
                }
            }

            // Example: a best mean distance of 17.7 gives 1 − 17.7/176.8 ≈ 0.90, which is a match.
            // A distance of 53 gives 0.70, under MinScore, so Match is null while Score still
            // reports 0.70. Any distance over 176.8 clamps to 0.
            float score = MathF.Max(0f, 1f - best / HalfDiagonal);
            return new Result(score < MinScore ? null : match, score);
        }

        // Resample, rotate to the indicative angle, scale to the reference square and centre at the origin.
        // Returns null for strokes with fewer than two distinct points.
        private static List<Vector2> Process(IEnumerable<Vector2> points)
        {
            List<Vector2> raw = points == null ? new List<Vector2>() : new List<Vector2>(points);
            float length = PathLength(raw);
            // Null or empty input also lands here (length 0) before Resample would read pts[0],
            // and non-finite coordinates are rejected here too.
            if (length <= 0f || float.IsNaN(length) || float.IsInfinity(length))
                return null;

            List<Vector2> pts = Resample(raw, length);
            Vector2 c = Centroid(pts);
            // Rotating by minus the indicative angle lines that direction up with +x, so strokes
            // drawn at different tilts start the angle search from the same pose.
            pts = RotateBy(pts, -MathF.Atan2(c.y - pts[0].y, c.x - pts[0].x));
            pts = ScaleToSquare(pts);
            return TranslateToOrigin(pts);
        }

        private static List<Vector2> Resample(List<Vector2> points, float pathLength)
        {
            // Example: a stroke 126 long gives an interval of 2, so 63 gaps yield 64 points
            // counting the first.
            float interval = pathLength / (NumPoints - 1);
            float accumulated = 0f;
            List<Vector2> pts = new List<Vector2>(points);
            List<Vector2> result = new List<Vector2> { pts[0] };
            for (int i = 1; i < pts.Count && result.Count < NumPoints; i++)
            {
                float d = Vector2.Distance(pts[i - 1], pts[i]);
                // Once the path since the last emitted point reaches the interval, a point is
                // interpolated on this segment; the d > 0 test keeps t from dividing by zero on
                // repeated points.
                if (accumulated + d >= interval && d > 0f)
                {
                    float t = (interval - accumulated) / d;
                    Vector2 q = new Vector2(pts[i - 1].x + t * (pts[i].x - pts[i - 1].x), pts[i - 1].y + t * (pts[i].y - pts[i - 1].y));
                    result.Add(q);
                    // Inserting q makes it the start of the next segment measured, so the rest of
                    // this segment still counts toward the next interval.
                    pts.Insert(i, q);
                    accumulated = 0f;
                }
                else
                {
                    accumulated += d;
                }
            }

            // Rounding can leave the last point out.
            while (result.Count < NumPoints)
                result.Add(points[points.Count - 1]);
            return result;
        }

        private static List<Vector2> RotateBy(List<Vector2> points, float angle)
        {
            Vector2 c = Centroid(points);
            float cos = MathF.Cos(angle);
            float sin = MathF.Sin(angle);
            List<Vector2> result = new List<Vector2>(points.Count);
            foreach (Vector2 p in points)
            {
                float dx = p.x - c.x;
                float dy = p.y - c.y;
                result.Add(new Vector2(dx * cos - dy * sin + c.x, dx * sin + dy * cos + c.y));
            }
            return result;
        }

        // Non-uniform scaling as in the paper; an axis ~0 wide (a straight line) is divided by 1 so it is not blown up.
        private static List<Vector2> ScaleToSquare(List<Vector2> points)
        {
            float minX = points.Min(p => p.x), maxX = points.Max(p => p.x);
            float minY = points.Min(p => p.y), maxY = points.Max(p => p.y);
            float largest = MathF.Max(maxX - minX, maxY - minY);
            // Example: width 200 and height 0.1 give 0.1 ≤ 0.2, so height counts as 1 and y is
            // multiplied by 250 rather than 2500.
            float width = maxX - minX <= FlatRatio * largest ? 1f : maxX - minX;
            float height = maxY - minY <= FlatRatio * largest ? 1f : maxY - minY;
            return points.Select(p => new Vector2(p.x * SquareSize / width, p.y * SquareSize / height)).ToList();
        }

        private static List<Vector2> TranslateToOrigin(List<Vector2> points)
        {
            Vector2 c = Centroid(points);
            return points.Select(p => p - c).ToList();
        }

        // Golden-section search for the rotation of the candidate that best fits the template.
        private static float DistanceAtBestAngle(List<Vector2> points, IReadOnlyList<Vector2> template, float a, float b, float threshold)
        {
            // The two probes split [a, b] at about 38% and 62%; starting from ±45°, they sit near
            // ±10.6°.
            float x1 = Phi * a + (1f - Phi) * b, f1 = PathDistance(RotateBy(points, x1), template);
            float x2 = (1f - Phi) * a + Phi * b, f2 = PathDistance(RotateBy(points, x2), template);
            // Each pass reuses one probe and evaluates one new rotation. The 90° range drops below
            // 2° after 8 passes, so each template costs 10 PathDistance calls.
            while (MathF.Abs(b - a) > threshold)
            {
                // The lower distance lies nearer the left probe, so the right end moves in; this
                // assumes the distance has a single minimum in the range.
                if (f1 < f2)
                {
                    b = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = Phi * a + (1f - Phi) * b;
                    f1 = PathDistance(RotateBy(points, x1), template);
                }
                else
                {
                    a = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = (1f - Phi) * a + Phi * b;
                    f2 = PathDistance(RotateBy(points, x2), template);
                }
            }
            // Returns the better of the last two probes, not the distance at an exact best angle.
            return MathF.Min(f1, f2);
        }

        private static float PathDistance(List<Vector2> a, IReadOnlyList<Vector2> b)
        {
            float d = 0f;
            for (int i = 0; i < a.Count; i++)
                d += Vector2.Distance(a[i], b[i]);
            return d / a.Count;
        }

        private static float PathLength(List<Vector2> points)
        {
            float d = 0f;
            for (int i = 1; i < points.Count; i++)
                d += Vector2.Distance(points[i - 1], points[i]);
            return d;
        }

        private static Vector2 Centroid(List<Vector2> points)
        {
            return new Vector2(points.Average(p => p.x), points.Average(p => p.y));
        }
    }
}
