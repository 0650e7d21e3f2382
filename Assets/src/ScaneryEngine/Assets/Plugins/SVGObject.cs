/*
 * Builds an SVG plan drawing as text. The caller creates an instance and may set size, view box
 * and root style. It then calls the Add methods, marker methods and BeginGroup/EndGroup, each of
 * which appends elements to one shared StringBuilder in call order. ToString comes last and wraps
 * that content in the XML declaration and the root svg element. Coordinates are multiplied by cof
 * as they are written, and 3D points are projected by taking their x and z. Dimension, note and
 * polyline lines refer to markers by ids that AddDimensionMarkers must write with the same type
 * and colour keys.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;

public class SVGObject
{
    /// <summary>
    /// Holds every element appended so far, in call order; ToString later inserts the root tag in
    /// front of it and closes it, so all output passes through this one builder.
    /// </summary>
    private StringBuilder sb;
    /// <summary>
    /// Member names are written verbatim into text-anchor, so they must stay lowercase SVG
    /// keywords.
    /// </summary>
    public enum SVGTextAnchor { start, middle, end }

    /// <summary>
    /// Scale applied to every coordinate, size and radius as it is written; for example x = 10
    /// becomes 37.7996 in the output. Stroke widths stay unscaled except in AddLineScaled,
    /// AddCurvedPath and AddRadiusPath.
    /// </summary>
    public static float cof
    {
        get { return 3.77996f; }
    }

    /// <summary>
    /// Root width, height and the two raw attribute strings below are read only by ToString, so
    /// they can be changed at any point before that call.
    /// </summary>
    private string width = "100%";
    private string height = "100%";
    private string rootStyle = "";
    /// <summary>
    /// Holds a whole attribute, name included, or stays empty so the root tag gets nothing extra.
    /// </summary>
    private string viewBox = "";
    public SVGObject()
    {
        sb = new StringBuilder();
    }
    /// <summary>
    /// Replaces the default 100% width and height with the given strings, which are written into
    /// the root tag unchanged.
    /// </summary>
    public SVGObject(string w, string h)
    {
        sb = new StringBuilder();
        width = w;
        height = h;
    }

    /// <summary>
    /// The view box spans from the origin to w and h scaled by cof, matching the scaled coordinates
    /// of the content; w = 100 gives a view box width of 377.996.
    /// </summary>
    public void SetupViewBox(float w, float h)
    {
        viewBox = string.Format("viewBox =\"0 0 {0} {1}\"", (w*cof), (h* cof));
    }

    /// <summary>
    /// The text is inserted raw among the root attributes, so it must be a complete attribute
    /// string, not just a style value.
    /// </summary>
    public void SetupRootStyle(string style)
    {
        rootStyle = style;
    }

    /// <summary>
    /// Mutates the builder: the declaration and root tag are inserted at position 0 and the closing
    /// tag appended. This must therefore be the last call, after all content; each further call
    /// would add another header and closing tag.
    /// </summary>
    public override string ToString()
    {
        sb.Insert(0, string.Format("<?xml version=\"1.0\"?>\n<svg width=\"{0}\" height=\"{1}\" {2} xmlns=\"http://www.w3.org/2000/svg\" " +
            "xmlns:xlink=\"http://www.w3.org/1999/xlink\" {3}>\n\n", width, height,viewBox,rootStyle));

        sb.AppendLine("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Each rule goes on its own tab-indented line inside CDATA, so characters such as &gt; in
    /// selectors need no escaping. An empty array writes an empty style block; a null array throws.
    /// </summary>
    public void AddClassStyles(string[] styles)
    {
        sb.AppendLine("<style type=\"text/css\"><![CDATA[");
        for (int i = 0; i < styles.Length; i++)
        {
            sb.AppendFormat("\t{0}\n", styles[i]);
        }
        sb.AppendLine("]]></style>\n");
    }

    /// <summary>
    /// Writes four grey arrow markers that share one path and differ only in rotation (180, 0, 90
    /// and 270 degrees). They are written without a defs wrapper.
    /// </summary>
    public void AddMarkers()
    {
        sb.AppendLine("<marker id=\"arrow-right\" overflow=\"visible\"><" +
            "path d=\"m14 0 5-5-17.5 5 17.5 5-5-5z\" fill-rule=\"evenodd\" stroke=\"#808080\" stroke-width=\"1pt\" fill=\"#808080\" transform=\"scale(1, 1) rotate(180)\"/></marker>\n");

        sb.AppendLine("<marker id=\"arrow-left\" overflow=\"visible\"><" +
            "path d=\"m14 0 5-5-17.5 5 17.5 5-5-5z\" fill-rule=\"evenodd\" stroke=\"#808080\" stroke-width=\"1pt\" fill=\"#808080\" transform=\"scale(1, 1)\"/></marker>\n");

        sb.AppendLine("<marker id=\"arrow-up\" overflow=\"visible\"><" +
            "path d=\"m14 0 5-5-17.5 5 17.5 5-5-5z\" fill-rule=\"evenodd\" stroke=\"#808080\" stroke-width=\"1pt\" fill=\"#808080\" transform=\"scale(1, 1) rotate(90)\"/></marker>\n");

        sb.AppendLine("<marker id=\"arrow-down\" overflow=\"visible\"><path d=\"m14 0 5-5-17.5 5 17.5 5-5-5z\" " +
            "fill-rule=\"evenodd\" stroke=\"#808080\" stroke-width=\"1pt\" fill=\"#808080\" transform=\"scale(1, 1) rotate(270)\"/></marker>\n");
    }

    /// <summary>
    /// Maps a point type to a marker name prefixed by suf: 0 arrow, 1 line, 2 dot, 3 none. Any
    /// other value falls back to arrow, so type 7 gives dim-arrow. MarkerTypeId joins this name
    /// with a colour to form the marker id.
    /// </summary>
    public string DimensionPoitnType2SVGMarker(int type, string suf = "dim")
    {
        switch (type)
        {
            case 0:
                return suf + "-arrow";
            case 1:
                return suf + "-line";
            case 2:
                return suf + "-dot";
            case 3:
                return suf + "-none";
        }
        return suf + "-arrow";
    }

    /// <summary>
    /// Writes one defs block with every marker the listed dimension lines, notes and polylines will
    /// reference. It must build the same type and colour keys that AddDimensionLine, AddNoteObject
    /// and AddPolygonalChain later pass to MarkerTypeId, or their url references find no marker.
    /// </summary>
    public void AddDimensionMarkers(List<DimensionLine> dimensionLines, List<NoteObject> noteObjects, List<PolygonalChain> poligonalChains)
    {
        // Nothing is written only when all three lists are null; empty lists still produce an
        // empty defs block.
        if (dimensionLines == null && noteObjects == null && poligonalChains == null) return;

        // Ids already written, searched linearly, so each type and colour pair is defined once
        // however many objects share it.
        List<string> addedMarkeres = new List<string>();

        sb.AppendLine("<defs>");
        if (dimensionLines != null)
            for (int i = 0; i < dimensionLines.Count; i++)
            {
                DimensionLine line = dimensionLines[i];
                if (line == null) continue;

                // sCol becomes the marker's fill, while hexCol only feeds the id.
                string sCol = ColorToSVG(line.lineColor);
                string hexCol = ColorHelper.HexFromRGB(line.lineColor);
                // Both ends are handled because each end of a dimension line can have its own
                // point type.
                string markerType = DimensionPoitnType2SVGMarker(line.p1Type);

                string markerNameHexCol = MarkerTypeId(markerType,hexCol);
                if (!addedMarkeres.Contains(markerNameHexCol))
                {
                    // Dimension markers use userSpaceOnUse, so their size does not follow the
                    // line's stroke width.
                    AppendDimensionLineMarker(markerType, markerNameHexCol, sCol, "userSpaceOnUse");
                    addedMarkeres.Add(markerNameHexCol);
                }

                markerType = DimensionPoitnType2SVGMarker(line.p2Type);

                markerNameHexCol = MarkerTypeId(markerType, hexCol);
                if (!addedMarkeres.Contains(markerNameHexCol))
                {
                    AppendDimensionLineMarker(markerType, markerNameHexCol, sCol, "userSpaceOnUse");
                    addedMarkeres.Add(markerNameHexCol);
                }
            }

        if (noteObjects != null)
            for (int i = 0; i < noteObjects.Count; i++)
            {
                NoteObject line = noteObjects[i];
                if (line == null) continue;

                string sCol = ColorToSVG(line.lineColor);
                string hexCol = ColorHelper.HexFromRGB(line.lineColor);
                // Notes contribute only their first end, matching AddNoteObject, which marks only
                // the start of its leader.
                string markerType = DimensionPoitnType2SVGMarker(line.p1Type);

                string markerNameHexCol = MarkerTypeId(markerType, hexCol);
                if (!addedMarkeres.Contains(markerNameHexCol))
                {
                    AppendDimensionLineMarker(markerType, markerNameHexCol, sCol, "userSpaceOnUse");
                    addedMarkeres.Add(markerNameHexCol);
                }
            }

        if (poligonalChains != null)
            for (int i = 0; i < poligonalChains.Count; i++)
            {
                PolygonalChain line = poligonalChains[i];
                if (line == null) continue;

                string sCol = ColorToSVG(line.LineColor);
                string hexCol = ColorHelper.HexFromRGB(line.LineColor);
                // The pol prefix keeps polyline markers from sharing an id with a dimension marker
                // of the same type and colour.
                string markerType = DimensionPoitnType2SVGMarker(line.p1Type, "pol");

                string markerNameHexCol = MarkerTypeId(markerType, hexCol);
                if (!addedMarkeres.Contains(markerNameHexCol))
                {
                    // strokeWidth units make these markers grow with the polyline's thickness.
                    AppendDimensionLineMarker(markerType, markerNameHexCol, sCol, "strokeWidth");
                    addedMarkeres.Add(markerNameHexCol);
                }

                markerType = DimensionPoitnType2SVGMarker(line.p2Type, "pol");

                markerNameHexCol = MarkerTypeId(markerType, hexCol);
                if (!addedMarkeres.Contains(markerNameHexCol))
                {
                    AppendDimensionLineMarker(markerType, markerNameHexCol, sCol, "strokeWidth");
                    addedMarkeres.Add(markerNameHexCol);
                }
            }
        sb.AppendLine("</defs>");
    }

    /// <summary>
    /// Joins marker name and colour, so dim-dot with a colour's hex gives dim-dot- followed by that
    /// hex, and lines of different colours get separate markers.
    /// </summary>
    private string MarkerTypeId(string type, string hexCol)
    {
        return type + "-" + hexCol;
    }

    /// <summary>
    /// Only arrow and dot types append a marker element; line and none write nothing. The arrow
    /// uses auto-start-reverse, so one definition points outward at both ends of a line, and refX
    /// 11, refY 2 puts the path's tip on the line's end point.
    /// </summary>
    private void AppendDimensionLineMarker(string type, string hexColMarkerKey, string sCol, string markerUnits = "strokeWidth")
    {
        if (type.Contains("-arrow"))
        {
            sb.AppendLine("<marker id=\"" + hexColMarkerKey + "\" viewBox=\"0 0 12 6\" refX=\"11\" refY=\"2\"");
            sb.AppendLine("markerWidth=\"10\" markerHeight=\"5\" markerUnits=\"" + markerUnits + "\" ");
            sb.AppendLine("orient=\"auto-start-reverse\" style=\"stroke-width:0;fill:" + sCol + "\">");
            sb.AppendLine("<path d=\"M11 2L0 4L1.5 2L0 0L11 2Z\" />");
            sb.AppendLine("</marker>");
        }
        else if (type.Contains("-dot"))
        {
            sb.AppendLine("<marker id=\"" + hexColMarkerKey + "\" viewBox=\"0 0 10 10\" refX=\"4\" refY=\"4\"");
            sb.AppendLine("markerWidth=\"4\" markerHeight=\"4\" markerUnits=\"" + markerUnits + "\" style=\"stroke-width:0;fill:" + sCol + "\">");
            sb.AppendLine("<circle cx=\"5\" cy=\"5\" r=\"5\" />");
            sb.AppendLine("</marker>");
        }
    }

    /// <summary>
    /// Overrides the root size from the constructor; units are whatever the caller puts in the
    /// strings.
    /// </summary>
    public void SetSize(string w, string h)
    {
        width = w;
        height = h;
    }

    /// <summary>
    /// The stroke width is passed through unscaled by cof, unlike the coordinates.
    /// </summary>
    public void AddLine(float x1, float y1, float x2, float y2, Color color, float strokeWidth)
    {
        AddLine(x1, y1, x2, y2, color, strokeWidth.ToString());
    }

    public void AddLine(float x1, float y1, float x2, float y2, Color color, string strokeWidth)
    {
        sb.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" style=\"stroke:{4};stroke-width:{5};" +
            "opacity:1\" />\n",
        x1*cof, y1*cof, x2 * cof, y2 * cof, ColorToSVG(color), strokeWidth);
    }

    /// <summary>
    /// Same as AddLine except the stroke width is also multiplied by cof, so it scales with the
    /// geometry: width 1 becomes 3.77996.
    /// </summary>
    public void AddLineScaled(float x1, float y1, float x2, float y2, Color color, float strokeWidth)
    {
        sb.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" style=\"stroke:{4};stroke-width:{5};" +
            "opacity:1\" />\n",
        x1 * cof, y1 * cof, x2 * cof, y2 * cof, ColorToSVG(color), strokeWidth * cof);
    }

    /// <summary>
    /// Opacity below 1 is written with one decimal, so 0.5 gives opacity:0.5; a value of 1 or more
    /// writes no opacity at all.
    /// </summary>
    public void AddLine(float x1, float y1, float x2, float y2, Color color, string width, float opacity)
    {
        string opacityStr = string.Empty;
        if (opacity < 1)
        {
            opacityStr = string.Format(";opacity:{0}", opacity.ToString("f1"));
        }
        sb.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" style=\"stroke:{4};stroke-width:{5}{6}\"/>\n",
        x1 * cof, y1 * cof, x2 * cof, y2 * cof, ColorToSVG(color), width, opacityStr);
    }

    /// <summary>
    /// markerStart and markerEnd are ids placed inside url(#...), so they must match ids already
    /// written to defs, normally built by MarkerTypeId.
    /// </summary>
    public void AddMarkedLine(float x1, float y1, float x2, float y2, Color color, float width, float opacity, string markerStart, string markerEnd)
    {
        string opacityStr = string.Empty;
        if (opacity < 1)
        {
            opacityStr = string.Format(";opacity:{0}", opacity.ToString("f1"));
        }
        sb.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" style=\"stroke:{4};stroke-width:{5}{6}\" " +
            "marker-start=\"url(#{7})\" marker-end=\"url(#{8})\"/>\n",
        x1 * cof, y1 * cof, x2 * cof, y2 * cof, ColorToSVG(color), width, opacityStr, markerStart, markerEnd);
    }

    /// <summary>
    /// Outline-only circle; centre and radius are scaled by cof, the stroke width is not.
    /// </summary>
    public void AddCircle(float cx, float cy, float r, float strokeWidth, Color stroke)
    {
        sb.AppendFormat("<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" style=\"stroke-width:{3};fill:none;stroke:{4}\"/>\n",
         cx * cof, cy * cof, r * cof, strokeWidth, ColorToSVG(stroke));
    }

    /// <summary>
    /// Appends raw markup unchanged plus a newline; the caller must supply well-formed SVG.
    /// </summary>
    public void Add(string data)
    {
        sb.AppendLine(data);
    }

    public void AddCircle(float cx, float cy, float r, float strokeWidth, Color fill, Color stroke, float opacity)
    {
        string opacityStr = string.Empty;
        if (opacity < 1)
        {
            opacityStr = string.Format(";opacity:{0}", opacity.ToString("f1"));
        }
        sb.AppendFormat("<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" style=\"stroke-width:{3};fill:{4};stroke:{5}{6}\"/>\n",
         cx * cof, cy * cof, r * cof, strokeWidth, ColorToSVG(fill), ColorToSVG(stroke),opacityStr);
    }

    /// <summary>
    /// Corner radius r is written only when above zero and is not scaled by cof, unlike position
    /// and size. fill is a raw SVG paint string such as none.
    /// </summary>
    public void AddRect(float x, float y, float width, float height, float strokeWidth, string fill, Color stroke, float opacity, float r)
    {
        string rStr = string.Empty;
        if (r > 0)
        {
            rStr = string.Format("rx=\"{0}\" ry=\"{0}\" ", r);
        }

        string opacityStr = string.Empty;
        if (opacity < 1)
        {
            opacityStr = string.Format(";opacity:{0}", opacity.ToString("f1"));
        }
        sb.AppendFormat("<rect x=\"{6}\" y=\"{7}\" {8}width=\"{0}\" height=\"{1}\" style=\"stroke-width:{2};fill:{3};" +
            "stroke:{4}{5}\"/>\n",
         width * cof, height * cof, strokeWidth, fill, ColorToSVG(stroke), opacityStr, x * cof, y * cof, rStr);
    }

    /// <summary>
    /// Outline rectangle with fill none and full opacity.
    /// </summary>
    public void AddRect(Rect rect, Color color, float strokeWidth, float r)
    {
        AddRect(rect.x, rect.y, rect.width, rect.height, strokeWidth, "none", color, 1, r);
    }

    /// <summary>
    /// The text is XML-escaped so characters such as &lt; and &amp; survive; the font size is
    /// written unscaled.
    /// </summary>
    public void AddText(string text, float x, float y, Color color, int fontSize, SVGTextAnchor textAnchor)
    {
        sb.AppendFormat("<text x=\"{0}\" y=\"{1}\" font-size=\"{3}\" " +
            "style=\"fill:{2};font-family:Roboto Condensed, sans-serif;text-anchor:{5}\">{4}</text>\n",
            x * cof, y * cof, ColorToSVG(color), fontSize, System.Security.SecurityElement.Escape(text), textAnchor.ToString());
    }

    /// <summary>
    /// Text containing a newline is split and passed to the array overload. Single-line text is
    /// rotated by rotate degrees around its own scaled anchor point.
    /// </summary>
    public void AddText(string text, float x, float y, Color color, int fontSize, SVGTextAnchor textAnchor, float rotate)
    {
        string[] tstrings = text.Split('\n');
        if (tstrings.Length > 1)
        {
            AddText(tstrings, x, y, color, fontSize, textAnchor, rotate);
            return;
        }
        sb.AppendFormat(
            "<text x=\"{0}\" y=\"{1}\" font-size=\"{3}\" transform=\"rotate({6}, {7}, {8})\" " +
            "style=\"fill:{2};font-family:Roboto Condensed, sans-serif;text-anchor:{5}\">{4}</text>\n",
        x * cof, y * cof,
        ColorToSVG(color),
        fontSize, System.Security.SecurityElement.Escape(text), textAnchor.ToString(), rotate, x * cof, y * cof);
    }

    /// <summary>
    /// Each line becomes a tspan that resets x and moves down one em, so even the first line sits
    /// one em below y. The rotation pivots on the same anchor as the single-line overload.
    /// </summary>
    public void AddText(string[] text, float x, float y, Color color, int fontSize, SVGTextAnchor textAnchor, float rotate)
    {
        StringBuilder outFormText = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            outFormText.AppendFormat("<tspan x=\"{0}\" dy=\"1em\">{1}</tspan>\n",
                    x * cof, System.Security.SecurityElement.Escape(text[i]));
        }

        sb.AppendFormat(
            "<text x=\"{0}\" y=\"{1}\" font-size=\"{3}\" transform=\"rotate({6}, {7}, {8})\" " +
            "style=\"fill:{2};font-family:Roboto Condensed, sans-serif;text-anchor:{5}\">{4}</text>\n",
        x * cof, y * cof, 
        ColorToSVG(color),
        fontSize, outFormText.ToString(), textAnchor.ToString(), rotate, x * cof, y * cof);
    }

    /// <summary>
    /// Encodes the texture as PNG and embeds it as a base64 data URI. A null texture or null
    /// encoding writes nothing. The vertical scale is fixed at 1.
    /// </summary>
    public void AddFurniture(Texture2D preview, float x, float y, float h, float w, float scx, float an, string roomClass)
    {
        if (preview == null) return;
        byte[] bytes = preview.EncodeToPNG();
        if (bytes != null)
        {
            AddFurniture(string.Format("data:image/png;base64,{0}", Convert.ToBase64String(bytes)),
                x, y, h, w, scx, 1f, an, roomClass);
        }
    }

    /// <summary>
    /// Places the image at x, y with size w by h and transforms it in order: scale by scx and scy,
    /// translate by minus centre times (scale - 1), then rotate by an around the centre. The
    /// translate makes the scale act about the centre: for x = 0, w = 10 and scx = 2, the centre is
    /// 5 and the offset -5, so the left edge lands at -5 and the image grows equally both ways. The
    /// class becomes Furniture plus roomClass when one is given.
    /// </summary>
    public void AddFurniture(string data, float x, float y, float h, float w, float scx, float scy, float an, string roomClass)
    {
        Vector2 scales = new Vector2(scx, scy);
        sb.AppendFormat("<image xlink:href=\"{0}\" x=\"{1}\" y=\"{2}\" height=\"{3}\" width=\"{4}\" transform=\"" +
            "rotate({5}, {6}, {7}) translate({8}, {9}) scale({10}, {11})\" class =\"Furniture{12}\" preserveAspectRatio=\"none\"/>\n",
            data, x * cof, y * cof, h * cof, w * cof, an, (x + w * 0.5f) * cof, (y + h * 0.5f) * cof, -1f * (x + w * 0.5f) * (scales.x - 1f) * cof, -1f * (y + h * 0.5f) * (scales.y - 1f) * cof, scales.x, scales.y, string.IsNullOrEmpty(roomClass) ? "" : string.Format(" {0}", roomClass));
    }

    /// <summary>
    /// Wraps SVG markup in a group whose transform rotates by an around (xc + w/2, yc - h/2),
    /// translates by (x, y) and scales by scx and scy, with positions scaled by cof. The markup
    /// itself is written unchanged as the group's content.
    /// </summary>
    public void AddFurnitureAsSVG(string data, float x, float y, float h, float w, float scx, float scy, float an, string roomClass,
        float xc, float yc)
    {
        Vector2 scales = new Vector2(scx, scy);
        sb.AppendFormat("\n\n<g transform=\"rotate({5}, {6}, {7}) translate({8}, {9}) scale({10}, {11})\" class =\"Furniture{12}\" preserveAspectRatio=\"none\">\n",
            data, x * cof, y * cof, h * cof, w * cof, an, (xc + w * 0.5f) * cof, (yc - h * 0.5f) * cof, x * cof, y * cof, scales.x, scales.y, string.IsNullOrEmpty(roomClass) ? "" : string.Format(" {0}", roomClass));
        sb.AppendFormat("{0}\n</g>\n", data);
    }

    /// <summary>
    /// Draws through the x and z of each point, scaled by cof; y is ignored. points[0] is read
    /// unchecked, so the list needs at least one point. close adds Z, joining the last point back
    /// to the first.
    /// </summary>
    public void AddPath(List<Vector3> points, float strokeWidth, Color color, bool close = true)
    {
        sb.AppendFormat("<path d=\"M {0} {1}", points[0].x*cof, points[0].z*cof);
        for (int i = 1; i < points.Count; i++)
        {
            sb.AppendFormat(" L {0} {1}", points[i].x * cof, points[i].z * cof);
        }
        sb.AppendFormat("{2}\" stroke =\"{0}\" stroke-width=\"{1}\" fill=\"none\"/>\n", ColorToSVG(color), strokeWidth.ToString(),
            close ? " Z" : "");
    }

    /// <summary>
    /// strokLineType is a raw attribute string such as GetSVGLineTypeString returns; null or empty
    /// adds nothing.
    /// </summary>
    public void AddMarkedPath(List<Vector3> points, string strokeWidth, Color color, string markerStart, string markerEnd,string strokLineType = null,  bool close = true)
    {
        sb.AppendFormat("<path d=\"M {0} {1}", points[0].x * cof, points[0].z * cof);
        for (int i = 1; i < points.Count; i++)
        {
            sb.AppendFormat(" L {0} {1}", points[i].x * cof, points[i].z * cof);
        }
        sb.AppendFormat("{2}\" stroke =\"{0}\" stroke-width=\"{1}\" fill=\"none\" marker-start=\"url(#{3})\" marker-end=\"url(#{4})\" {5}/>\n",
            ColorToSVG(color),
            strokeWidth,
            close ? " Z" : "", markerStart, markerEnd, 
            string.IsNullOrEmpty( strokLineType ) ? "" : " " + strokLineType );
    }

    /// <summary>
    /// Always closed with Z and filled with fill.
    /// </summary>
    public void AddPath(List<Vector3> points, float strokeWidth, Color color, Color fill)
    {
        sb.AppendFormat("<path d=\"M {0} {1}", points[0].x * cof, points[0].z * cof);
        for (int i = 1; i < points.Count; i++)
        {
            sb.AppendFormat(" L {0} {1}", points[i].x * cof, points[i].z * cof);
        }
        sb.AppendFormat(" Z\" stroke =\"{0}\" stroke-width=\"{1}\" fill=\"{2}\"/>\n", ColorToSVG(color), strokeWidth.ToString(), ColorToSVG(fill));
    }

    /// <summary>
    /// The optional id lets other elements reference the path. It is left open with no Z, and the
    /// stroke width string is written as given.
    /// </summary>
    public void AddPath(List<Vector3> points, string id, string strokeWidth, Color color)
    {
        sb.Append("<path ");
        if (!string.IsNullOrEmpty(id))
        {
            sb.AppendFormat("id=\"{0}\" ", id);
        }
        sb.AppendFormat("d=\"M {0} {1}", points[0].x * cof, points[0].z * cof);
        for (int i = 1; i < points.Count; i++)
        {
            sb.AppendFormat(" L {0} {1}", points[i].x * cof, points[i].z * cof);
        }
        sb.AppendFormat("\" stroke =\"{0}\" stroke-width=\"{1}\" fill=\"none\"/>\n", ColorToSVG(color), strokeWidth.ToString());
    }

    /// <summary>
    /// Quadratic curve from p1 to p2 pulled toward control point cp, using x and z; here the stroke
    /// width is scaled by cof.
    /// </summary>
    public void AddCurvedPath(Vector3 p1, Vector3 p2, Vector3 cp, float strokeWidth, Color color)
    {
        sb.AppendFormat("<path d=\"M{0} {1} Q{2} {3} {4} {5}", p1.x * cof, p1.z * cof, cp.x * cof, cp.z * cof, p2.x * cof, p2.z * cof);
        sb.AppendFormat("\" stroke =\"{0}\" stroke-width=\"{1}\" fill=\"none\"/>\n", ColorToSVG(color), strokeWidth * cof);
    }

    /// <summary>
    /// Circular arc of radius r from p1 to p2 with the small-arc flag 0 and sweep flag 1, so it
    /// bends clockwise in SVG's y-down space. If r is shorter than half the chord, SVG renderers
    /// enlarge it until the arc fits.
    /// </summary>
    public void AddRadiusPath(Vector3 p1, Vector3 p2, float r, float strokeWidth, Color color)
    {
        sb.AppendFormat("<path d=\"M{0} {1} A{2} {2} 0 0 1 {4} {5}", p1.x * cof, p1.z * cof, r * cof, r * cof, p2.x * cof, p2.z * cof);
        sb.AppendFormat("\" stroke =\"{0}\" stroke-width=\"{1}\" fill=\"none\"/>\n", ColorToSVG(color), strokeWidth * cof);
    }

    /// <summary>
    /// Closed outline through the x and z of points; styleClass and strokLineType are optional and
    /// omitted when null or empty.
    /// </summary>
    public void AddPolygon(List<Vector3> points, string id, string strokeWidth, Color color, Color fill, string styleClass = null, string strokLineType = null)
    {
        sb.Append("<polygon ");
        if (!string.IsNullOrEmpty(id))
        {
            sb.AppendFormat("id=\"{0}\" ", id);
        }
        sb.AppendFormat("points=\"{0},{1}", points[0].x * cof, points[0].z * cof);
        for (int i = 1; i < points.Count; i++)
        {
            sb.AppendFormat(" {0},{1}", points[i].x * cof, points[i].z * cof);
        }
        sb.AppendFormat("\" {3} stroke =\"{0}\" stroke-width=\"{1}\" fill=\"{2}\" {4}/>\n", ColorToSVG(color), strokeWidth, ColorToSVG(fill),
            string.IsNullOrEmpty(styleClass) ? "" : string.Format(" class =\"{0}\"", styleClass),
            string.IsNullOrEmpty(strokLineType) ? "" : " " + strokLineType);
    }

    /// <summary>
    /// Appearance comes only from the class; the id attribute is written even when id is empty.
    /// </summary>
    public void AddPolygon(List<Vector3> points, string id, string styleClass)
    {
        sb.AppendFormat("<polygon id=\"{0}\" points=\"{1},{2}", id, points[0].x * cof, points[0].z * cof);
        for (int i = 1; i < points.Count; i++)
        {
            sb.AppendFormat(" {0},{1}", points[i].x * cof, points[i].z * cof);
        }
        sb.AppendFormat("\" class =\"{0}\"/>\n", styleClass);
    }

    /// <summary>
    /// Opens a group; each BeginGroup needs a later EndGroup, or the document ends with an unclosed
    /// element.
    /// </summary>
    public void BeginGroup(string id, string @class)
    {
        sb.AppendFormat("<g id=\"{0}\"", id);
        if (!string.IsNullOrEmpty(@class))
        {
            sb.AppendFormat(" class = \"{0}\"", @class);
        }
        sb.AppendLine(">");
    }

    public void EndGroup()
    {
        sb.Append("</g>\n\n");
    }

    /// <summary>
    /// Draws a grey stem from (cx, ct) down to (cx, cy), a circle of radius 2.8 centred 1 unit
    /// below cy, and 14-size label text centred at cy + 2.3 so it falls within the circle.
    /// </summary>
    public void AddCornerMarker(float cx, float cy, float ct, Color fillColor, Color textColor, Color color, string text)
    {
        AddLine(cx, ct, cx, cy, Color.gray, 1f);
        AddCircle(cx, cy + 1f, 2.8f, 1f, fillColor, color, 1f);
        AddText(text, cx, cy + 2.3f, textColor, 14, SVGTextAnchor.middle);
    }

    /// <summary>
    /// Same marker without the stem, and with a circle stroke width of 2.
    /// </summary>
    public void AddCornerMarker(float cx, float cy, Color fillColor, Color textColor, Color color, string text)
    {
        AddCircle(cx, cy + 1f, 2.8f, 2f, fillColor, color, 1f);
        AddText(text, cx, cy + 2.3f, textColor, 14, SVGTextAnchor.middle);
    }

    /// <summary>
    /// Aligned dimension: two extension lines run from the measured points along a normal, the
    /// dimension line is set back textDistance from their ends, and the label sits at the midpoint
    /// rotated along the line. For (0,0) to (10,0) with defaults, dir is (1,0) and normal (0,-1).
    /// The extensions reach y = -9, the dimension line runs at y = -6, the angle becomes 180 + 180
    /// = 360, and the text goes to (5, -6.5).
    /// </summary>
    public void AddSize(float x1, float x2, float y1, float y2, Color textColor, Color color, string text, float captionDistance = 6, float textDistance = 3, bool addLeftLine = true, bool addRightLine = true)
    {
        Vector2 dir = new Vector2(x2 - x1, y2 - y1).normalized;
        // normal is dir turned a quarter turn, so swapping the two end points moves the dimension
        // to the other side.
        Vector2 normal = new Vector2(dir.y, -dir.x);
        float sum = captionDistance + textDistance;
        Vector2 lp1 = new Vector2(x1, y1) + normal * sum;
        Vector2 lp2 = new Vector2(x2, y2) + normal * sum;
        if(addLeftLine)
            AddLine(x1, y1, lp1.x, lp1.y, color, 0.4f);
        if (addRightLine)
            AddLine(x2, y2, lp2.x, lp2.y, color, 0.4f);
        lp1 -= normal * textDistance;
        lp2 -= normal * textDistance;
        AddLine(lp1.x, lp1.y, lp2.x, lp2.y, color, 0.4f);
        // Vector2.Angle returns an unsigned 0 to 180, so the corrections below pick the sign and
        // half-turn. Text along a horizontal line comes out at 0 or 360 degrees whichever way the
        // points are ordered. The two branches that add or subtract 180 also move the text offset
        // to the outer side of the line.
        float angle = Vector2.Angle(Vector2.left, dir);
        float normalCos = Vector2.Dot(Vector2.up, dir);
        float dirCos = Vector2.Dot(Vector2.left, dir);
        Vector2 textOffset = -normal * 0.5f;
        if (normalCos > 0) angle = -angle;
        if (normalCos == -1f)
        {
            angle = angle - 180f;
            textOffset = normal * 0.5f;
        }
        if (dirCos < 0)
        {
            angle = angle + 180;
            textOffset = normal * 0.5f;
        }
        Vector2 tp = (lp1 + lp2) * 0.5f + textOffset;
        AddText(text, tp.x, tp.y, textColor, 8, SVGTextAnchor.middle, angle);
    }

    /// <summary>
    /// Same placement and rotation as AddSize, but writes only the label, with a caller-chosen font
    /// size and no lines.
    /// </summary>
    public void AddSimpleSize(float x1, float x2, float y1, float y2, Color textColor, int fontSize, string text, float captionDistance = 6, float textDistance = 3)
    {
        Vector2 dir = new Vector2(x2 - x1, y2 - y1).normalized;
        Vector2 normal = new Vector2(dir.y, -dir.x);
        float offset = captionDistance + textDistance;
        Vector2 lp1 = new Vector2(x1, y1) + normal * offset;
        Vector2 lp2 = new Vector2(x2, y2) + normal * offset;
        float angle = Vector2.Angle(Vector2.left, dir);
        float normalCos = Vector2.Dot(Vector2.up, dir);
        float dirCos = Vector2.Dot(Vector2.left, dir);
        Vector2 textOffset = -normal * 0.5f;
        if (normalCos > 0) angle = -angle;
        if (normalCos == -1f)
        {
            angle = angle - 180f;
            textOffset = normal * 0.5f;
        }
        if (dirCos < 0)
        {
            angle = angle + 180;
            textOffset = normal * 0.5f;
        }
        Vector2 tp = (lp1 + lp2) * 0.5f + textOffset;
        AddText(text, tp.x, tp.y, textColor, fontSize, SVGTextAnchor.middle, angle);
    }

    /// <summary>
    /// Projects both end points into the SVG plane with ScanRoomContainer.Point2SVGPoint, then
    /// draws as AddSize does. dl.sign picks the side and dl.indent the distance. Marker ids come
    /// from MarkerTypeId with the point type and line colour, so AddDimensionMarkers must already
    /// have written matching ids.
    /// </summary>
    public void AddDimensionLine(DimensionLine dl, Vector3 upleftCenter, float leftSide, float topSide, float sizeZ)
    {
        float captionDistance = ScanRoomContainer.Float2SVGDistance(Mathf.Abs(dl.indent));
        float textDistance = 1f;

        Vector3 p13d = ScanRoomContainer.Point2SVGPoint(dl.p1.pos, upleftCenter, leftSide, topSide, sizeZ);
        Vector3 p23d = ScanRoomContainer.Point2SVGPoint(dl.p2.pos, upleftCenter, leftSide, topSide, sizeZ);

        float x1 = p13d.x;
        float y1 = p13d.z;

        float x2 = p23d.x;
        float y2 = p23d.z;

        Vector2 dir = new Vector2(x2 - x1, y2 - y1).normalized;
        Vector2 normal = new Vector2(dir.y, -dir.x) * dl.sign;
        // An end of type none gets no overshoot: its extension line stops exactly on the dimension
        // line, while other types run 1 unit past it.
        float tpt = dl.p1Type == (int)DimensionPoitnType.none ? 0 : textDistance;
        float tpt2 = dl.p2Type == (int)DimensionPoitnType.none ? 0 : textDistance;

        Vector2 lp1 = new Vector2(x1, y1) + normal * (captionDistance + tpt);
        Vector2 lp2 = new Vector2(x2, y2) + normal * (captionDistance + tpt2);

        string markerType1 = DimensionPoitnType2SVGMarker(dl.p1Type);
        string markerType2 = DimensionPoitnType2SVGMarker(dl.p2Type);

        AddLine(x1, y1, lp1.x, lp1.y, dl.lineColor, 0.4f);
        AddLine(x2, y2, lp2.x, lp2.y, dl.lineColor, 0.4f);
        lp1 -= normal * tpt;
        lp2 -= normal * tpt2;

        float chainLen = 1f;
        // At chain ends the dimension line runs chainLen past the extension line, and a tick
        // through the crossing point is added below.
        Vector2 markerMoveOffset1 = dl.p1Type == (int)DimensionPoitnType.chain ? -dir * chainLen : Vector2.zero;
        Vector2 markerMoveOffset2 = dl.p2Type == (int)DimensionPoitnType.chain ? dir * chainLen : Vector2.zero;
        string lineHexColor = ColorHelper.HexFromRGB(dl.lineColor);

        AddMarkedLine(lp1.x + markerMoveOffset1.x, lp1.y + markerMoveOffset1.y, lp2.x + markerMoveOffset2.x, lp2.y + markerMoveOffset2.y, dl.lineColor, 0.4f, 1f, MarkerTypeId( markerType1, lineHexColor), MarkerTypeId(markerType2, lineHexColor));

        if (dl.p1Type == (int)DimensionPoitnType.chain)
        {
            // The tick runs from lp1 + dir + normal to lp1 - dir - normal, a 45-degree slash about
            // 2.83 units long centred on the crossing.
            Vector2 cp11 = lp1 + dir * chainLen + normal * chainLen;
            Vector2 cp12 = lp1 - dir * chainLen - normal * chainLen;
            AddLine(cp11.x, cp11.y, cp12.x, cp12.y, dl.lineColor, 0.4f);
        }
        if (dl.p2Type == (int)DimensionPoitnType.chain)
        {
            Vector2 cp21 = lp2 + dir * chainLen + normal * chainLen;
            Vector2 cp22 = lp2 - dir * chainLen - normal * chainLen;
            AddLine(cp21.x, cp21.y, cp22.x, cp22.y, dl.lineColor, 0.4f);
        }

        // Same rotation choice as AddSize, but without moving the text.
        float angle = Vector2.Angle(Vector2.left, dir);
        float normalCos = Vector2.Dot(Vector2.up, dir);
        float dirCos = Vector2.Dot(Vector2.left, dir);

        if (normalCos > 0) angle = -angle;
        if (normalCos == -1f)
        {
            angle = angle - 180f;
        }

        if (dirCos < 0)
        {
            angle = angle + 180;
        }

        // The label's world position is moved down along the text's up axis by pivot.y times half
        // its height times its world scale, then projected, and that point becomes the text
        // anchor.
        Vector3 p3 = ScanRoomContainer.Point2SVGPoint(dl.text.transform.position -
            dl.text.transform.up*((dl.text.transform as RectTransform).pivot.y * dl.text.bounds.size.y * 0.5f * dl.text.transform.lossyScale.y),
            upleftCenter, leftSide, topSide, sizeZ);

        AddText(dl.text.text, p3.x, p3.z, dl.fontColor, ScanRoomContainer.Font2SVGFont(dl.fontSize), SVGTextAnchor.middle, angle);
    }

    /// <summary>
    /// Leader line from p1 to p2 with a marker only at the start, then an unmarked line from p2 to
    /// P3W. The label is placed as in AddDimensionLine but never rotated.
    /// </summary>
    public void AddNoteObject(NoteObject dl, Vector3 upleftCenter, float leftSide, float topSide, float sizeZ)
    {
        Vector3 p13d = ScanRoomContainer.Point2SVGPoint(dl.p1.pos, upleftCenter, leftSide, topSide, sizeZ);
        Vector3 p23d = ScanRoomContainer.Point2SVGPoint(dl.p2.pos, upleftCenter, leftSide, topSide, sizeZ);
        Vector3 p33d = ScanRoomContainer.Point2SVGPoint(dl.P3W, upleftCenter, leftSide, topSide, sizeZ);

        float x1 = p13d.x;
        float y1 = p13d.z;

        float x2 = p23d.x;
        float y2 = p23d.z;

        float x3 = p33d.x;
        float y3 = p33d.z;

        string markerType1 = DimensionPoitnType2SVGMarker(dl.p1Type);
        string lineHexColor = ColorHelper.HexFromRGB(dl.lineColor);
        AddMarkedLine(x1, y1, x2, y2, dl.lineColor, 0.4f, 1f, MarkerTypeId( markerType1, lineHexColor), "");
        AddLine(x2, y2, x3, y3, dl.lineColor, 0.4f);

        Vector3 p3 = ScanRoomContainer.Point2SVGPoint(dl.text.transform.position - dl.text.transform.up * ((dl.text.transform as RectTransform).pivot.y * dl.text.bounds.size.y * 0.5f
            * dl.text.transform.lossyScale.y),
            upleftCenter, leftSide, topSide, sizeZ);

        AddText(dl.text.text, p3.x, p3.z, 
            dl.fontColor, ScanRoomContainer.Font2SVGFont((int)dl.text.fontSize),
            SVGTextAnchor.middle, 0f);
    }

    /// <summary>
    /// Polygons need more than two points; with fewer, nothing is written. Points are projected
    /// into the SVG plane inside a new list, so the figure's own points are left untouched.
    /// </summary>
    public void AddFigure2D(Figure2D dl, Vector3 upleftCenter, float leftSide, float topSide, float sizeZ)
    {
        List<Vector3> shapePoints = new List<Vector3>();
        shapePoints.AddRange(dl.GlobalPoints);
        if (shapePoints.Count > 2)
        {
            for (int k = 0; k < shapePoints.Count; k++)
            {
                shapePoints[k] = ScanRoomContainer.Point2SVGPoint(shapePoints[k], upleftCenter, leftSide, topSide, sizeZ);
            }
            AddPolygon(shapePoints, "shape_" + dl.id.ToString(), LineWidthToSVGLineWidth(dl.LineThinckness), dl.LineColor, dl.FillColor, null, GetSVGLineTypeString(dl.LineType, dl.LineThinckness));
        }
    }

    /// <summary>
    /// Open polyline with end markers; it needs at least two points, otherwise nothing is written.
    /// A chain end pushes its end point 1 unit outward along the end segment, so the line
    /// overshoots, and a diagonal tick is drawn through the original end point.
    /// </summary>
    public void AddPolygonalChain(PolygonalChain dl, Vector3 upleftCenter, float leftSide, float topSide, float sizeZ)
    {
        List<Vector3> shapePoints = new List<Vector3>();
        shapePoints.AddRange(dl.GlobalPoints);
        if (shapePoints.Count > 1)
        {
            for (int k = 0; k < shapePoints.Count; k++)
            {
                shapePoints[k] = ScanRoomContainer.Point2SVGPoint(shapePoints[k], upleftCenter, leftSide, topSide, sizeZ);
            }
            string type1 = DimensionPoitnType2SVGMarker(dl.p1Type, "pol");
            string type2 = DimensionPoitnType2SVGMarker(dl.p2Type, "pol");

            string lineHexColor = ColorHelper.HexFromRGB(dl.LineColor);

            float dis = 1f;

            // noChainB points from the second point toward the first, outward at the start;
            // noChainE does the same at the end. Coincident points give a zero direction and so no
            // offset.
            Vector3 normDir = shapePoints[0] - shapePoints[1];
            Vector3 noChainB = normDir.normalized;

            normDir = shapePoints[shapePoints.Count - 1] - shapePoints[shapePoints.Count - 2];
            Vector3 noChainE = normDir.normalized;

            Vector3 tooffset1 = dl.p1Type == (int)DimensionPoitnType.chain ? noChainB * dis : Vector3.zero;
            Vector3 tooffset2 = dl.p2Type == (int)DimensionPoitnType.chain ? noChainE * dis : Vector3.zero;

            shapePoints[0] += tooffset1;
            shapePoints[shapePoints.Count - 1] += tooffset2;

            string lineWidthSVG = LineWidthToSVGLineWidth(dl.LineThinckness);
            AddMarkedPath(shapePoints, lineWidthSVG, dl.LineColor, MarkerTypeId(type1, lineHexColor), MarkerTypeId(type2, lineHexColor), GetSVGLineTypeString(dl.LineType, dl.LineThinckness), false);

            if (dl.p1Type == (int)DimensionPoitnType.chain)
            {
                // cn is perpendicular to the end segment in the x-z plane; subtracting tooffset
                // brings the tick back to the original end point.
                Vector3 cn = Vector3.Cross(Vector3.up, noChainB);
                Vector3 cp11 = shapePoints[0] + noChainB * dis + cn * dis - tooffset1;
                Vector3 cp12 = shapePoints[0] - noChainB * dis - cn * dis - tooffset1;
                AddLine(cp11.x, cp11.z, 
                    cp12.x, cp12.z, dl.LineColor, lineWidthSVG);
            }

            if (dl.p2Type == (int)DimensionPoitnType.chain)
            {
                Vector3 cn = Vector3.Cross(Vector3.up, noChainE);
                Vector3 cp21 = shapePoints[shapePoints.Count - 1] + noChainE * dis + cn * dis- tooffset2;
                Vector3 cp22 = shapePoints[shapePoints.Count - 1] - noChainE * dis - cn * dis- tooffset2;
                AddLine(cp21.x, cp21.z,cp22.x, cp22.z, dl.LineColor, lineWidthSVG);
            }
        }
    }

    /// <summary>
    /// Converts a thickness to a stroke width string; 2 gives 0.8.
    /// </summary>
    private string LineWidthToSVGLineWidth(float w)
    {
        return (w * 0.4f).ToString();
    }

    /// <summary>
    /// Dashed gives equal dashes and gaps of 1.6 times the thickness, so thickness 2 gives 3.2 3.2.
    /// Dotted uses 0.5-long dashes with round caps and the same gap. Any other type returns null,
    /// so callers write no attribute.
    /// </summary>
    private string GetSVGLineTypeString(UILineType lineType, float lineWidth)
    {
        string res = null;

        if (lineType == UILineType.Dashed)
        {
            res = "stroke-dasharray=\""  + LineWidthToSVGLineWidth(lineWidth * 4) + " " + LineWidthToSVGLineWidth(lineWidth * 4f) + "\"" ;
        }
        else if (lineType == UILineType.Dotted)
        {
            res = string.Format("stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-dasharray=\"{0} {1}\"", 0.5f, LineWidthToSVGLineWidth(lineWidth * 4f));
        }

        return res;
    }

    /// <summary>
    /// Horizontal dimension below the larger of y1 and y2 in SVG's y-down space, with yText =
    /// max(y1, y2) + 9 + dy. For y1 = 10, y2 = 12 and dy = 0, the extensions reach 20, the
    /// dimension line is at 18, and the label baseline is at 17, centred between x1 and x2.
    /// </summary>
    public void AddHSize(float x1, float x2, float y1, float y2, float dy, Color textColor, Color color, string text, bool addLeftLine, bool addRightLine)
    {

        float yText = Mathf.Max(y1, y2) + 6 + 3 + dy;
        if(addLeftLine)
            AddLine(x1, y1, x1, yText - 1f, color, 0.4f);
        if(addRightLine)
            AddLine(x2, y2, x2, yText - 1f, color, 0.4f);
        AddLine(x1, yText - 3f, x2, yText - 3f, color, 0.4f);
        AddText(text, (x1 + x2) * 0.5f, yText - 3f - 1f, textColor, 11, SVGTextAnchor.middle);
    }

    /// <summary>
    /// Compact variant: yText = max(y1, y2) + 3, the line is at yText - 1.5 and the label at yText
    /// - 2.5, with no extra offset.
    /// </summary>
    public void AddHSizeSmall(float x1, float x2, float y1, float y2, Color textColor, Color color, string text, bool addLeftLine, bool addRightLine)
    {
        float yText = Mathf.Max(y1, y2) + 3f;
        if (addLeftLine)
            AddLine(x1, y1, x1, yText , color, 0.4f);
        if (addRightLine)
            AddLine(x2, y2, x2, yText , color, 0.4f);
        AddLine(x1, yText - 1.5f, x2, yText - 1.5f, color, 0.4f);
        AddText(text, (x1 + x2) * 0.5f, yText - 2.5f, textColor, 11, SVGTextAnchor.middle);
    }

    /// <summary>
    /// Vertical dimension left of the smaller x, with xText = min(x1, x2) - 9 - dx. Extensions stop
    /// at xText + 1, the line is at xText + 3, and the label sits at xText + 2, rotated -90 to read
    /// along it.
    /// </summary>
    public void AddVSize(float x1, float x2, float y1, float y2, float dx, Color textColor, Color color, string text, bool addTopLine, bool addDownLine)
    {
        float xText = Mathf.Min(x1, x2) - 6 - 3 - dx;
        if (addTopLine)
            AddLine(x1, y1, xText + 1f, y1, color, 0.4f);
        if (addDownLine)
            AddLine(x2, y2, xText + 1f, y2, color, 0.4f);
        AddLine(xText + 3f, y1, xText + 3f, y2, color, 0.4f);
        AddText(text, xText + 2f, (y1 + y2) * 0.5f, textColor, 11, SVGTextAnchor.middle, -90);
    }

    /// <summary>
    /// Compact variant: xText = min(x1, x2) - 3, the line is at xText + 1.5 and the label at xText
    /// + 0.5.
    /// </summary>
    public void AddVSizeSmall(float x1, float x2, float y1, float y2, Color textColor, Color color, string text, bool addTopLine, bool addDownLine)
    {
        float xText = Mathf.Min(x1, x2) - 3f;
        if (addTopLine)
        {
            AddLine(x1, y1, xText, y1, color, 0.4f);
        }
        if (addDownLine)
        {
            AddLine(x2, y2, xText , y2, color, 0.4f);
        }
        AddLine(xText + 1.5f, y1, xText + 1.5f, y2, color, 0.4f);
        AddText(text, xText + 0.5f, (y1 + y2) * 0.5f, textColor, 11, SVGTextAnchor.middle, -90);
    }

    /// <summary>
    /// The frame is drawn first. Hatch marks need the window larger than 7.5 by 9 to fit a 3.5 by 5
    /// mark inset by 4. A second mark goes near the bottom-right when width exceeds 15 or height
    /// exceeds 18; for a 16 by 10 rect it starts at x + 8.5, y + 1.
    /// </summary>
    public void AddWindow(Rect rect)
    {
        AddRect(rect.x, rect.y, rect.width, rect.height, 0.4f, "none", Color.black, 1f, 0f);
        if (rect.width > 7.5f && rect.height > 9f)
        {
            AddWindowSharks(rect.x + 4f, rect.y + 4f, 3.5f, 5f);
            if (rect.width > 15f || rect.height > 18f)
                AddWindowSharks(rect.x + rect.width - 7.5f, rect.y + rect.height - 9f, 3.5f, 5f);
        }
    }

    /// <summary>
    /// Three parallel grey diagonals within a w by h box: the full diagonal plus a half-length one
    /// on each side of it.
    /// </summary>
    private void AddWindowSharks(float x, float y, float w, float h)
    {
        AddLine(x, y + h, x + w, y, Color.gray, 0.2f);
        AddLine(x, y + h * 0.5f, x + w * 0.5f, y, Color.gray, 0.2f);
        AddLine(x + w * 0.5f, y + h, x + w, y + h * 0.5f, Color.gray, 0.2f);
    }

    /// <summary>
    /// Outline plus a small grey knob at 90 percent of the width and 20 units above the bottom
    /// edge.
    /// </summary>
    public void AddDoor(Rect rect)
    {
        AddRect(rect.x, rect.y, rect.width, rect.height, 0.4f, "none", Color.black, 1f, 0f);
        AddCircle(rect.x + rect.width - rect.width * 0.1f, rect.y + rect.height - 20, 0.5f, 1f, Color.gray, Color.gray, 1f);
    }

    /// <summary>
    /// Chooses a symbol by exact, case-sensitive type string; unknown types get a plain rectangle.
    /// rr is a tiny corner radius that is still above zero, so AddRect writes rx and ry.
    /// </summary>
    public void AddElectricElement(string type, Rect r)
    {
        float rr = 0.01f;
        if (type == "switch")
        {
            AddRect(r, Color.black, 0.5f, rr);
        }
        else if (type == "switch2")
        {
            AddRect(r, Color.black, 0.5f, rr);
            AddLine(r.xMin + r.width * 0.5f, r.yMin, r.xMin + r.width * 0.5f, r.yMax, Color.black, 0.5f);
        }
        else if (type == "powersocket")
        {
            AddPowerSocket(r);
        }
        else if (type == "powersocket2g")
        {
            // Two sockets side by side, each in one half of r; powersocket2v below splits top and
            // bottom instead.
            Rect r1 = new Rect(r.x, r.y, r.width * 0.5f, r.height);
            Rect r2 = new Rect(r.x + r.width * 0.5f, r.y, r.width * 0.5f, r.height);
            AddPowerSocket(r1);
            AddPowerSocket(r2);
        }
        else if (type == "powersocket2v")
        {
            Rect r1 = new Rect(r.x, r.y, r.width, r.height * 0.5f);
            Rect r2 = new Rect(r.x, r.y + r.height * 0.5f, r.width, r.height * 0.5f);
            AddPowerSocket(r1);
            AddPowerSocket(r2);
        }
        else if (type == "tv")
        {
            AddRect(r, Color.black, 0.5f, rr);
            AddCircle(r.xMin + r.width * 0.5f, r.yMin + r.height * 0.5f, r.height * 0.1f, 0.25f, Color.black);
        }
        else if (type == "phone")
        {
            AddRect(r, Color.black, 0.5f, rr);
            float h = r.height * 0.2f;
            AddRect(new Rect(r.xMin + r.width * 0.5f - h * 0.5f, r.yMin + r.height * 0.5f - h * 0.5f, h, h), Color.black, 0.25f, 0f);
        }
        else if (type == "lamp")
        {
            // For a 2 by 2 rect the circle is centred at (xMin + 1, yMin + 1) with radius 2. The
            // cross lines run from xMin + 2.4 to xMin - 0.4 on each axis, so the X is centred on
            // the circle and stays just inside it.
            float r5 = Mathf.Min(r.width, r.height) * 0.5f;
            AddCircle(r.xMin + r5, r.yMin + r5, r5 * 2, 0.5f, Color.black);
            float s = 2.4f;
            AddLine(r.xMin + r5 * s, r.yMin + r5 * s, r.xMax - r5 * s, r.yMax - r5 * s, Color.black, 0.25f);
            AddLine(r.xMin + r5 * s, r.yMax - r5 * s, r.xMax - r5 * s, r.yMin + r5 * s, Color.black, 0.25f);
        }
        else if (type == "out")
        {
            float r5 = Mathf.Min(r.width, r.height) * 0.5f;
            AddCircle(r.xMin + r5, r.yMin + r5, r5, 0.5f, Color.black);
        }
        else if (type == "firealertbutton")
        {
            AddRect(r, Color.black, 0.5f, rr);
            AddCircle(r.xMin + r.width * 0.25f, r.yMin + r.height * 0.5f, r.height * 0.1f, 0.25f, Color.black);
            AddCircle(r.xMin + r.width * 0.75f, r.yMin + r.height * 0.5f, r.height * 0.1f, 0.25f, Color.black);
            AddCircle(r.xMin + r.width * 0.5f, r.yMin + r.height * 0.5f, r.height * 0.15f, 0.5f, Color.black);
        }
        else if (type == "doorbell")
        {
            AddRect(r, Color.black, 0.5f, rr);
            AddCircle(r.xMin + r.width * 0.5f, r.yMin + r.height * 0.5f, r.height * 0.25f, 0.5f, Color.black);
        }
        else if (type == "electricalpanel")
        {
            AddRect(r, Color.black, 0.5f, rr);
            AddRect(new Rect(r.xMin + r.width * 0.1f, r.yMin + r.height * 0.25f, r.width * 0.8f, r.height * 0.5f), Color.black, 0.5f, rr);
        }
        else if (type == "hatchrevision")
        {
            AddRect(r, Color.black, 0.5f, rr);
            AddRect(new Rect(r.xMin + 0.5f, r.yMin + 0.5f, r.width - 1, r.height - 1), Color.black, 0.5f, rr);
            AddRect(new Rect(r.xMin + r.width - 1.25f, r.yMin + r.height * 0.5f - 0.5f, 0.5f, 1), Color.black, 0.25f, rr);
        }
        else
        {
            AddRect(r, Color.black, 0.5f, rr);
        }
    }

    /// <summary>
    /// Circle whose radius is half the shorter side, touching r's left and top edges, with two pin
    /// dots at 0.4 of that radius to either side of the centre.
    /// </summary>
    private void AddPowerSocket(Rect r)
    {
        float r5 = Mathf.Min(r.width, r.height) * 0.5f;
        AddCircle(r.xMin + r5, r.yMin + r5, r5, 0.5f, Color.black);
        AddCircle(r.xMin + r5 + r5 * 0.4f, r.yMin + r5, 0.1f, 0.25f, Color.black);
        AddCircle(r.xMin + r5 - r5 * 0.4f, r.yMin + r5, 0.1f, 0.25f, Color.black);
    }

    /// <summary>
    /// Channels are scaled to 0-255 and rounded to whole numbers. Alpha of 0.99 or more gives
    /// rgb(...), anything lower gives rgba with alpha to two places. For example (1, 0.2, 0, 1)
    /// gives rgb(255,51,0), and with alpha 0.5 it gives rgba(255,51,0,0.50).
    /// </summary>
    public static string ColorToSVG(Color c)
    {
        if(c.a >= 0.99f)
        return string.Format("rgb({0},{1},{2})", (c.r * 255f).ToString("f0"), (c.g * 255f).ToString("f0"), (c.b * 255f).ToString("f0"));
        return string.Format("rgba({0},{1},{2},{3})", (c.r * 255f).ToString("f0"), (c.g * 255f).ToString("f0"), (c.b * 255f).ToString("f0"), c.a.ToString("f2"));
    }
}
