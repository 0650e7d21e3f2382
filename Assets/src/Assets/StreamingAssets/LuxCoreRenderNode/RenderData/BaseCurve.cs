using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Rendering
{
    // A curve given by a table of points ("x y" a line), read from a file and evaluated by linear interpolation.
    public class BaseCurve
    {
        /// <summary>
        /// Sorted by x after loading, because Eval's scan relies on ascending keys.
        /// </summary>
        readonly List<KeyValuePair<float, float>> points = new List<KeyValuePair<float, float>>();

        public BaseCurve(string tablePath)
        {
            // A missing file leaves the curve empty, so Eval returns its default.
            if (!File.Exists(tablePath))
            {
                RenderLogger.Log($"Curve table {tablePath} not exists.");
                return;
            }
            // A fixed culture makes "0.5" parse the same under any machine locale.
            var culture = new CultureInfo("en-US", false);
            foreach (var line in File.ReadAllLines(tablePath))
            {
                // Lines with fewer than two fields or non-numeric fields, such as headers, are
                // skipped. Extra columns are ignored.
                var parts = line.Split(new[] { ' ', '\t', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) continue;
                if (float.TryParse(parts[0], NumberStyles.Float, culture, out float x) && float.TryParse(parts[1], NumberStyles.Float, culture, out float y))
                    points.Add(new KeyValuePair<float, float>(x, y));
            }
            points.Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        // Value of the curve at x (held flat past its ends), or def when the curve has no points.
        public float Eval(float x, float def)
        {
            if (points.Count == 0) return def;
            if (x <= points[0].Key) return points[0].Value;
            if (x >= points[points.Count - 1].Key) return points[points.Count - 1].Value;
            for (int i = 1; i < points.Count; i++)
            {
                if (x <= points[i].Key)
                {
                    var a = points[i - 1];
                    var b = points[i];
                    // Duplicate x values give a zero-width segment, and t = 0 returns the left
                    // point. Example: points (0,0) and (2,10) at x = 0.5 give t = 0.25, value 2.5.
                    float t = b.Key - a.Key == 0 ? 0 : (x - a.Key) / (b.Key - a.Key);
                    return a.Value + (b.Value - a.Value) * t;
                }
            }
            return def;
        }
    }
}
