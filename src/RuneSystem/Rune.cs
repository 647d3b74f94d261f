/*
 * A networked rune holds a stroke as 2D drawing-plane points in a fixed-capacity array with a
 * count, and draws them in world space through a LineRenderer. As a predicted spawn it runs
 * Spawned early and despawns on failure, and it ignores added points and rendering while still
 * predicted. The static helpers write and read point sets as text lines of comma-separated "x/y"
 * pairs, optionally led by a name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Fusion;
using Network;
using RuneSystem.Drawing;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RuneSystem
{
    // ReSharper disable UnassignedField.Global
    public partial class Rune : NetworkBehaviour, IPredictedSpawnBehaviour
    {
        /// <summary>
        /// Only the first PositionCount slots hold points; the rest of the array is ignored.
        /// </summary>
        public IEnumerable<Vector2> Coords => OriginalPositions.Take(PositionCount);

        private LineRenderer _lineRenderer;

        public void PredictedSpawnSpawned()
        {
            // Calling Spawned here fetches the LineRenderer for the predicted instance as well.
            Spawned();
            Debug.Log("Rune Spawn Predicted");
        }

        public void PredictedSpawnUpdate() { }
        public void PredictedSpawnRender() { }
        public void PredictedSpawnFailed()
        {
            Debug.Log("Spawning of Rune failed.");
            Runner.Despawn(Object, true);
        }

        public void PredictedSpawnSuccess()
        {
            Debug.Log("Rune Spawn Success");
        }

        public override void Spawned()
        {
            _lineRenderer = GetComponent<LineRenderer>();
        }

          // Used to add line segments to the originalPositions of the rune.
        public void AddLineSegment(Vector2 position)
        {
            if (Object.IsPredictedSpawn)
                return;

            // Once the array is full, further points are dropped, so longer strokes are cut off.
            if (PositionCount >= OriginalPositions.Length)
                return;

            OriginalPositions.Set(PositionCount, position);
            PositionCount++;
        }

        public void UpdateLineRenderer()
        {
            if (_lineRenderer == null) return;

            if (Object.IsPredictedSpawn) return;

            // Points are in the plane's local x/y, so TransformPoint with z = 0 puts them back on
            // the plane in world space; DrawingPlane must be assigned first.
            var drawingPlaneTransform = DrawingPlane.transform;
            Vector3[] worldPositions = OriginalPositions
                .Take(PositionCount)
                .Select(x => drawingPlaneTransform.TransformPoint(x))
                .ToArray();

            _lineRenderer.positionCount = worldPositions.Length;
            _lineRenderer.SetPositions(worldPositions);
        }

        public static void SerializeCoords(string filePath, Vector2[] originalCoords, int simplify = 1)
        {
            // Values below 1 become 1, which keeps every point and avoids a modulo by zero.
            if(simplify < 1) simplify = 1;
            var sb = new StringBuilder();


            // Keeps every simplify-th point plus the last one. For 10 points and simplify 3 this
            // keeps indices 0, 3, 6, 9.
            foreach (var position in originalCoords.Where((x, i) => i % simplify == 0 || i == originalCoords.Count() - 1))
            {
                // Each point is written as "x/y," with invariant culture so decimal separators
                // don't depend on the machine locale.
                sb.Append($"{Convert.ToString(position.x, CultureInfo.InvariantCulture)}/{Convert.ToString(position.y, CultureInfo.InvariantCulture)},");
            }

            // Drops the last character, the separator after the final point, so an empty input
            // would throw here.
            sb.Length -= 1;
            // Each call appends one line, so a file collects one point set per line.
            sb.Append("\n");
            File.AppendAllText(filePath, sb.ToString());
        }
        
        public static List<(string, List<Vector2>)> DeserializeCoords(string resourcePath)
        {
            // A first token containing no digit or dot is taken as the name, for example "circle"
            // but not "0.5/1".
            var nameRegex = new Regex(@"^[^\d\.]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            var loadedData = new List<(string, List<Vector2>)>();
            var dataAsset = Resources.Load<TextAsset>(resourcePath);

            // A missing Resources asset yields an empty list instead of an error.
            if (dataAsset == null) return loadedData;
            var lines = dataAsset.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var pointsList = new List<Vector2>();
                string name = "";
                var points = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (points.Length == 0) continue;
                if (nameRegex.IsMatch(points[0]))
                {
                    name = points[0];
                    // Blanking the name token lets the loop below skip it through the length
                    // check.
                    points[0] = "";
                }

                foreach (var point in points)
                {
                    if (point.Length == 0) continue;
                    var coords = point.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    // For example, "0.5/-1.25" becomes (0.5, -1.25); a token without '/' leaves
                    // coords with one entry, and indexing coords[1] throws.
                    var parsedPoint = new Vector2(Convert.ToSingle(coords[0], CultureInfo.InvariantCulture),
                        Convert.ToSingle(coords[1], CultureInfo.InvariantCulture));
                    pointsList.Add(parsedPoint);
                }

                // Lines without a name are stored with an empty string as their name.
                loadedData.Add((name, pointsList));
            }

            return loadedData;
        }
    }
}
