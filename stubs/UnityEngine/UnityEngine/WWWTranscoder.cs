// Stand-in for Unity's internal WWWTranscoder (UnityEngine): the URL escaping behind WWW.EscapeURL and UnityWebRequest.EscapeURL.
using System.IO;
using System.Text;

namespace UnityEngine
{
    internal static class WWWTranscoder
    {
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        // Spaces become '+', reserved and non-ASCII bytes become lowercase %xx.
        public static string URLEncode(string toEncode)
        {
            if (toEncode == null) return null;
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(toEncode))
            {
                if (b == (byte)' ') sb.Append('+');
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }

        public static string URLDecode(string toDecode)
        {
            if (toDecode == null) return null;
            byte[] input = Encoding.UTF8.GetBytes(toDecode);
            using (var output = new MemoryStream())
            {
                for (int i = 0; i < input.Length; i++)
                {
                    byte b = input[i];
                    if (b == (byte)'+') output.WriteByte((byte)' ');
                    else if (b == (byte)'%' && i + 2 < input.Length && IsHex(input[i + 1]) && IsHex(input[i + 2]))
                    {
                        output.WriteByte((byte)(Hex(input[i + 1]) * 16 + Hex(input[i + 2])));
                        i += 2;
                    }
                    else output.WriteByte(b);
                }
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        static bool IsHex(byte b) => (b >= '0' && b <= '9') || (b >= 'a' && b <= 'f') || (b >= 'A' && b <= 'F');

        static int Hex(byte b) => b <= '9' ? b - '0' : (b | 0x20) - 'a' + 10;
    }
}
