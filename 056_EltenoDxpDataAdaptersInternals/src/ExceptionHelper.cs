using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// This class is used to deal with exceptions, with the goal of getting messages that can be rendered in the UI.
    /// </summary>
    internal static class ExceptionHelper
    {
        #region Fields

        /// <summary>
        /// Key in Exception.Data under which the user-facing message is stored.
        /// </summary>
        private const string UserMessageKey = "__UserMessage__";

        #endregion

        #region General else

        /// <summary>
        /// A null error means success; any other value is turned into an exception and thrown.
        /// </summary>
        internal static void AssertSuccess(this DataAdapterMethodError error)
        {
            if (error != null)
            {
                throw new DataAdapterMethodException(error);
            }
        }

        internal static void AssertSuccess(this DataAdapterError error)
        {
            if (error != null)
            {
                throw new DataAdapterException(error);
            }
        }

        internal static DataAdapterMethodException Exception(this DataAdapterMethodError error)
        {
            return new DataAdapterMethodException(error);
        }

        /// <summary>
        /// Adapts a <see cref="DataAdapterError"/> error instance to a <see cref="AdapterLibraryException"/>.
        /// </summary>
        /// <param name="error">The error to adapt.</param>
        /// <returns>An exception representing the outcome of the <see cref="DataAdapterError"/>.</returns>
        public static AdapterLibraryException LibraryException(this DataAdapterError error)
        {
            // Wraps the error's details with Error severity and uses its short display message as
            // the localized text.
            return
                (AdapterLibraryException)AdapterLibraryError.Create(error.GetErrorDetails()).Severity(AdapterLibraryErrorSeverity.Error).
                    LocalizedShortMessage(error.GetShortDisplayMessage());
        }

        #endregion

        #region User message

        internal static string GetUserMessage(Exception exception)
        {
            Exception dummy;
            return GetUserMessage(exception, out dummy);
        }

        /// <summary>
        /// Walks the inner-exception chain and returns the first stored user message;
        /// innerException is set to the exception that held it.
        /// </summary>
        internal static string GetUserMessage(Exception exception, out Exception innerException)
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            innerException = exception;

            if (exception.Data.Contains(UserMessageKey))
            {
                // If the stored value is not a string, this returns null and does not keep
                // searching inner exceptions.
                return exception.Data[UserMessageKey] as string;
            }
            if (exception.InnerException != null)
            {
                return GetUserMessage(exception.InnerException, out innerException);
            }
            // No user message anywhere in the chain; innerException is left as the last exception
            // visited.
            return null;
        }

        internal static Exception TargetInvocation(Exception exception)
        {
            return new TargetInvocationException(exception);
        }

        internal static Exception TargetInvocation(string message, Exception exception)
        {
            return new TargetInvocationException(message, exception);
        }


        /// <summary>
        /// Gets the exception message for an exception.
        /// </summary>
        /// <param name="exception">The exception whose message should be retrieved.</param>
        /// <param name="defaultMessage">A message to be used if the exception message is not set or set to null.</param>
        /// <returns>The exception message or the default message if the exception message is not set.</returns>
        internal static string GetuserMessageOrDefault(Exception exception, string defaultMessage)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("defaultMessage", defaultMessage);

            // A null exception is allowed here and simply produces the default message.
            string message = (exception != null ? GetUserMessage(exception) : null);
            if (string.IsNullOrEmpty(message))
            {
                return defaultMessage;
            }
            return message;
        }

        /// <summary>
        /// Gets the user exception message from an exception.
        /// </summary>
        /// <param name="exception">The exception to get user message from.</param>
        /// <returns>The exception message.</returns>
        internal static string GetUserMessageOrMessage(Exception exception)
        {
            Exception dummy;
            return GetUserMessageOrMessage(exception, out dummy);
        }

        /// <summary>
        /// Gets the user exception message from an exception.
        /// </summary>
        /// <param name="exception">The exception to get user message from.</param>
        /// <param name="innerException"> The inner exception that might hold the user message.</param>
        /// <returns>The exception message.</returns>
        internal static string GetUserMessageOrMessage(Exception exception, out Exception innerException)
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            string message = GetUserMessage(exception, out innerException);

            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            // Falls back to the plain message of the first exception that has one, skipping
            // TargetInvocationException wrappers.
            innerException = GetMeaningfulInnerException(exception);
            // GetMeaningfulInnerException can return null when no exception in the chain has a
            // message, which would throw here.
            return innerException.Message;
        }

        /// <summary>
        /// Gets the first meaningful exception, i.e., one having a message, following the chain of inner exceptions (and skipping <see cref="TargetInvocationException"/>s).
        /// </summary>
        /// <param name="exception">The exception to start from.</param>
        /// <returns>The first meaningful exception encountered or <c>null</c> if <paramref name="exception"/> is <c>null</c> or neither it nor any of its inner exceptions has a message.</returns>
        internal static Exception GetMeaningfulInnerException(Exception exception)
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            if (!string.IsNullOrEmpty(exception.Message))
            {
                // A TargetInvocationException only wraps the real error, so its own message is
                // skipped whenever an inner exception exists.
                if (exception is TargetInvocationException && exception.InnerException != null)
                {
                    return GetMeaningfulInnerException(exception.InnerException);
                }
                return exception;
            }
            if (exception.InnerException == null)
            {
                return null;
            }
            return GetMeaningfulInnerException(exception.InnerException);
        }

        /// <summary>
        /// Sets a localized user message for an exception.
        /// </summary>
        /// <typeparam name="T">The kind of exception to apply the message to.</typeparam>
        /// <param name="exception">The exception to apply the message to.</param>
        /// <param name="message">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="message"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>The same exception instance as <paramref name="exception"/>. Use this return ability to reduce the number of lines needed to throw a localized message exception.</returns>
        [JetBrainsAnnotations.StringFormatMethod("message")]
        internal static T SetUserMessage<T>(T exception, string message, params object[] args) where T : Exception
        {
            // The arguments are formatted with the current thread culture before they are stored.
            return SetUserMessage(exception, Localization.Format(message, args));
        }
        
        /// <summary>
        /// Sets a localized user message for an exception.
        /// </summary>
        /// <typeparam name="T">The kind of exception to apply the message to.</typeparam>
        /// <param name="exception">The exception to apply the message to.</param>
        /// <param name="message">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <returns>The same exception instance as <paramref name="exception"/>. Use this return ability to reduce the number of lines needed to throw a localized message exception.</returns>
        internal static T SetUserMessage<T>(T exception, string message) where T : Exception
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            // Overwrites any earlier user message on the same exception.
            exception.Data[UserMessageKey] = message;
            return exception;
        }

        #endregion

        #region General exception construction

        /// <summary>
        /// Helper function for creating a <see cref="InvalidOperationException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static InvalidOperationException InvalidOperation(string nonLocalizedMessage, params object[] args)
        {
            return new InvalidOperationException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Helper function for creating a <see cref="System.OperationCanceledException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static System.OperationCanceledException OperationCanceled(string nonLocalizedMessage, params object[] args)
        {
            return new System.OperationCanceledException(Localization.Format(nonLocalizedMessage, args));
        }
        

        /// <summary>
        /// Helper function for creating a <see cref="XmlException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static XmlException Xml(string nonLocalizedMessage, params object[] args)
        {
            return new XmlException(Localization.Format(nonLocalizedMessage, args));
        }
        
        /// <summary>
        /// Helper function for creating a <see cref="XmlException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="innerException">The inner exception to be used.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static XmlException Xml(string nonLocalizedMessage, Exception innerException, params object[] args)
        {
            return new XmlException(Localization.Format(nonLocalizedMessage, args), innerException);
        }
        
        /// <summary>
        /// Helper function for creating a <see cref="ArgumentException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static ArgumentException Argument(string nonLocalizedMessage, params object[] args)
        {
            return new ArgumentException(Localization.Format(nonLocalizedMessage, args));
        }

       
        /// <summary>
        /// Helper function for creating a <see cref="NotImplementedException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static NotImplementedException NotImplemented(string nonLocalizedMessage, params object[] args)
        {
            return new NotImplementedException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Helper function for creating a <see cref="NotSupportedException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static NotSupportedException NotSupported(string nonLocalizedMessage, params object[] args)
        {
            return new NotSupportedException(Localization.Format(nonLocalizedMessage, args));
        }
        
        /// <summary>
        /// Helper function for creating a <see cref="FormatException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static FormatException Format(string nonLocalizedMessage, params object[] args)
        {
            return new FormatException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Helper function for creating a <see cref="IOException"/> with a localized message.
        /// </summary>
        /// <param name="nonLocalizedMessage">A non-localized message. The message will be used for error logging whereas that the localized version, see <see cref="string.Format(System.IFormatProvider, string, object[])"/> and <see cref="Localization.CurrentCulture"/>, will be uesd for user messages shown in the GUI.</param>
        /// <param name="args">If <paramref name="nonLocalizedMessage"/> is a format string, the corresponding localized arguments should be given here. See also <see cref="string.Format(System.IFormatProvider, string, object[])"/>.</param>
        /// <returns>An instance of the requested exception type.</returns>
        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        public static IOException IOException(string nonLocalizedMessage, params object[] args)
        {
            return new IOException(Localization.Format(nonLocalizedMessage, args));
        }

        #endregion

        #region Native exceptions


        internal static Exception NativeException()
        {
            // Must run right after the failing native call, before anything else can reset the
            // last Win32 error.
            return new Win32Exception(Marshal.GetLastWin32Error());
        }

        internal static Exception NativeIOException()
        {
            return WinIOErrors.WinIOError();
        }

        [JetBrainsAnnotations.StringFormatMethod("nonLocalizedMessage")]
        internal static Exception NativeException(string nonLocalizedMessage, params object[] args)
        {
            // Reads the error code once so the code and the system text describe the same failure.
            int errorCode = Marshal.GetLastWin32Error();
            Win32Exception systemException = new Win32Exception(errorCode);
            // The result is the localized caller text followed by the system description of the
            // error code.
            return new Win32Exception(errorCode, Localization.Format(nonLocalizedMessage, args) + " " + systemException.Message);
        }
        #endregion

        #region Exception inspection

        internal static bool IsOfType(Type exceptionType, Exception exception)
        {
            return IsOfType(exceptionType, exception, false);
        }

        internal static bool IsOfType(Type exceptionType, Exception exception, bool includeBaseClasses)
        {
            Robustness.ValidateArgumentNotNull("exceptionType", exceptionType);
            Robustness.ValidateArgumentNotNull("exception", exception);

            // With includeBaseClasses, derived exception types also match.
            if (includeBaseClasses && (exceptionType.Equals(exception.GetType()) || exception.GetType().IsSubclassOf(exceptionType)))
            {
                return true;
            }
            if (!includeBaseClasses && exceptionType.Equals(exception.GetType()))
            {
                return true;
            }
            // TargetInvocationException wrappers are looked through recursively to test the
            // wrapped exception.
            return typeof(TargetInvocationException).Equals(exception.GetType())
                && exception.InnerException != null && 
                IsOfType(exceptionType, exception.InnerException, includeBaseClasses);
        }
        #endregion

        #region Internals
        internal static Exception Unwrap(Exception exception)
        {
            // Strips every nested TargetInvocationException; an inner exception of null ends the
            // loop and returns null.
            for (var inner = exception as TargetInvocationException; inner != null; inner = exception as TargetInvocationException)
            {
                exception = inner.InnerException;
            }

            return exception;
        }
        #endregion

        /// <summary>
        /// Error detail translation to exception detail
        /// </summary>
        private static class WinIOErrors
        {
            private static string GetMessage(int errorCode)
            {
                const int FormatMessageIgnoreInserts = 0x200;
                const int FormatMessageFromSystem = 0x1000;
                const int FormatMessageArgumentArray = 0x2000;

                // 512 characters of buffer, passed as nSize, limit the length of system message
                // text that can be returned.
                StringBuilder messageBuilder = new StringBuilder(512);

                // FormatMessage returns 0 on failure, and then a generic text holding the numeric
                // code is returned instead.
                if (NativeMethods.FormatMessage(FormatMessageIgnoreInserts | FormatMessageFromSystem | FormatMessageArgumentArray, IntPtr.Zero, errorCode, 0, messageBuilder, messageBuilder.Capacity, IntPtr.Zero) != 0)
                {
                    return messageBuilder.ToString();
                }

                return Localization.FormatInvariant("Unknown error '{0}'", errorCode);
            }

            /// <summary>
            /// Example: error code 32 becomes 0x80070020.
            /// </summary>
            private static int MakeHRFromErrorCode(int errorCode)
            {
                // SEVERITY_ERROR | FACILITY_WIN32
                return unchecked((int)0x80070000) | errorCode;
            }


            /// <summary>
            /// Maps native error codes to native exceptions for IO APIs.
            /// </summary>
            /// <returns></returns>
            internal static Exception WinIOError()
            {
                // Must be read before any other native call that could change the last error.
                int errorCode = Marshal.GetLastWin32Error();
                switch (errorCode)
                {
                    case 32: // ERROR_SHARING_VIOLATION
                        return new IOException(Localization.FormatInvariant("The process cannot access the file because it is being used by another process."), MakeHRFromErrorCode(errorCode));
                    case 80: // ERROR_FILE_EXISTS
                        return new IOException(Localization.FormatInvariant("The file already exists."), MakeHRFromErrorCode(errorCode));
                    case 2: // ERROR_FILE_NOT_FOUND
                        return new FileNotFoundException(Localization.FormatInvariant("Unable to find the specified file."));
                    case 3: // ERROR_PATH_NOT_FOUND
                        return new DirectoryNotFoundException(Localization.FormatInvariant("Could not find a part of the path."));
                    case 5: // ERROR_ACCESS_DENIED
                        return new UnauthorizedAccessException(Localization.FormatInvariant("Access to the path is denied."));
                    case 15: // ERROR_INVALID_DRIVE
                        return new DriveNotFoundException(Localization.FormatInvariant("Could not find the drive. The drive might not be ready or might not be mapped."));
                    case 87: // ERROR_INVALID_PARAMETER
                        return new IOException(GetMessage(errorCode), MakeHRFromErrorCode(errorCode));
                    case 183: // ERROR_ALREADY_EXISTS
                        return new IOException(Localization.FormatInvariant("Cannot create file because a file or directory with the same name already exists."), MakeHRFromErrorCode(errorCode));
                    case 206: // ERROR_FILENAME_EXCED_RANGE
                        return new PathTooLongException(Localization.FormatInvariant("The specified path, file name, or both are too long. The fully qualified file name must be less than 260 characters, and the directory name must be less than 248 characters."));
                    // This code has no dedicated branch and uses the generic system message.
                    case 995: // ERROR_OPERATION_ABORTED
                    default:
                        return new IOException(GetMessage(errorCode), MakeHRFromErrorCode(errorCode));
                }
            }
        }

        /// <summary>
        /// Native error details
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            internal static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpBuffer, int nSize, IntPtr va_list_arguments);
        }
    }
}
