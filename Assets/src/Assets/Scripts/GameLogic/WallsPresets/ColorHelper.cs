using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Colour conversions: hex strings (RRGGBB or RRGGBBAA, with or without '#') and colour temperatures in kelvins
/// (the colour of a black body, from a table of 100 K steps).
/// </summary>
public static class ColorHelper
{
    /// <summary>
    /// The table has (40000 - 1000) / 100 + 1 = 391 entries, and a temperature T sits at index (T -
    /// 1000) / 100, e.g. 6500 K at 55.
    /// </summary>
    const int MinTemperature = 1000;
    const int MaxTemperature = 40000;
    const int TemperatureStep = 100;

    /// <summary>
    /// Stays null until the first BuildTable call, and after that it is only read.
    /// </summary>
    static List<Color> temperatureTable;

    public static Color RGBFromHex(this string hex)
    {
        if (string.IsNullOrEmpty(hex))
            return Color.white;
        hex = hex.Trim().TrimStart('#');
        // Short forms double each digit, so "f0a" becomes "ff00aa" and "f0a8" becomes "ff00aa88".
        if (hex.Length == 3 || hex.Length == 4)
        {
            string full = string.Empty;
            foreach (char c in hex) full += new string(c, 2);
            hex = full;
        }
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
            return Color.white;
        // Six digits get an opaque alpha: 0x8A8A8A becomes 0x8A8A8AFF.
        if (hex.Length == 6)
            v = (v << 8) | 0xFF;
        return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    public static string HexFromRGB(Color color, bool withAlpha = true)
    {
        Color32 c = color;
        return withAlpha
            ? string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a)
            : string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
    }

    /// <summary>Builds the table of black body colours (at the start of the application).</summary>
    public static IEnumerator InitTemperatureToColorTable()
    {
        BuildTable();
        yield break;
    }

    static void BuildTable()
    {
        // Built only once. Later calls return at once, so the coroutine only does the first build
        // early.
        if (temperatureTable != null)
            return;
        List<Color> table = new List<Color>();
        for (int t = MinTemperature; t <= MaxTemperature; t += TemperatureStep)
            table.Add(BlackBody(t));
        temperatureTable = table;
    }

    /// <summary>Colour of a black body at the temperature (approximation of the CIE tables, fitted per channel).</summary>
    static Color BlackBody(float kelvin)
    {
        // The fit works in hundreds of kelvins. Below t = 66 red is full, and blue stays zero up
        // to t = 19; above 66 blue is full.
        float t = kelvin / 100f;
        float r, g, b;
        if (t <= 66f)
        {
            r = 255f;
            g = 99.4708025861f * Mathf.Log(t) - 161.1195681661f;
            b = t <= 19f ? 0f : 138.5177312231f * Mathf.Log(t - 10f) - 305.0447927307f;
        }
        else
        {
            r = 329.698727446f * Mathf.Pow(t - 60f, -0.1332047592f);
            g = 288.1221695283f * Mathf.Pow(t - 60f, -0.0755148492f);
            b = 255f;
        }
        return new Color(Mathf.Clamp(r, 0f, 255f) / 255f, Mathf.Clamp(g, 0f, 255f) / 255f, Mathf.Clamp(b, 0f, 255f) / 255f, 1f);
    }

    /// <summary>The temperature of the table nearest to the value.</summary>
    public static int GetNearTemperature(float kelvin)
    {
        // Rounds to the nearest 100 K step: 6549 gives 65.49, then 65, so 6500. RoundToInt sends
        // halves to the even step, and anything under 1000 becomes 1000.
        int t = Mathf.RoundToInt(kelvin / TemperatureStep) * TemperatureStep;
        return Mathf.Clamp(t, MinTemperature, MaxTemperature);
    }

    /// <summary>Colour of the temperature; the default colour for a temperature of 0 or less.</summary>
    public static Color RGBFromTemp(int kelvin, Color defaultColor = default(Color))
    {
        if (kelvin <= 0)
            return defaultColor;
        BuildTable();
        return temperatureTable[(GetNearTemperature(kelvin) - MinTemperature) / TemperatureStep];
    }

    /// <summary>Temperature whose colour is the given one; the default when the colour is no black body colour.</summary>
    public static int TempFromRGB(Color color, int defaultTemperature = 0)
    {
        BuildTable();
        int best = -1;
        float bestDistance = float.MaxValue;
        // Linear scan of all 391 entries, with alpha ignored. The strict < keeps the lower
        // temperature on a tie.
        for (int i = 0; i < temperatureTable.Count; i++)
        {
            Color c = temperatureTable[i];
            float d = (c.r - color.r) * (c.r - color.r) + (c.g - color.g) * (c.g - color.g) + (c.b - color.b) * (c.b - color.b);
            if (d < bestDistance)
            {
                bestDistance = d;
                best = i;
            }
        }
        // one step of an 8 bit channel is about 0.004: farther than that the colour was not made from a temperature
        return best >= 0 && bestDistance <= 0.0001f ? MinTemperature + best * TemperatureStep : defaultTemperature;
    }
}
