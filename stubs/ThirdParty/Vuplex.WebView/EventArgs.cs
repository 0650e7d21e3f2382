// Stand-in for Vuplex 3D WebView's generic EventArgs: carries one value, e.g. a message the page posted.
namespace Vuplex.WebView
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
