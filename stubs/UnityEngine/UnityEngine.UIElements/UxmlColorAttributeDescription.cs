// Stand-in for Unity's UxmlColorAttributeDescription (UnityEngine.UIElements): a colour attribute of a UXML element (#rgb, #rrggbb, #rrggbbaa, rgb(), rgba() or a colour name).
namespace UnityEngine.UIElements
{
    public class UxmlColorAttributeDescription : TypedUxmlAttributeDescription<Color>
    {
        public override Color GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return Read(bag, cc, (s, d) => Parse(s, d));
        }

        static Color Parse(string s, Color fallback)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                string h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4)
                {
                    var e = new System.Text.StringBuilder();
                    foreach (char ch in h) e.Append(ch).Append(ch);
                    h = e.ToString();
                }
                if ((h.Length == 6 || h.Length == 8) && uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out uint n))
                {
                    if (h.Length == 6) n = (n << 8) | 0xFF;
                    return new Color(((n >> 24) & 0xFF) / 255f, ((n >> 16) & 0xFF) / 255f, ((n >> 8) & 0xFF) / 255f, (n & 0xFF) / 255f);
                }
                return fallback;
            }
            switch (s.ToLowerInvariant())
            {
                case "white": return Color.white;
                case "black": return Color.black;
                case "red": return Color.red;
                case "green": return Color.green;
                case "blue": return Color.blue;
                case "yellow": return Color.yellow;
                case "gray": case "grey": return Color.gray;
                case "clear": case "transparent": return Color.clear;
            }
            int open = s.IndexOf('(');
            if (open > 0 && s.EndsWith(")"))
            {
                var parts = s.Substring(open + 1, s.Length - open - 2).Split(',');
                if (parts.Length >= 3)
                {
                    var inv = System.Globalization.CultureInfo.InvariantCulture;
                    float r, g, b, a = 1f;
                    if (float.TryParse(parts[0], System.Globalization.NumberStyles.Float, inv, out r)
                        && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, inv, out g)
                        && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, inv, out b)
                        && (parts.Length < 4 || float.TryParse(parts[3], System.Globalization.NumberStyles.Float, inv, out a)))
                        return new Color(r / 255f, g / 255f, b / 255f, a);
                }
            }
            return fallback;
        }
    }
}
