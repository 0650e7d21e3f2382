// Stand-in for Vuplex 3D WebView's CanvasWebViewPrefab: a uGUI view that makes its webview when it starts and shows its texture.
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Vuplex.WebView
{
    public class CanvasWebViewPrefab : MonoBehaviour
    {

        readonly TaskCompletionSource<bool> initialized = new TaskCompletionSource<bool>();
        WebViewOptions options;
        IWebView webViewForInitialization;

        public DragMode DragMode { get; set; } = DragMode.DragToScroll;

        public IWebView WebView { get; private set; }

        public Material Material
        {
            get
            {
                var view = GetComponentInChildren<RawImage>();
                return view != null ? view.material : null;
            }
        }

        public void SetOptionsForInitialization(WebViewOptions options)
        {
            this.options = options;
        }

        public void SetWebViewForInitialization(IWebView webView)
        {
            webViewForInitialization = webView;
        }

        public Task WaitUntilInitialized()
        {
            return initialized.Task;
        }

        public void Destroy()
        {
            Object.Destroy(gameObject);
        }

        void Start()
        {
            var webView = webViewForInitialization ?? Web.CreateWebView();
            if (!webView.IsInitialized)
            {
                var rect = GetComponent<RectTransform>();
                int width = rect != null && rect.rect.width >= 1 ? (int)rect.rect.width : Screen.width;
                int height = rect != null && rect.rect.height >= 1 ? (int)rect.rect.height : Screen.height;
                webView.Init(Mathf.Max(1, width), Mathf.Max(1, height));
            }
            WebView = webView;
            var view = GetComponentInChildren<RawImage>();
            if (view != null)
                view.texture = webView.Texture;
            initialized.TrySetResult(true);
        }
    }
}
