/*
 * Error reporting contract taking a title and message, with or without an exception.
 */
namespace Elteno.Dxp.Application.Portfolio
{
    using System;


    interface IErrorReporter
    {
        void ReportError(string title, string message, Exception ex);

        void ReportError(string title, string message);
    }
}
