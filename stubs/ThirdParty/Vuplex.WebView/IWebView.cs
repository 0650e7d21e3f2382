// Stand-in for Vuplex 3D WebView's IWebView: a webview's URL, texture, scripts and the events its page raises.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        event EventHandler CloseRequested;
        event EventHandler<ConsoleMessageEventArgs> ConsoleMessageLogged;
        event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;
        event EventHandler<LoadFailedEventArgs> LoadFailed;
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        event EventHandler<UrlChangedEventArgs> UrlChanged;

        bool IsInitialized { get; }

        Vector2Int Size { get; }

        Texture2D Texture { get; }

        string Url { get; }

        Task Init(int width, int height);

        void LoadUrl(string url);

        void StopLoad();

        void ExecuteJavaScript(string javaScript, Action<string> callback);

        void SendKey(string key);

        void Resize(int width, int height);

        void SetDefaultBackgroundEnabled(bool enabled);

        Task<byte[]> GetRawTextureData();
    }
}
