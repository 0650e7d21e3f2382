// Stand-in for Unity's StyleCursor (UnityEngine.UIElements): a cursor or a keyword.
namespace UnityEngine.UIElements
{
    public struct StyleCursor
    {
        public Cursor value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleCursor(Cursor v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleCursor(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        /// <summary>
        /// Unity also converts a Cursor implicitly; this stub does not.
        /// </summary>
        public static implicit operator StyleCursor(StyleKeyword keyword) { return new StyleCursor(keyword); }
    }
}
