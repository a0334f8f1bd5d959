using System;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Interface for flyouts.
	/// </summary>
	internal interface IFlyoutWebView : IWebView
    {
        /// <summary>
        /// Called when the user submits the flyout.
        /// </summary>
        event EventHandler Succeeded;

        /// <summary>
        /// Called when the user clicks the cancel button.
        /// </summary>
        event EventHandler Canceled;

        /// <summary>
        /// Called when the user clicks the Back button.
        /// </summary>
        event EventHandler Back;

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the back button in the flow.
        /// </summary>
        bool CanGoBack { get; set; }

        /// <summary>
        /// Cancels the flyout. Will raise <see cref="Canceled"/> on <see cref="IFlyoutWebView"/> instances.
        /// </summary>
        void Cancel();
    }
}
