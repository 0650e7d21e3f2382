using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Named colour tables (e.g. RAL, NCS) the colour chooser offers and the specification names colours by.
/// They are read at the start from StreamingAssets/ColorTables.json:
/// [{"caption": "...", "colors": [{"name": "...", "caption": "translation key", "color": "RRGGBB"}]}].
/// </summary>
public class ColorTablesManager
{
    public class ColorItem
    {
        public string name;
        public string caption;
        public Color color;
    }

    public class ColorTable
    {
        public string caption;
        public List<ColorItem> colors = new List<ColorItem>();
    }

    public static ColorTablesManager handler { get; private set; } = new ColorTablesManager();

    public List<ColorTable> tables = new List<ColorTable>();

    static string TablesPath { get { return Path.Combine(Application.streamingAssetsPath, "ColorTables.json"); } }

    public static void Init()
    {
        // Tables are built into a fresh manager and swapped in at the end, so calling Init again
        // replaces the old tables instead of adding to them. A missing file leaves the handler
        // with no tables.
        ColorTablesManager manager = new ColorTablesManager();
        if (File.Exists(TablesPath))
        {
            // A file that is not a JSON list only logs an error and leaves the tables empty.
            ArrayList list = JSON.JsonDecodeA(File.ReadAllText(TablesPath));
            if (list == null)
                Debug.LogErrorFormat("ColorTablesManager: {0} is not a list of colour tables", TablesPath);
            else
                foreach (Hashtable ht in list)
                {
                    // Missing fields fall back to empty strings, and a missing colour falls back
                    // to white.
                    ColorTable table = new ColorTable { caption = CUtility.TryGetString(ht, "caption", string.Empty) };
                    ArrayList colors = CUtility.TryGetArray(ht, "colors");
                    if (colors != null)
                        foreach (Hashtable c in colors)
                            table.colors.Add(new ColorItem
                            {
                                name = CUtility.TryGetString(c, "name", string.Empty),
                                caption = CUtility.TryGetString(c, "caption", string.Empty),
                                color = ColorHelper.RGBFromHex(CUtility.TryGetString(c, "color", "FFFFFF"))
                            });
                    manager.tables.Add(table);
                }
        }
        handler = manager;
    }

    /// <summary>
    /// Compares 8-bit RGB through Color32, so float rounding after hex parsing does not spoil the
    /// match. Alpha is ignored, and when several tables hold the same RGB the first in file order
    /// wins.
    /// </summary>
    static bool Find(Color color, out ColorTable table, out ColorItem item)
    {
        Color32 c = color;
        foreach (ColorTable t in handler.tables)
            foreach (ColorItem i in t.colors)
            {
                Color32 ic = i.color;
                if (ic.r == c.r && ic.g == c.g && ic.b == c.b)
                {
                    table = t;
                    item = i;
                    return true;
                }
            }
        table = null;
        item = null;
        return false;
    }

    /// <summary>Name of the table colour equal to the colour; empty when no table has it.</summary>
    public static string GetColorName(Color color)
    {
        return Find(color, out _, out ColorItem item) ? item.name : string.Empty;
    }

    /// <summary>Table and name of the colour ("RAL 9010"), with its translated caption when it has one; null when no table has it.</summary>
    public static string GetColorNameLong(Color? color)
    {
        if (!color.HasValue || !Find(color.Value, out ColorTable table, out ColorItem item))
            return null;
        // Keeps the table name from doubling: item "RAL 9010" in table "RAL" stays "RAL 9010",
        // while item "9010" becomes "RAL 9010". An empty table caption leaves the name as it is.
        string name = item.name.StartsWith(table.caption) ? item.name : table.caption + " " + item.name;
        return string.IsNullOrEmpty(item.caption) ? name : name + " (" + LanguageManager.GetTranslateWord(item.caption) + ")";
    }
}
