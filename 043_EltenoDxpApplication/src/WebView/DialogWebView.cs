using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
    internal abstract class DialogWebView<TModel> : NestingWebView<TModel>, IDialogWebView where TModel : DocumentNode
    {
        private Action onClosed;

        protected DialogWebView(TModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Assigns an action that the platform can use to determine whether the dialog has been closed as well as to allow
        /// this web view to signal that it has been closed.
        /// </summary>
        /// <param name="onClosed">An action to invoke when the dialog has been closed.</param>
        /// <exception cref="InvalidOperationException">The method has previously been called.</exception>
        void IDialogWebView.AssignOnClosedHandler(Action onClosed)
        {
            // Throws if a handler is already set, so the handler can be assigned only once.
            Robustness.Validate(this.onClosed is null, "An onClosed handler has already been set.");

            this.onClosed = onClosed;
        }

        /// <summary>
        /// Signals the platform that the dialog has been closed.
        /// </summary>
        protected void OnDialogClosed()
        {
            // Throws NullReferenceException if no handler has been assigned yet.
            this.onClosed.Invoke();
        }
    }
}
