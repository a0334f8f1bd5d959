/*
 * Carries a new-window request's target URL, main-frame flag and target frame name, all fixed at
 * construction; only Handled can be changed afterwards.
 */
using System;

namespace Elteno.Dxp.Cef
{
    internal class NewWindowEventArgs : EventArgs
    {
        public NewWindowEventArgs(string targetUrl, bool isMainFrame, string targetFrameName)
        {
            TargetUrl = targetUrl;
            IsMainFrame = isMainFrame;
            TargetFrameName = targetFrameName;
        }

        public bool Handled { get; set; }

        public bool IsMainFrame { get; private set; }

        public string TargetFrameName { get; private set; }

        public string TargetUrl { get; private set; }
    }
}
