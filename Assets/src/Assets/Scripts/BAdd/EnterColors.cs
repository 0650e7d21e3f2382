using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colours the user entered last (kept in LocalPrefs), so a colour chooser starts from the latest one.
/// </summary>
public static class EnterColors
{
    const string PrefsKey = "enteredColors";
    const int MaxCount = 16;

    /// <summary>The colour entered last; white when none was.</summary>
    public static Color GetLast()
    {
        List<string> colors = LocalPrefs.GetList(PrefsKey);
        return colors == null || colors.Count == 0 ? Color.white : ColorHelper.RGBFromHex(colors[colors.Count - 1]);
    }

    public static void AddColor(Color color)
    {
        List<string> colors = LocalPrefs.GetList(PrefsKey, new List<string>());
        string hex = ColorHelper.HexFromRGB(color);
        // Removing an existing copy first moves a re-entered colour to the end, so there are no
        // duplicates and the last item is always the latest.
        colors.Remove(hex);
        colors.Add(hex);
        // Trims the oldest entries from the front. For example, 17 stored colours drop the first
        // one and keep the newest 16.
        if (colors.Count > MaxCount)
            colors.RemoveRange(0, colors.Count - MaxCount);
        LocalPrefs.SetList(PrefsKey, colors);
    }
}
