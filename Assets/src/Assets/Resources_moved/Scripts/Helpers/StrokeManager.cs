/*
 * Maps line-type markers in SVG markup to stroke colours and thicknesses, and rewrites SVG text
 * for export. Init stores the current Flat and reads its small stroke width. TypesLine rebuilds
 * the L/M/S table on every read from that Flat's settings, and uses 1, 0.5 and 0.25 when no Flat
 * or settings are stored. GetStroke and PrepareSvgToExport read this table, so Init, called
 * directly or through ApplyStroke, has to run first for per-project widths to apply. ApplyStroke
 * then asks each SVG counter's parent to redraw its 2D view, one per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class StrokeManagher
{
    /// <summary>
    /// Colour and thickness of one line type; HalfThickness is half the width, e.g. 0.5 for a
    /// thickness of 1.
    /// </summary>
    [System.Serializable]
    public class SimpleStroke
    {
        public Color color;
        public float thickness = 1;
        public float HalfThickness => thickness * 0.5f;
    }

    /// <summary>
    /// Flat last passed to Init; TypesLine reads it on each access, and null means the default
    /// widths are used.
    /// </summary>
    private static Flat currentFlat;

    /// <summary>
    /// Small stroke width from the Flat's settings, with 0.01f given to CUtility.ToFloat as its
    /// fallback.
    /// </summary>
    public static float StrokeSWidth { get; private set; }

    public static void Init(Flat flat)
    {
        currentFlat = flat;
        // A null flat clears currentFlat but leaves StrokeSWidth at its previous value.
        if (flat != null)
        {
            StrokeSWidth = CUtility.ToFloat(flat.wSettings.strokeSWidth, 0.01f);
        }
    }

    /// <summary>
    /// Builds a new list on every read, so changes to the returned SimpleStroke objects are not
    /// kept; the L, M, S order matters because GetStroke returns the first key it finds.
    /// </summary>
    public static List<KeyValuePair<string, SimpleStroke>> TypesLine {
        get
        {
            if (currentFlat != null && currentFlat.wSettings != null)
            {
                return new List<KeyValuePair<string, SimpleStroke>>()
                    {
                        new KeyValuePair<string, SimpleStroke>("_L_",
                            new SimpleStroke()
                                {color = UGlobalParameters.WallColor, thickness = CUtility.ToFloat(currentFlat.wSettings.strokeLWidth, 1f)}),
                        new KeyValuePair<string, SimpleStroke>("_M_",
                            new SimpleStroke()
                                {color = UGlobalParameters.WallColor, thickness = CUtility.ToFloat(currentFlat.wSettings.strokeMWidth, 0.5f)}),
                        new KeyValuePair<string, SimpleStroke>("_S_",
                            new SimpleStroke()
                                {color = UGlobalParameters.WallColor, thickness = CUtility.ToFloat(currentFlat.wSettings.strokeSWidth, 0.25f)})
                    };
            }
            else
            {
                return new List<KeyValuePair<string, SimpleStroke>>()
                    {
                        new KeyValuePair<string, SimpleStroke>("_L_",
                            new SimpleStroke()
                                {color = UGlobalParameters.WallColor, thickness = 1}),
                        new KeyValuePair<string, SimpleStroke>("_M_",
                            new SimpleStroke()
                                {color = UGlobalParameters.WallColor, thickness = 0.5f}),
                        new KeyValuePair<string, SimpleStroke>("_S_",
                            new SimpleStroke()
                                {color = UGlobalParameters.WallColor, thickness = 0.25f})
                    };
            }
        }
    }

    /// <summary>
    /// Returns the first type whose marker occurs anywhere in str, so a line containing both _M_
    /// and _S_ gets the M stroke; returns null when no marker matches.
    /// </summary>
    public static SimpleStroke GetStroke(string str)
    {
        // Read once, because each TypesLine access allocates a new list.
        var variants = TypesLine;
        for (int i = 0; i < variants.Count; i++)
        {
            if (str.Contains(variants[i].Key))
            {
                return variants[i].Value;
            }
        }

        return null;
    }

    public static void ApplyStroke(Flat flat)
    {
        Init(flat);
        CommonHelper.RunCoroutine(ApplyStrokeIE(), null);
    }

    /// <summary>
    /// Sends Update2DView to the parent of every registered SVGCounter and yields a frame after
    /// each one; DontRequireReceiver lets parents without that method pass silently.
    /// </summary>
    public static IEnumerator ApplyStrokeIE()
    {
        var svgCounters = SVGCounter.SVGCounters;
        if (svgCounters == null)
        {
            yield break;
        }
        for (int i = 0; i < svgCounters.Length; i++)
        {
            svgCounters[i].transform.parent.SendMessage("Update2DView", SendMessageOptions.DontRequireReceiver);
            yield return null;
        }
    }

    /// <summary>
    /// Splits SVG text into lines and drops empty ones; each line with a stroke attribute gets a
    /// non-scaling-stroke style whose colour and width come from GetStroke, e.g. a line tagged _M_
    /// gets stroke-width:0.5 under default settings. With asGroup, lines without stroke= that
    /// mention svg are dropped.
    /// </summary>
    public static string PrepareSvgToExport(string data, Color fill, bool asGroup = false, bool ignoreSystemStrokeColor = false)
    {
        var par = data.Split('\n');
        List<string> outLines = new List<string>();
        for (int p = 0; p < par.Length; p++)
        {
            if (!string.IsNullOrEmpty(par[p]))
            {
                var line = par[p];
                // IndexOf gives -1 when absent; a match at position 0 is also left unchanged.
                var strokeIndex = par[p].IndexOf("stroke=");
                if (strokeIndex > 0)
                {
                    var stroke = GetStroke(par[p]);
                    // Lines with no known marker use the handler's wall colour and width 1; with
                    // ignoreSystemStrokeColor the style holds only width and opacity, so the
                    // element keeps its own stroke colour.
                    line = par[p].Insert(strokeIndex,
                        $"vector-effect=\"non-scaling-stroke\" style=\"{(ignoreSystemStrokeColor? "" : ("stroke:#" + (stroke == null? ColorHelper.HexFromRGB(UGlobalParameters.handler.wallColor).ToUpper() : ColorHelper.HexFromRGB(stroke.color).ToUpper())))};stroke-width:{(stroke == null ? "1" : stroke.thickness.ToString(System.Globalization.CultureInfo.InvariantCulture))};opacity:1\" ");
                    
                    if (!ignoreSystemStrokeColor)
                    {
                        // Only the literal fill="white" is recoloured to the given fill.
                        line = line.Replace("fill=\"white\"", "fill=\"#" + ColorHelper.HexFromRGB(fill) + "\"");
                    }
                    // Checked on the original line; inserting at the same index puts fill="none"
                    // before the style added above.
                    if (!par[p].Contains("fill"))
                    {
                        line = line.Insert(strokeIndex, $"fill=\"none\" ");
                    }
                    outLines.Add(line);
                }
                else if(!line.Contains("svg") || !asGroup)
                {
                    outLines.Add(line);
                }
            }
        }
        return string.Join("\n", outLines);
    }
}
