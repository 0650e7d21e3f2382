// Stand-in for ZenFulcrum Embedded Browser's JSONNode: a JSON value passed between the app and the page; writes and reads JSON text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        enum Kind { Null, Bool, Number, String, Array, Object }

        readonly Kind kind;
        readonly bool boolValue;
        readonly double numberValue;
        readonly string stringValue;
        readonly List<JSONNode> arrayValue;
        readonly Dictionary<string, JSONNode> objectValue;

        public static readonly JSONNode NullNode = new JSONNode();

        JSONNode()
        {
            kind = Kind.Null;
        }

        public JSONNode(bool value)
        {
            kind = Kind.Bool;
            boolValue = value;
        }

        public JSONNode(double value)
        {
            kind = Kind.Number;
            numberValue = value;
        }

        public JSONNode(string value)
        {
            if (value == null)
            {
                kind = Kind.Null;
                return;
            }
            kind = Kind.String;
            stringValue = value;
        }

        public JSONNode(List<JSONNode> value)
        {
            kind = Kind.Array;
            arrayValue = value ?? new List<JSONNode>();
        }

        public JSONNode(Dictionary<string, JSONNode> value)
        {
            kind = Kind.Object;
            objectValue = value ?? new Dictionary<string, JSONNode>();
        }

        public static explicit operator string(JSONNode node)
        {
            if (node == null)
                return null;
            switch (node.kind)
            {
                case Kind.Null: return null;
                case Kind.String: return node.stringValue;
                case Kind.Bool: return node.boolValue ? "true" : "false";
                case Kind.Number: return node.numberValue.ToString("R", CultureInfo.InvariantCulture);
                default: return node.AsJSON;
            }
        }

        // The value written as JSON text.
        public string AsJSON
        {
            get
            {
                var sb = new StringBuilder();
                Write(sb);
                return sb.ToString();
            }
        }

        public override string ToString() => AsJSON;

        void Write(StringBuilder sb)
        {
            switch (kind)
            {
                case Kind.Null:
                    sb.Append("null");
                    break;
                case Kind.Bool:
                    sb.Append(boolValue ? "true" : "false");
                    break;
                case Kind.Number:
                    if (double.IsNaN(numberValue) || double.IsInfinity(numberValue))
                        sb.Append("null");
                    else
                        sb.Append(numberValue.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case Kind.String:
                    WriteString(sb, stringValue);
                    break;
                case Kind.Array:
                    sb.Append('[');
                    for (int i = 0; i < arrayValue.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        (arrayValue[i] ?? NullNode).Write(sb);
                    }
                    sb.Append(']');
                    break;
                case Kind.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (var pair in objectValue)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(sb, pair.Key);
                        sb.Append(':');
                        (pair.Value ?? NullNode).Write(sb);
                    }
                    sb.Append('}');
                    break;
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // Reads JSON text that a page hands back (arguments of a registered function, results of scripts).
        internal static JSONNode Parse(string json)
        {
            int pos = 0;
            var node = ParseValue(json, ref pos);
            SkipSpace(json, ref pos);
            if (pos != json.Length)
                throw new FormatException("Unexpected text after JSON value at " + pos);
            return node;
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        static JSONNode ParseValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length)
                throw new FormatException("Unexpected end of JSON");
            char c = s[pos];
            if (c == '{')
            {
                pos++;
                var dict = new Dictionary<string, JSONNode>();
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == '}') { pos++; return new JSONNode(dict); }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    string key = ParseString(s, ref pos);
                    SkipSpace(s, ref pos);
                    Expect(s, ref pos, ':');
                    dict[key] = ParseValue(s, ref pos);
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, '}');
                    return new JSONNode(dict);
                }
            }
            if (c == '[')
            {
                pos++;
                var list = new List<JSONNode>();
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ']') { pos++; return new JSONNode(list); }
                while (true)
                {
                    list.Add(ParseValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, ']');
                    return new JSONNode(list);
                }
            }
            if (c == '"')
                return new JSONNode(ParseString(s, ref pos));
            if (Matches(s, ref pos, "true")) return new JSONNode(true);
            if (Matches(s, ref pos, "false")) return new JSONNode(false);
            if (Matches(s, ref pos, "null") || Matches(s, ref pos, "undefined")) return NullNode;

            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
            if (start == pos)
                throw new FormatException("Unexpected character '" + c + "' in JSON at " + start);
            return new JSONNode(double.Parse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        static bool Matches(string s, ref int pos, string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
                return false;
            pos += word.Length;
            return true;
        }

        static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c)
                throw new FormatException("Expected '" + c + "' in JSON at " + pos);
            pos++;
        }

        static string ParseString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            var sb = new StringBuilder();
            while (pos < s.Length)
            {
                char c = s[pos++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (pos >= s.Length) break;
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)Convert.ToInt32(s.Substring(pos, 4), 16));
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
            throw new FormatException("Unterminated string in JSON");
        }
    }
}
