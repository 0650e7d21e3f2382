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
    }
}
