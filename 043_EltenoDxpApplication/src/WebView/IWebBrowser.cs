using System;

namespace Elteno.Dxp.Application.WebView
{
    interface IWebBrowser : IDisposable
    {
        /// <summary>
        /// DocumentCompleted fires after navigation; IsDocumentCompleted lets late subscribers
        /// check the state.
        /// </summary>
        event EventHandler DocumentCompleted;
        event EventHandler DocumentMouseDown;

        bool IsDocumentCompleted { get; }
        string Url { get; }

        /// <summary>
        /// Copy selection to clipboard if any.
        /// </summary>
        void Copy();
        /// <summary>
        /// Returns before the page loads; wait for DocumentCompleted.
        /// </summary>
        void Navigate(Uri url);
        bool PrintToPdf(string path);
        void Reload();
        void SetFocus();

        /// <summary>
        /// Show developer tools if supported by the browser engine.
        /// </summary>
        void ShowDevTools();
        void Stop();
        /// <summary>
        /// Returns false when evaluation fails, for example before the document has loaded.
        /// </summary>
        bool TryEval(string scriptCode, out object result);
    }
}
