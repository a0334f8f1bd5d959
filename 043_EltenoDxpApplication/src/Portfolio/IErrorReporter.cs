namespace Elteno.Dxp.Application.Portfolio
{
    using System;

    using Elteno.Dxp.Application.Portfolio.Views.Dialogs;
    using Elteno.Dxp.Application.Views;

    /// <summary>
    /// Shows errors to the user, with or without an exception attached.
    /// </summary>
    interface IErrorReporter
    {
        void ReportError(string title, string message, Exception ex);

        void ReportError(string title, string message);
    }
}
