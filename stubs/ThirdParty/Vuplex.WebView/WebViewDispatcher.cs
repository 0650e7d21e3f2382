// Part of the Vuplex 3D WebView stand-in: runs the webviews' page events on the frame loop, as the native plugin does.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Vuplex.WebView
{
    internal class WebViewDispatcher : MonoBehaviour
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static WebViewDispatcher instance;

        internal static void Ensure()
        {
            if (instance != null)
                return;
            var go = new GameObject("VuplexWebViewDispatcher");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<WebViewDispatcher>();
        }

        internal static void Post(Action action)
        {
            queue.Enqueue(action);
        }

        void Update()
        {
            while (queue.TryDequeue(out var action))
                action();
        }
    }
}
