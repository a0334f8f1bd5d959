using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    /// <summary>
    /// This class is used to deal with the localization aspects of strings.
    /// 
    /// The most common scenario is when the framework or any end user level code needs
    /// to format a string. The proper way to do this is to use the Format or FormatInvariant
    /// functions to construct a new string.
    /// 
    /// Format uses the current culture of the calling thread, whereas FormatInvariant always
    /// uses the invariant culture.
    /// </summary>
    /// <example>
    /// Localization.Format("No data fetched.");
    /// </example>
    /// <example>
    /// Localization.Format("{0} is too low. The value must be at least {1}.", beginIndex, 0);
    /// </example>
    internal static class Localization
    {
        #region Properties

        /// <summary>
        /// The current locale.
        /// </summary>
        /// <returns>The current locale.</returns>
        internal static CultureInfo CurrentCulture => Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// Gets the current user interface culture.
        /// </summary>
        /// <value>The current user interface culture.</value>
        internal static CultureInfo CurrentUICulture => Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Culture used by FormatInvariant, for text that must read the same in every locale.
        /// </summary>
        internal static CultureInfo InvariantCulture => CultureInfo.InvariantCulture;

        #endregion

        #region Methods

        /// <summary>
        /// Used to format a string that should be localized.
        /// </summary>
        /// <param name="spec">The string to localize.</param>
        /// <param name="args">Any parameters to the formatted string.</param>
        /// <returns>The localized version of the string.</returns>
        [JetBrainsAnnotations.StringFormatMethod("spec")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303",
                                                         Justification = "It's called a catalog in some localization methods. The term catalog does not exist in .Net Framework.")]
        internal static string Format(string spec, params object[] args)
        {
            // Uses the calling thread's culture, so the same arguments can render differently on
            // different threads.
            return string.Format(CurrentCulture, spec, args);
        }
        
        /// <summary>
        /// Used to format a string that will always be represented internally in the indicated format.
        /// </summary>
        /// <param name="format">The string that should be the same in all cultures.</param>
        /// <param name="args">Any parameters to the formatted string.</param>
        /// <returns>A formatted string that is a literal translation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.String.Format(System.IFormatProvider,System.String,System.Object[])")]
        [JetBrainsAnnotations.StringFormatMethod("format")]
        internal static string FormatInvariant(string format, params object[] args)
        {
            // Meant for log and internal text that must not vary by locale.
            return string.Format(InvariantCulture, format, args);
        }

        #endregion
    }
}
