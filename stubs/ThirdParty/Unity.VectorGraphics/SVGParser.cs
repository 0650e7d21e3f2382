// Stand-in for Unity Vector Graphics' SVGParser: reads an SVG document (svg, g, path, rect, circle, ellipse, line, polyline, polygon;
// transforms; fill, stroke, stroke-width and opacity from attributes, style and inheritance) into a scene of Bezier shapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Unity.VectorGraphics
{
    public static class SVGParser
    {
        public struct SceneInfo
        {
            public Scene Scene { get; internal set; }

            public Rect SceneViewport { get; internal set; }

            public Dictionary<string, SceneNode> NodeIDs { get; internal set; }
        }

        // An affine transform: x' = a x + c y + e, y' = b x + d y + f.
        struct Affine
        {
            public float a, b, c, d, e, f;

            public static readonly Affine Identity = new Affine { a = 1, d = 1 };

            public static Affine operator *(Affine m, Affine n) => new Affine
            {
                a = m.a * n.a + m.c * n.b,
                b = m.b * n.a + m.d * n.b,
                c = m.a * n.c + m.c * n.d,
                d = m.b * n.c + m.d * n.d,
                e = m.a * n.e + m.c * n.f + m.e,
                f = m.b * n.e + m.d * n.f + m.f
            };

            public Vector2 Apply(Vector2 p) => new Vector2(a * p.x + c * p.y + e, b * p.x + d * p.y + f);

            public float Scale => Mathf.Sqrt(Mathf.Abs(a * d - b * c));
        }

        // Paint inherited down the tree.
        struct Style
        {
            public Color? Fill;
            public Color? Stroke;
            public float StrokeWidth;
            public float Opacity;
            public float FillOpacity;
            public float StrokeOpacity;
        }

        static readonly Dictionary<string, Color> namedColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "black", new Color(0, 0, 0) }, { "white", new Color(1, 1, 1) }, { "red", new Color(1, 0, 0) },
            { "lime", new Color(0, 1, 0) }, { "green", new Color(0, 128 / 255f, 0) }, { "blue", new Color(0, 0, 1) },
            { "yellow", new Color(1, 1, 0) }, { "cyan", new Color(0, 1, 1) }, { "aqua", new Color(0, 1, 1) },
            { "magenta", new Color(1, 0, 1) }, { "fuchsia", new Color(1, 0, 1) }, { "gray", new Color(128 / 255f, 128 / 255f, 128 / 255f) },
            { "grey", new Color(128 / 255f, 128 / 255f, 128 / 255f) }, { "silver", new Color(192 / 255f, 192 / 255f, 192 / 255f) },
            { "maroon", new Color(128 / 255f, 0, 0) }, { "olive", new Color(128 / 255f, 128 / 255f, 0) },
            { "navy", new Color(0, 0, 128 / 255f) }, { "purple", new Color(128 / 255f, 0, 128 / 255f) },
            { "teal", new Color(0, 128 / 255f, 128 / 255f) }, { "orange", new Color(1, 165 / 255f, 0) },
            { "lightgray", new Color(211 / 255f, 211 / 255f, 211 / 255f) }, { "lightgrey", new Color(211 / 255f, 211 / 255f, 211 / 255f) },
            { "darkgray", new Color(169 / 255f, 169 / 255f, 169 / 255f) }, { "darkgrey", new Color(169 / 255f, 169 / 255f, 169 / 255f) },
            { "brown", new Color(165 / 255f, 42 / 255f, 42 / 255f) }, { "pink", new Color(1, 192 / 255f, 203 / 255f) }
        };

        public static SceneInfo ImportSVG(TextReader textReader, float dpi = 0f, float pixelsPerUnit = 1f, int windowWidth = 0, int windowHeight = 0, bool clipViewport = false)
        {
            var doc = XDocument.Load(textReader);
            var svg = doc.Root;
            if (svg == null || svg.Name.LocalName != "svg")
                throw new FormatException("The document is not SVG");

            var ids = new Dictionary<string, SceneNode>();
            var style = new Style { Fill = Color.black, StrokeWidth = 1f, Opacity = 1f, FillOpacity = 1f, StrokeOpacity = 1f };

            // The viewport is the viewBox, else the document's width and height; scene units are the document's user units.
            Rect viewport;
            var viewBox = Numbers(svg.Attribute("viewBox")?.Value);
            if (viewBox.Count == 4 && viewBox[2] > 0 && viewBox[3] > 0)
            {
                viewport = new Rect(viewBox[0], viewBox[1], viewBox[2], viewBox[3]);
            }
            else
            {
                float width = Length(svg.Attribute("width")?.Value, 0f);
                float height = Length(svg.Attribute("height")?.Value, 0f);
                if (width <= 0) width = windowWidth > 0 ? windowWidth : 100f;
                if (height <= 0) height = windowHeight > 0 ? windowHeight : 100f;
                viewport = new Rect(0, 0, width, height);
            }

            var root = ReadGroup(svg, ParseTransform(svg.Attribute("transform")?.Value), ReadStyle(svg, style), ids);
            return new SceneInfo { Scene = new Scene { Root = root }, SceneViewport = viewport, NodeIDs = ids };
        }

        static SceneNode ReadGroup(XElement element, Affine parentTransform, Style parentStyle, Dictionary<string, SceneNode> ids)
        {
            var node = new SceneNode { Children = new List<SceneNode>(), Shapes = new List<Shape>() };
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name == "defs" || name == "style" || name == "title" || name == "desc" || name == "metadata" || name == "clipPath" || name == "mask")
                    continue;
                if (child.Attribute("display")?.Value == "none")
                    continue;
                var transform = parentTransform * ParseTransform(child.Attribute("transform")?.Value);
                var style = ReadStyle(child, parentStyle);
                SceneNode childNode;
                if (name == "g" || name == "svg" || name == "a")
                {
                    childNode = ReadGroup(child, transform, style, ids);
                }
                else
                {
                    var contours = ReadContours(child, name);
                    if (contours == null)
                        continue;
                    childNode = new SceneNode { Shapes = new List<Shape> { MakeShape(contours, transform, style) } };
                }
                node.Children.Add(childNode);
                string id = child.Attribute("id")?.Value;
                if (!string.IsNullOrEmpty(id))
                    ids[id] = childNode;
            }
            return node;
        }

        static Shape MakeShape(List<BezierContour> contours, Affine transform, Style style)
        {
            foreach (var contour in contours)
                for (int i = 0; i < contour.Segments.Length; i++)
                {
                    contour.Segments[i].P0 = transform.Apply(contour.Segments[i].P0);
                    contour.Segments[i].P1 = transform.Apply(contour.Segments[i].P1);
                    contour.Segments[i].P2 = transform.Apply(contour.Segments[i].P2);
                }
            var shape = new Shape { Contours = contours.ToArray() };
            if (style.Fill.HasValue)
            {
                var fill = style.Fill.Value;
                fill.a *= style.Opacity * style.FillOpacity;
                shape.FillColor = fill;
            }
            if (style.Stroke.HasValue && style.StrokeWidth > 0)
            {
                var color = style.Stroke.Value;
                color.a *= style.Opacity * style.StrokeOpacity;
                shape.PathProps = new PathProperties { Stroke = new Stroke { Color = color, HalfThickness = style.StrokeWidth * 0.5f * transform.Scale } };
            }
            return shape;
        }

        static Style ReadStyle(XElement element, Style inherited)
        {
            var style = inherited;
            style.Opacity = inherited.Opacity;
            var properties = new Dictionary<string, string>();
            foreach (var attribute in element.Attributes())
                properties[attribute.Name.LocalName] = attribute.Value;
            string inline = element.Attribute("style")?.Value;
            if (inline != null)
                foreach (var declaration in inline.Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon > 0)
                        properties[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim();
                }

            if (properties.TryGetValue("fill", out var fill)) style.Fill = Paint(fill, inherited.Fill);
            if (properties.TryGetValue("stroke", out var stroke)) style.Stroke = Paint(stroke, inherited.Stroke);
            if (properties.TryGetValue("stroke-width", out var strokeWidth)) style.StrokeWidth = Length(strokeWidth, inherited.StrokeWidth);
            if (properties.TryGetValue("fill-opacity", out var fillOpacity)) style.FillOpacity = Length(fillOpacity, 1f);
            if (properties.TryGetValue("stroke-opacity", out var strokeOpacity)) style.StrokeOpacity = Length(strokeOpacity, 1f);
            if (properties.TryGetValue("opacity", out var opacity)) style.Opacity = inherited.Opacity * Length(opacity, 1f);
            return style;
        }

        static Color? Paint(string value, Color? inherited)
        {
            value = value.Trim();
            if (value == "none" || value == "transparent")
                return null;
            if (value == "inherit" || value == "currentColor" || value.StartsWith("url(", StringComparison.Ordinal))
                return inherited;
            if (value.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = value.Substring(1);
                if (hex.Length == 3)
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
                    return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
                return inherited;
            }
            if (value.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                int open = value.IndexOf('('), close = value.IndexOf(')');
                if (open < 0 || close < open)
                    return inherited;
                var parts = value.Substring(open + 1, close - open - 1).Split(',');
                if (parts.Length < 3)
                    return inherited;
                float Channel(string s)
                {
                    s = s.Trim();
                    return s.EndsWith("%", StringComparison.Ordinal)
                        ? Length(s.TrimEnd('%'), 0f) / 100f
                        : Length(s, 0f) / 255f;
                }
                float alpha = parts.Length > 3 ? Length(parts[3].Trim(), 1f) : 1f;
                return new Color(Channel(parts[0]), Channel(parts[1]), Channel(parts[2]), alpha);
            }
            return namedColors.TryGetValue(value, out var named) ? named : inherited;
        }

        static Affine ParseTransform(string value)
        {
            var result = Affine.Identity;
            if (string.IsNullOrEmpty(value))
                return result;
            int pos = 0;
            while (pos < value.Length)
            {
                int open = value.IndexOf('(', pos);
                if (open < 0)
                    break;
                int close = value.IndexOf(')', open);
                if (close < 0)
                    break;
                string name = value.Substring(pos, open - pos).Trim(' ', ',', '\t', '\n', '\r');
                var n = Numbers(value.Substring(open + 1, close - open - 1));
                var m = Affine.Identity;
                switch (name)
                {
                    case "matrix":
                        if (n.Count == 6) m = new Affine { a = n[0], b = n[1], c = n[2], d = n[3], e = n[4], f = n[5] };
                        break;
                    case "translate":
                        if (n.Count >= 1) m = new Affine { a = 1, d = 1, e = n[0], f = n.Count > 1 ? n[1] : 0f };
                        break;
                    case "scale":
                        if (n.Count >= 1) m = new Affine { a = n[0], d = n.Count > 1 ? n[1] : n[0] };
                        break;
                    case "rotate":
                        if (n.Count >= 1)
                        {
                            float rad = n[0] * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
                            m = new Affine { a = cos, b = sin, c = -sin, d = cos };
                            if (n.Count == 3)
                                m = new Affine { a = 1, d = 1, e = n[1], f = n[2] } * m * new Affine { a = 1, d = 1, e = -n[1], f = -n[2] };
                        }
                        break;
                    case "skewX":
                        if (n.Count >= 1) m = new Affine { a = 1, d = 1, c = Mathf.Tan(n[0] * Mathf.Deg2Rad) };
                        break;
                    case "skewY":
                        if (n.Count >= 1) m = new Affine { a = 1, d = 1, b = Mathf.Tan(n[0] * Mathf.Deg2Rad) };
                        break;
                }
                result = result * m;
                pos = close + 1;
            }
            return result;
        }

        static float Attr(XElement element, string name) => Length(element.Attribute(name)?.Value, 0f);

        static List<BezierContour> ReadContours(XElement element, string name)
        {
            var path = new PathBuilder();
            switch (name)
            {
                case "path":
                    ReadPathData(element.Attribute("d")?.Value ?? "", path);
                    break;
                case "rect":
                {
                    float x = Attr(element, "x"), y = Attr(element, "y"), w = Attr(element, "width"), h = Attr(element, "height");
                    if (w <= 0 || h <= 0)
                        return null;
                    path.MoveTo(new Vector2(x, y));
                    path.LineTo(new Vector2(x + w, y));
                    path.LineTo(new Vector2(x + w, y + h));
                    path.LineTo(new Vector2(x, y + h));
                    path.Close();
                    break;
                }
                case "circle":
                {
                    float r = Attr(element, "r");
                    if (r <= 0)
                        return null;
                    path.Ellipse(new Vector2(Attr(element, "cx"), Attr(element, "cy")), r, r);
                    break;
                }
                case "ellipse":
                {
                    float rx = Attr(element, "rx"), ry = Attr(element, "ry");
                    if (rx <= 0 || ry <= 0)
                        return null;
                    path.Ellipse(new Vector2(Attr(element, "cx"), Attr(element, "cy")), rx, ry);
                    break;
                }
                case "line":
                    path.MoveTo(new Vector2(Attr(element, "x1"), Attr(element, "y1")));
                    path.LineTo(new Vector2(Attr(element, "x2"), Attr(element, "y2")));
                    break;
                case "polyline":
                case "polygon":
                {
                    var n = Numbers(element.Attribute("points")?.Value);
                    if (n.Count < 4)
                        return null;
                    path.MoveTo(new Vector2(n[0], n[1]));
                    for (int i = 2; i + 1 < n.Count; i += 2)
                        path.LineTo(new Vector2(n[i], n[i + 1]));
                    if (name == "polygon")
                        path.Close();
                    break;
                }
                default:
                    return null;
            }
            var contours = path.Finish();
            return contours.Count > 0 ? contours : null;
        }

        static void ReadPathData(string d, PathBuilder path)
        {
            int pos = 0;
            char command = ' ';
            Vector2 current = Vector2.zero, start = Vector2.zero, lastControl = Vector2.zero;
            char lastCommand = ' ';
            while (true)
            {
                SkipSeparators(d, ref pos);
                if (pos >= d.Length)
                    break;
                if (char.IsLetter(d[pos]) && d[pos] != 'e' && d[pos] != 'E')
                    command = d[pos++];
                else if (command == ' ')
                    throw new FormatException("Path data must start with a command");

                bool relative = char.IsLower(command);
                Vector2 origin = relative ? current : Vector2.zero;
                switch (char.ToUpperInvariant(command))
                {
                    case 'M':
                        current = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        start = current;
                        path.MoveTo(current);
                        // Further pairs after a move are lines.
                        command = relative ? 'l' : 'L';
                        break;
                    case 'L':
                        current = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        path.LineTo(current);
                        break;
                    case 'H':
                        current = new Vector2((relative ? current.x : 0f) + Number(d, ref pos), current.y);
                        path.LineTo(current);
                        break;
                    case 'V':
                        current = new Vector2(current.x, (relative ? current.y : 0f) + Number(d, ref pos));
                        path.LineTo(current);
                        break;
                    case 'C':
                    {
                        var c1 = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        var c2 = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        var end = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        path.CubicTo(c1, c2, end);
                        lastControl = c2;
                        current = end;
                        break;
                    }
                    case 'S':
                    {
                        var c1 = "CcSs".IndexOf(lastCommand) >= 0 ? 2 * current - lastControl : current;
                        var c2 = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        var end = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        path.CubicTo(c1, c2, end);
                        lastControl = c2;
                        current = end;
                        break;
                    }
                    case 'Q':
                    {
                        var q = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        var end = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        path.CubicTo(current + 2f / 3f * (q - current), end + 2f / 3f * (q - end), end);
                        lastControl = q;
                        current = end;
                        break;
                    }
                    case 'T':
                    {
                        var q = "QqTt".IndexOf(lastCommand) >= 0 ? 2 * current - lastControl : current;
                        var end = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        path.CubicTo(current + 2f / 3f * (q - current), end + 2f / 3f * (q - end), end);
                        lastControl = q;
                        current = end;
                        break;
                    }
                    case 'A':
                    {
                        float rx = Number(d, ref pos), ry = Number(d, ref pos), angle = Number(d, ref pos);
                        bool largeArc = Flag(d, ref pos), sweep = Flag(d, ref pos);
                        var end = origin + new Vector2(Number(d, ref pos), Number(d, ref pos));
                        path.ArcTo(current, rx, ry, angle, largeArc, sweep, end);
                        current = end;
                        break;
                    }
                    case 'Z':
                        path.Close();
                        current = start;
                        break;
                    default:
                        throw new FormatException("Unknown path command '" + command + "'");
                }
                lastCommand = command;
            }
        }

        static void SkipSeparators(string s, ref int pos)
        {
            while (pos < s.Length && (char.IsWhiteSpace(s[pos]) || s[pos] == ','))
                pos++;
        }

        static bool Flag(string s, ref int pos)
        {
            SkipSeparators(s, ref pos);
            if (pos >= s.Length || (s[pos] != '0' && s[pos] != '1'))
                throw new FormatException("Expected an arc flag at " + pos);
            return s[pos++] == '1';
        }

        static float Number(string s, ref int pos)
        {
            SkipSeparators(s, ref pos);
            int start = pos;
            if (pos < s.Length && (s[pos] == '+' || s[pos] == '-')) pos++;
            bool dot = false;
            while (pos < s.Length && (char.IsDigit(s[pos]) || (s[pos] == '.' && !dot)))
            {
                if (s[pos] == '.') dot = true;
                pos++;
            }
            if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
            {
                pos++;
                if (pos < s.Length && (s[pos] == '+' || s[pos] == '-')) pos++;
                while (pos < s.Length && char.IsDigit(s[pos])) pos++;
            }
            if (start == pos)
                throw new FormatException("Expected a number at " + pos);
            return float.Parse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static List<float> Numbers(string s)
        {
            var list = new List<float>();
            if (string.IsNullOrEmpty(s))
                return list;
            int pos = 0;
            while (true)
            {
                SkipSeparators(s, ref pos);
                if (pos >= s.Length)
                    break;
                list.Add(Number(s, ref pos));
            }
            return list;
        }

        // A length or number; units are taken as user units (px).
        static float Length(string s, float fallback)
        {
            if (string.IsNullOrEmpty(s))
                return fallback;
            s = s.Trim();
            int end = 0;
            while (end < s.Length && ("+-.0123456789eE".IndexOf(s[end]) >= 0)) end++;
            return float.TryParse(s.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;
        }

        // Collects Bezier contours the way path commands draw them.
        class PathBuilder
        {
            readonly List<BezierContour> contours = new List<BezierContour>();
            List<BezierPathSegment> segments;
            Vector2 current;
            Vector2 start;

            public void MoveTo(Vector2 p)
            {
                EndOpen();
                segments = new List<BezierPathSegment>();
                start = current = p;
            }

            public void LineTo(Vector2 p)
            {
                Begin();
                segments.Add(new BezierPathSegment { P0 = current, P1 = current + (p - current) / 3f, P2 = current + (p - current) * (2f / 3f) });
                current = p;
            }

            public void CubicTo(Vector2 c1, Vector2 c2, Vector2 p)
            {
                Begin();
                segments.Add(new BezierPathSegment { P0 = current, P1 = c1, P2 = c2 });
                current = p;
            }

            public void ArcTo(Vector2 from, float rx, float ry, float angleDeg, bool largeArc, bool sweep, Vector2 to)
            {
                rx = Mathf.Abs(rx);
                ry = Mathf.Abs(ry);
                if (rx < 1e-6f || ry < 1e-6f || (from - to).sqrMagnitude < 1e-12f)
                {
                    LineTo(to);
                    return;
                }
                float phi = angleDeg * Mathf.Deg2Rad, cos = Mathf.Cos(phi), sin = Mathf.Sin(phi);
                Vector2 half = (from - to) * 0.5f;
                float x1 = cos * half.x + sin * half.y, y1 = -sin * half.x + cos * half.y;
                float lambda = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
                if (lambda > 1f)
                {
                    float k = Mathf.Sqrt(lambda);
                    rx *= k;
                    ry *= k;
                }
                float num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
                float den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
                float coef = Mathf.Sqrt(Mathf.Max(0f, num / den)) * (largeArc == sweep ? -1f : 1f);
                float cx1 = coef * rx * y1 / ry, cy1 = -coef * ry * x1 / rx;
                Vector2 mid = (from + to) * 0.5f;
                Vector2 center = new Vector2(cos * cx1 - sin * cy1 + mid.x, sin * cx1 + cos * cy1 + mid.y);
                float theta1 = Mathf.Atan2((y1 - cy1) / ry, (x1 - cx1) / rx);
                float theta2 = Mathf.Atan2((-y1 - cy1) / ry, (-x1 - cx1) / rx);
                float delta = theta2 - theta1;
                if (sweep && delta < 0) delta += 2 * Mathf.PI;
                if (!sweep && delta > 0) delta -= 2 * Mathf.PI;
                int pieces = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(delta) / (Mathf.PI / 2f) - 1e-4f));
                float step = delta / pieces;
                float t = 4f / 3f * Mathf.Tan(step / 4f);
                Vector2 Point(float th) => center + new Vector2(cos * rx * Mathf.Cos(th) - sin * ry * Mathf.Sin(th), sin * rx * Mathf.Cos(th) + cos * ry * Mathf.Sin(th));
                Vector2 Tangent(float th) => new Vector2(-cos * rx * Mathf.Sin(th) - sin * ry * Mathf.Cos(th), -sin * rx * Mathf.Sin(th) + cos * ry * Mathf.Cos(th));
                float a = theta1;
                for (int i = 0; i < pieces; i++)
                {
                    float b = a + step;
                    Vector2 p0 = Point(a), p3 = i == pieces - 1 ? to : Point(b);
                    CubicTo(p0 + t * Tangent(a), p3 - t * Tangent(b), p3);
                    a = b;
                }
            }

            public void Ellipse(Vector2 center, float rx, float ry)
            {
                const float k = 0.5522848f;
                MoveTo(center + new Vector2(rx, 0));
                CubicTo(center + new Vector2(rx, k * ry), center + new Vector2(k * rx, ry), center + new Vector2(0, ry));
                CubicTo(center + new Vector2(-k * rx, ry), center + new Vector2(-rx, k * ry), center + new Vector2(-rx, 0));
                CubicTo(center + new Vector2(-rx, -k * ry), center + new Vector2(-k * rx, -ry), center + new Vector2(0, -ry));
                CubicTo(center + new Vector2(k * rx, -ry), center + new Vector2(rx, -k * ry), center + new Vector2(rx, 0));
                Close();
            }

            public void Close()
            {
                if (segments == null || segments.Count == 0)
                    return;
                if ((current - start).sqrMagnitude > 1e-12f)
                    LineTo(start);
                contours.Add(new BezierContour { Segments = segments.ToArray(), Closed = true });
                segments = null;
                current = start;
            }

            void Begin()
            {
                if (segments == null)
                {
                    segments = new List<BezierPathSegment>();
                    start = current;
                }
            }

            void EndOpen()
            {
                if (segments != null && segments.Count > 0)
                {
                    // An open contour ends with a segment that only holds its last point.
                    segments.Add(new BezierPathSegment { P0 = current, P1 = current, P2 = current });
                    contours.Add(new BezierContour { Segments = segments.ToArray(), Closed = false });
                }
                segments = null;
            }

            public List<BezierContour> Finish()
            {
                EndOpen();
                return contours;
            }
        }
    }
}
