using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// A static class that holds exception helpers and utilities.
    /// </summary>
	internal static class ExceptionHelper
    {
        #region -- Fields --

        /// <summary>
        /// Data keys on Exception.Data; their values live on the instance and survive rethrow and
        /// wrapping as inner exceptions.
        /// </summary>
        private const string UserMessageKey = "__UserMessage__";
        private const string ContextualDataKey = "__ContextualData__";

        private const string PromptingNotAllowedString = "Prompting is not allowed for shareable documents.";
        private const string AutoConfigureNotAllowedString = "Auto-configure is not allowed for shareable documents.";

        #endregion

        #region -- Static API --

        ///<summary>
        /// Gets an <see cref="InvalidOperationException"/> representing the exception that should be thrown when prompting user, if
        /// document is not allowed to prompt.
        /// <para/>
        /// This is commonly used in conjunction with the <see cref="DocumentServices.IsAllowedToPrompt"/> method.
        ///</summary>
        ///<remarks>
        /// This is a convenient wrapper of the following line of code:<br/>
        /// <c>throw ExceptionHelper.SetUserMessage(new InvalidOperationException(PromptingNotAllowedString), PromptingNotAllowedString);</c><br/>
        /// <para/>
        ///</remarks>
        internal static InvalidOperationException PromptingNotAllowed
        {
            get
            {
                return SetUserMessage(InvalidOperation(PromptingNotAllowedString), PromptingNotAllowedString);
            }
        }

        ///<summary>
        /// Gets an <see cref="InvalidOperationException"/> representing the exception that should be thrown when auto-configure,
        /// is not allowed for the document.
        /// <para/>
        /// This is commonly used in conjunction with the <see cref="DocumentServices.AllowAutoConfigure(Elteno.Dxp.Application.Document)"/> method.
        ///</summary>
        ///<remarks>
        /// This is a convenient wrapper of the following line of code:<br/>
        /// <c>throw ExceptionHelper.SetUserMessage(new InvalidOperationException(AutoConfigureNotAllowedString), AutoConfigureNotAllowedString);</c><br/>
        /// <para/>
        ///</remarks>
        internal static InvalidOperationException AutoConfigureNotAllowed
        {
            get
            {
                return SetUserMessage(InvalidOperation(AutoConfigureNotAllowedString), AutoConfigureNotAllowedString);
            }
        }

        /// <summary>
        /// Gets a string representing the message pattern that is used when <see cref="VisualizationExceptionHandler"/> 
        /// catches an exception originated in a <see cref="Elteno.Dxp.Application.Data.DataSource"/>.
        /// <para/>
        /// The pattern is in the form "<see cref="FailedToExecuteDataSourceText"/> "{0}".". The placeholder "{0}"
        /// represents either the name of the data source, or the display name of the data source.
        /// </summary>
        /// <remarks>We currently need to localize this string in two assemblies, and we needed a pattern so that 
        /// it is translated the same way in both locations.</remarks>
        internal static string FailedToExecuteDataSourcePattern
        {
            get
            {
                return FailedToExecuteDataSourceText + " \"{0}\".";
            }
        }

        /// <summary>
        /// Gets a string representing the error message to show when <see cref="Elteno.Dxp.Application.Data.DataSource.Data"/>
        /// could not be executed. The string does not contain the name/display name of the data source; use 
        /// <see cref="FailedToExecuteDataSourcePattern"/> for that.
        /// </summary>
        internal static string FailedToExecuteDataSourceText
        {
            get
            {
                return "Failed to execute data source query for data source";
            }
        }

        /// <summary>
        /// Gets a string representing the message pattern that is used when <see cref="VisualizationExceptionHandler"/> 
        /// catches an exception originated in a information link of type <see cref="Elteno.Dxp.Application.Data.Information.Document"/> 
        /// <para/>
        /// The pattern is in the form "<see cref="FailedToOpenInformationLinkText"/> "{0}".". The placeholder "{0}"
        /// represents either the name of the information link, or the display name of the information link.
        /// </summary>
        /// <remarks>We currently need to localize this string in two assemblies, and we needed a pattern so that 
        /// it is translated the same way in both locations.</remarks>
        internal static string FailedToOpenInformationLinkPattern
        {
            get
            {
                return FailedToOpenInformationLinkText + " \"{0}\".";
            }
        }

        /// <summary>
        /// Gets a string representing the error message to show when an opening a information link of type Document 
        /// could not be executed. The string does not contain the name/display name of the information link; use 
        /// <see cref="FailedToOpenInformationLinkPattern"/> for that.
        /// </summary>
        internal static string FailedToOpenInformationLinkText
        {
            get
            {
                return "Failed to open information link";
            }
        }

        /// <summary>
        /// Retrieves the user message of an <see cref="Exception"/> instance. If the exception instance does not have a user message, the method looks for the message value in inner exceptions.
        /// <para/>
        /// Please note that a <see cref="TargetInvocationException"/> is <b>not</b> transparently unwrapped.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> instance for which the user message should be retrieved.</param>
        /// <returns>
        /// The user message associated with the given <paramref name="exception"/>; or <see langword="null"/> if no user 
        /// message is associated with the given <paramref name="exception"/> or any of its inner exceptions.
        /// </returns>
        internal static string GetUserMessage(this Exception exception)
        {
            Exception _;
            return GetUserMessage(exception, out _);
        }

        /// <summary>
        /// Retrieves the user message of an <see cref="Exception"/> instance. If the exception instance does not have a user message, the method looks for the message value in inner exceptions.
        /// <para/>
        /// Please note that a <see cref="TargetInvocationException"/> is <b>not</b> transparently unwrapped.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> instance for which the user message should be retrieved.</param>
        /// <param name="innerException"> An excpetion for which the <paramref name="exception"/>'s user message was found or the the <paramref name="exception"/>.</param>
        /// <returns>
        /// The user message associated with the given <paramref name="exception"/>; or <see langword="null"/> if no user 
        /// message is associated with the given <paramref name="exception"/> or any of its inner exceptions.
        /// </returns>
        internal static string GetUserMessage(Exception exception, out Exception innerException)
        {
            Robustness.ValidateArgumentNotNull("exception", exception);
            innerException = exception;

            // The outermost message wins. A non-string value under the key returns null without
            // looking at inner exceptions.
            if (exception.Data.Contains(UserMessageKey))
            {
                return exception.Data[UserMessageKey] as string;
            }

            if (exception.InnerException != null)
            {
                // On recursion innerException points to the exception that held the message; with
                // no match, the last one visited is left in it.
                return GetUserMessage(exception.InnerException, out innerException);
            }

            return null;
        }

        /// <summary>
        /// Tries to find a <see cref="ContextualDataKey"/>-value on the exception, or its inner exception (recursively).
        /// </summary>
        /// <typeparam name="T">The expected type of <paramref name="contextualData"/></typeparam>
        /// <param name="exception">The exception</param>
        /// <param name="contextualData">The contextual data value associated with the exception</param>
        /// <returns>True if contextual data was found</returns>
        internal static bool TryGetContextualData<T>(this Exception exception, out T contextualData) where T : class
        {
            // A value of the wrong type stops the search with false instead of checking deeper
            // inner exceptions.
            if (exception.Data.Contains(ContextualDataKey))
            {
                contextualData = exception.Data[ContextualDataKey] as T;
                return (contextualData != null);
            }

            if (exception.InnerException != null)
            {
                return TryGetContextualData(exception.InnerException, out contextualData);
            }

            contextualData = default(T);
            return false;
        }

        /// <summary>
        /// Associates an exception with a <see cref="ContextualDataKey"/>-value, which can be used by exception handlers to
        /// make contextually related decisions. Exception handlers can differ from method to method, even if the
        /// in this scheme, different exception handlers can extract and process the contextual data differently.
        /// 
        /// This will overwrite any previous <see cref="ContextualDataKey"/>-values on the given <paramref name="exception"/>.
        /// </summary>
        /// <typeparam name="T">The expected type of <paramref name="contextualData"/></typeparam>
        /// <param name="exception">The exception</param>
        /// <param name="contextualData">The contextual data value associated with the exception</param>
        internal static void SetContextualData<T>(this Exception exception, T contextualData) where T : class
        {
            exception.Data[ContextualDataKey] = contextualData;
        }

        /// <summary>
        /// Wraps the supplied <paramref name="exception"/> in an <see cref="TargetInvocationException"/>.
        /// </summary>
        /// <param name="exception">The exception to be wrapped.</param>
        /// <returns>An instance of <see cref="TargetInvocationException"/>.</returns>
        internal static Exception TargetInvocation(Exception exception)
        {
            return new TargetInvocationException(exception);
        }

        /// <summary>
        /// Wraps the supplied <paramref name="exception"/> in an <see cref="TargetInvocationException"/>, and attaches the supplied inner exception to it.
        /// </summary>
        /// <param name="message">An exception message.</param>
        /// <param name="exception">The exception to be wrapped.</param>
        /// <returns>An instance of <see cref="TargetInvocationException"/>.</returns>
        internal static Exception TargetInvocation(string message, Exception exception)
        {
            return new TargetInvocationException(message, exception);
        }

        /// <summary>
        /// Retrieves the user message of an exception instance, or returns the default message if the user message is not present or invalid.
        /// </summary>
        /// <param name="exception">The exception instance from which to retrieve the user message, if any. If this parameter is <see langword="null"/>, the defaultMessage will be returned.</param>
        /// <param name="defaultMessage">The default message to return if no valid user message is found in the exception instance.</param>
        /// <returns>A user message, or the defaultMessage if the user message is not present in the exception instance or is invalid.</returns>
        internal static string GetuserMessageOrDefault(this Exception exception, string defaultMessage)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("defaultMessage", defaultMessage);

            // A null exception gives the default message, not an argument error.
            var userMessage = exception != null ? GetUserMessage(exception) : null;
            return string.IsNullOrEmpty(userMessage) ? defaultMessage : userMessage;
        }

        /// <summary>
        /// Gets the user message of an exception instance, or its exception message if user message is not present or invalid.
        /// </summary>
        /// <param name="exception">The exception instance from which the user message or message will be retrieved.</param>
        /// <returns>The user message from <paramref name="exception"/>, or its exception message if user message is not present or invalid.</returns>
        internal static string GetUserMessageOrMessage(this Exception exception)
        {
            Exception _;
            return GetUserMessageOrMessage(exception, out _);
        }

        /// <summary>
        /// Gets the user message of an exception instance, or its exception message if user message is not present or invalid.
        /// </summary>
        /// <param name="exception">The exception instance from which the user message or message will be retrieved.</param>
        /// <param name="innerException"> An excpetion instance for which the <paramref name="exception"/>'s user message or exception message was found.</param>
        /// <returns>The user message from <paramref name="exception"/>, or its exception message if user message is not present or invalid.</returns>
        internal static string GetUserMessageOrMessage(Exception exception, out Exception innerException)
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            var userMessage = GetUserMessage(exception, out innerException);

            if (!string.IsNullOrEmpty(userMessage))
            {
                return userMessage;
            }

            // GetMeaningfulInnerException can return null when no exception in the chain has a
            // message, and then the original exception is used.
            innerException = GetMeaningfulInnerException(exception) ?? exception;
            return innerException.Message;
        }

        /// <summary>
        /// Gets the inner exception of an exception instance that contains a meaningful error message. If the initial value of <paramref name="exception"/> has a meaningful error message, that value will be returned.
        /// </summary>
        /// <param name="exception">An exception to get a the most meaningful inner-most exception from.</param>
        /// <returns>The deepest exception in the exception tree with a non-empty message.</returns>
        internal static Exception GetMeaningfulInnerException(Exception exception)
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            if (!string.IsNullOrEmpty(exception.Message))
            {
                // Transparently unwrap target invocation exceptions...
                if ((exception is TargetInvocationException) && (exception.InnerException != null))
                {
                    return GetMeaningfulInnerException(exception.InnerException);
                }

                return exception;
            }

            return (exception.InnerException == null) ? null : GetMeaningfulInnerException(exception.InnerException);
        }

        /// <summary>
        /// Gets the text that is to be displayed in an error dialog.
        /// </summary>
        internal static string GetErrorDialogStyleExceptionText(Exception ex)
        {
            var result = new StringBuilder();

            result.Append(ex.GetType().Name);
            result.Append(" at ");
            result.Append(ex.Source);
            result.Append(":");
            result.AppendLine();

            result.Append(ex.Message);
            var hrText = new StringBuilder();
            hrText.Append(" (HRESULT: ");
            // HRESULT is shown in hexadecimal with invariant digits so the value reads the same in
            // every culture.
            hrText.Append(Marshal.GetHRForException(ex).ToString("X", NumberFormatInfo.InvariantInfo));
            hrText.Append(")");
            result.Append(hrText.ToString());
            result.AppendLine();

            if (!string.IsNullOrEmpty(ex.HelpLink))
            {
                result.AppendLine();
                result.Append("Help Link: ");
                result.Append(ex.HelpLink);
                result.AppendLine();
            }

            result.AppendLine();
            result.AppendLine("Stack Trace:");
            result.AppendLine(ex.StackTrace);

            // An AggregateException lists every inner exception; its InnerException alone would
            // show only the first.
            if (ex is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    result.AppendLine();
                    result.AppendLine();
                    result.AppendLine("Aggregated exception: ");
                    result.AppendLine();
                    result.Append(GetErrorDialogStyleExceptionText(innerException));
                }
            }
            else if (ex.InnerException != null)
            {
                result.AppendLine();
                result.AppendLine();
                result.Append(GetErrorDialogStyleExceptionText(ex.InnerException));
            }

            return result.ToString();
        }

        /// <summary>
        /// Sets a user message on an exception instance. If the exception instance already has a user message, it will be overwritten by the new user message.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the exception.</typeparam>
        /// <param name="exception">The exception instance for which the user message will be associated.</param>
        /// <param name="message"><para>A value type <see cref="String"/> found in the resource file Elteno.Client.Libraries.Core.Resources.dll.</para>
        /// <para>The text that will be localized is added in the properties file, <i>\Client\Source\Elteno.Client.Libraries.Core\Elteno.Client.Libraries.Core.Resources\Resources.settings</i>.</para>
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>The exception.</returns>
        [StringFormatMethod("message")]
        internal static T SetUserMessage<T>(this T exception, string message, params object[] args) where T : Exception
        {
            // Arguments are formatted through Localization before storing, and any existing user
            // message is always overwritten.
            return SetUserMessage(exception, Localization.Format(message, args), true);
        }

        /// <summary>
        /// Sets a user message on an exception instance. If the exception instance already has a user message, it will be overwritten by the new user message.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the exception.</typeparam>
        /// <param name="exception">The exception instance for which the user message will be associated.</param>
        /// <param name="message"><para>A value type <see cref="String"/> found in the resource file Elteno.Client.Libraries.Core.Resources.dll.</para>
        /// <para>The text that will be localized is added in the properties file, <i>\Client\Source\Elteno.Client.Libraries.Core\Elteno.Client.Libraries.Core.Resources\Resources.settings</i>.</para>
        /// </param>
        /// <param name="overwriteExistingUserMessage">Indicates if an existing message should be overwritten.</param>
        /// <returns>The exception.</returns>
        internal static T SetUserMessage<T>(this T exception, string message, bool overwriteExistingUserMessage = true) where T : Exception
        {
            Robustness.ValidateArgumentNotNull("exception", exception);

            // With overwrite false, the first message set is kept, so the most specific context
            // wins when lower layers set it first.
            if (overwriteExistingUserMessage || !exception.Data.Contains(UserMessageKey))
            {
                exception.Data[UserMessageKey] = message;
            }

            return exception;
        }

        /// <summary>
        /// Gets an exception of type <see cref="InvalidOperationException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        /// <summary>
        /// Gets a <see cref="System.ComponentModel.Win32Exception"/> for the last Win32 error, with a message.
        /// Must be called right after the failing native call, before anything can reset the last error.
        /// </summary>
        /// <param name="nonLocalizedMessage">The message of the exception, followed by the system text of the error.</param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception holding the last Win32 error code.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static Exception NativeException(string nonLocalizedMessage, params object[] args)
        {
            int errorCode = Marshal.GetLastWin32Error();
            var systemException = new System.ComponentModel.Win32Exception(errorCode);
            return new System.ComponentModel.Win32Exception(errorCode, Localization.Format(nonLocalizedMessage, args) + " " + systemException.Message);
        }

        [StringFormatMethod("nonLocalizedMessage")]
        internal static InvalidOperationException InvalidOperation(string nonLocalizedMessage, params object[] args)
        {
            return new InvalidOperationException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="OperationCanceledException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static OperationCanceledException OperationCanceled(string nonLocalizedMessage, params object[] args)
        {
            return new OperationCanceledException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="XmlException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static XmlException Xml(string nonLocalizedMessage, params object[] args)
        {
            return new XmlException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="XmlException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="innerException">The exception that caused this exception.</param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static XmlException Xml(string nonLocalizedMessage, Exception innerException, params object[] args)
        {
            return new XmlException(Localization.Format(nonLocalizedMessage, args), innerException);
        }

        /// <summary>
        /// Gets an exception of type <see cref="ArgumentException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static ArgumentException Argument(string nonLocalizedMessage, params object[] args)
        {
            return new ArgumentException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="NotImplementedException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static NotImplementedException NotImplemented(string nonLocalizedMessage, params object[] args)
        {
            return new NotImplementedException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="NotSupportedException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static NotSupportedException NotSupported(string nonLocalizedMessage, params object[] args)
        {
            return new NotSupportedException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="FormatException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static FormatException Format(string nonLocalizedMessage, params object[] args)
        {
            return new FormatException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Gets an exception of type <see cref="ApplicationSetupException"/> with a user message.
        /// </summary>
        /// <param name="nonLocalizedMessage">
        /// A value type <see cref="String"/> the message of the exception; see below. 
        /// This message should always be marked as localization safe unless a resource string is used.
        /// </param>
        /// <param name="args">Arguments to substitute the string placeholders in message.</param>
        /// <returns>An exception of correct type with a message.</returns>
        [StringFormatMethod("nonLocalizedMessage")]
        internal static ApplicationSetupException ApplicationSetup(string nonLocalizedMessage, params object[] args)
        {
            return new ApplicationSetupException(Localization.Format(nonLocalizedMessage, args));
        }

        /// <summary>
        /// Check if the given <paramref name="exception"/> is of the type given in <paramref name="exceptionType"/>
        /// </summary>
        /// <param name="exceptionType">
        /// Type we want to check the exception against
        /// </param>
        /// <param name="exception">
        /// The exception to be tested against the given type.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="exception"/> is of the given type. For example, if an <see cref="InvalidOperationException"/> typed exception is sent in for the testing of an <see cref="ArgumentException"/>, false will be returned.
        /// </returns>
        internal static bool IsOfType(Type exceptionType, Exception exception)
        {
            return IsOfType(exceptionType, exception, false);
        }

        /// <summary>
        /// Check if the given <paramref name="exception"/> is of the type given in <paramref name="exceptionType"/>
        /// </summary>
        /// <param name="exceptionType">
        /// Type we want to check the exception against
        /// </param>
        /// <param name="exception">
        /// The exception to be tested against the given type.
        /// </param>
        /// <param name="includeBaseClasses">
        /// If <see langword="true"/> parent class types are also considered a match. For example, if <paramref name="exceptionType"/> is
        /// <see cref="Exception"/> and <paramref name="exception"/> is of the type <see cref="InvalidOperationException"/>,
        /// <see langword="true"/> will be returned if this flag is set, while <see langword="false"/> is returned if it's not.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the given types match
        /// </returns>
        internal static bool IsOfType(Type exceptionType, Exception exception, bool includeBaseClasses)
        {
            Robustness.ValidateArgumentNotNull("exceptionType", exceptionType);
            Robustness.ValidateArgumentNotNull("exception", exception);

            // IsSubclassOf is false for the type itself, so the exact-type test below is still
            // needed.
            if (includeBaseClasses && exception.GetType().IsSubclassOf(exceptionType))
            {
                return true;
            }

            if (exceptionType.Equals(exception.GetType()))
            {
                return true;
            }

            // Only an exact TargetInvocationException is unwrapped, not subclasses of it.
            if(typeof(TargetInvocationException).Equals(exception.GetType()) && (exception.InnerException != null))
            {
                return IsOfType(exceptionType, exception.InnerException, includeBaseClasses);
            }

            return false;
        }

        /// <summary>
        /// Unwraps all TargetInvocationExceptions
        /// </summary>
        /// <param name="exception">The exception</param>
        /// <returns>A non TargetInvocationException exception</returns>
        internal static Exception Unwrap(this Exception exception)
        {
            // If a wrapper has no inner exception, the loop returns null.
            while (exception is TargetInvocationException ex)
            {
                exception = ex.InnerException;
            }
            
            return exception;
        }

        /// <summary>
        /// This method will search the exception tree for specific a exception type
        /// </summary>
        /// <param name="exception">The exception to be analyzed</param>
        /// <typeparam name="T">Type of exception that should be retrieve</typeparam>
        /// <returns>The first exception in the tree that is of the requested type. If no type was found null is returned.</returns>
        internal static T GetAs<T>(this Exception exception) where T : Exception
        {
            // Only the InnerException chain is walked; the children of an AggregateException other
            // than the first are not searched.
            if (exception is T ex)
            {
                return ex;
            }

            if (exception != null)
            {
                return GetAs<T>(exception.InnerException);
            }

            return null;
        }
        #endregion
    }
}
