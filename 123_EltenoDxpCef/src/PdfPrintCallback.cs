/*
 * Lets a caller block until CEF reports that a PDF print finished. OnPdfPrintFinished records the
 * result and sets the event, and WaitOne forces Success to false if the timeout expires first.
 */
using System;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class PdfPrintCallback : CefPdfPrintCallback
    {
        private readonly System.Threading.ManualResetEvent waitHandle;

        public PdfPrintCallback()
        {
            waitHandle = new System.Threading.ManualResetEvent(false);
        }

        public bool Success { get; private set; }

        public void WaitOne(TimeSpan timeout)
        {
            if (!waitHandle.WaitOne(timeout))
                Success = false;
        }

        protected override void OnPdfPrintFinished(string path, bool ok)
        {
            Success = ok;
            waitHandle.Set();
        }
    }
}
