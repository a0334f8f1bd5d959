/*
 * Holds the data shown by an error or warning prompt: title, message, full and short descriptions,
 * exception, severity and help lookup keys. It can be serialised to JSON for display. Its static
 * helpers build its text: GetMessage chooses the headline message and GetDescriptionText builds
 * both description variants. All fields are set once in the constructors, so an instance never
 * changes after creation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  internal sealed partial class ErrorDialogPromptModel : IJsonSerializable
  {
    public enum Severity
    {
      Error,
      Warning
    }

    private readonly Severity errorLevel;
    private readonly Exception exception;
    private readonly string helpKeyword;
    private readonly string helpNamespace;
    private readonly string message;
    private readonly string title;
    private readonly string lessDetailedDescription;
    private readonly string description;

    /// <summary>
    /// The two shorter constructors chain to the full one with null descriptions; this one also
    /// fixes the severity at Error.
    /// </summary>
    public ErrorDialogPromptModel(string title, string message, Exception exception)
      : this(title, message, null, null, exception, Severity.Error)
    {
    }

    /// <summary>
    /// An error of the given severity, without description or less detailed description.
    /// </summary>
    public ErrorDialogPromptModel(string title, string message, Exception exception, Severity errorLevel, string helpKeyword = null, string helpNamespace = null)
      : this(title, message, null, null, exception, errorLevel, helpKeyword, helpNamespace)
    {
    }

    public ErrorDialogPromptModel(string title, string message, string errorDetails, string lessDetailedError, Exception exception, Severity errorLevel, string helpKeyword = null, string helpNamespace = null)
    {
      this.title = title;
      this.message = message;
      this.description = errorDetails;
      this.lessDetailedDescription = lessDetailedError;
      this.exception = exception;
      this.errorLevel = errorLevel;
      this.helpNamespace = helpNamespace;
      this.helpKeyword = helpKeyword;
    }

    public Severity ErrorLevel
    {
      get { return errorLevel; }
    }

    public Exception Exception
    {
      get { return exception; }
    }

    public string HelpKeyword
    {
      get { return helpKeyword; }
    }

    public string HelpNamespace
    {
      get { return helpNamespace; }
    }

    public string Message
    {
      get { return message; }
    }

    public string Title
    {
      get { return title; }
    }

    public string LessDetailedDescription
    {
      get { return lessDetailedDescription; }
    }

    public string Description
    {
      get { return description; }
    }

    public string ToJson()
    {
      // JSON keys come from the property names via nameof, so renaming a property renames its key;
      // the exception contributes only its Message, and the severity is written as its enum name,
      // "Error" or "Warning".
      var aggregator = new JsonBundle
      {
        [nameof(Title)] = this.title,
        [nameof(Message)] = this.message,
        [nameof(Description)] = this.description,
        [nameof(LessDetailedDescription)] = this.lessDetailedDescription,
        [nameof(Exception)] = this.exception.Message,
        [nameof(ErrorLevel)] = this.errorLevel.ToString(),
        [nameof(HelpNamespace)] = this.helpNamespace,
        [nameof(HelpKeyword)] = this.helpKeyword,
      };
      return aggregator.ToJson();
    }

    /// <summary>
    /// Fallback order: a user message attached to the exception wins, then the given message, then
    /// the resource default. For example, ("", null) yields the resource default, while ("Save
    /// failed", ex) yields ex's user message if it has one, else "Save failed".
    /// </summary>
    public static string GetMessage(string defaultMessage, Exception exception)
    {
      if (string.IsNullOrEmpty(defaultMessage))
      {
        defaultMessage = Properties.Resources.DefaultErrorMessage;
      }
      if (exception == null)
      {
        return defaultMessage;
      }
      // Check if the exception has a user-friendly message attached to it 
      // (a message stating what went wrong rather than why it went wrong).
      string message = ExceptionHelper.GetUserMessage(exception);

      // If there is a user-friendly message, use it. Otherwise, use the default message.
      return !string.IsNullOrEmpty(message) ? message : defaultMessage;
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "To keep backwards compatibility")]
    internal static string GetDescriptionText(string message, Exception exception, out string lessDetailedDescription)
    {
      var descriptionBuilder = new StringBuilder();
      descriptionBuilder.Append(Properties.Resources.ErrorDialog_ErrorMessageHeader);
      descriptionBuilder.AppendLine(message);
      // This snapshot is taken before any exception text is appended, so the short variant is only
      // the header plus the message line.
      lessDetailedDescription = descriptionBuilder.ToString();
      if (exception != null)
      {
        // With an exception, the full variant adds a blank line and the exception text in
        // error-dialog style; without one, both variants are identical.
        descriptionBuilder.AppendLine();
        descriptionBuilder.Append(ExceptionHelper.GetErrorDialogStyleExceptionText(exception));
      }
      return descriptionBuilder.ToString();
    }
  }
}
