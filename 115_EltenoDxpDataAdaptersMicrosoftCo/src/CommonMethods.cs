/*
 * Holds shared helpers: the Microsoft Graph resource identifier, and CreateErrorMessage, which
 * turns an exception into message text.
 */
using System;
using System.Text;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    internal sealed class CommonMethods
    {
        #region Constants

        /// <summary>
        /// The microsoft graph web resource identifier
        /// </summary>
        internal const string MicrosoftGraphWebResourceIdentifier = "https://graph.microsoft.com";

        #endregion

        #region Methods

        internal static string CreateErrorMessage(Exception exception)
        {
            // An AggregateException yields its inner messages joined by newlines with no leading
            // or trailing break; e.g. inners "A" and "B" give "A", newline, "B". Only one level is
            // flattened, and an aggregate with no inner exceptions gives an empty string.
            AggregateException aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                StringBuilder sb = new StringBuilder();
                bool first = true;
                foreach (Exception ex in aggregateException.InnerExceptions)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(Environment.NewLine);
                    }
                    sb.Append(ex.Message);
                }
                return sb.ToString();
            }

            // Any other exception gives just its own Message, ignoring inner exceptions.
            return exception.Message;
        }

        #endregion
    }
}
