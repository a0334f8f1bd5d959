using System;
using System.ComponentModel;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
/// <summary>
/// Describes an error.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="DataErrorValue"/> instances are assembled by the Elteno datamanager to describe errors that occur
/// while importing, reading/selecting row data, and evaluating expressions.
/// </para>
/// </remarks>
  [ApiVersion("2.0")]
  [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
  [EditorBrowsable(EditorBrowsableState.Never)]
  public sealed class DataErrorValue
  {
    /// <summary>
    /// One shared instance backs DefaultError, so every caller gets the same object; it is
    /// immutable, so sharing it cannot leak state between callers.
    /// </summary>
    private static readonly DataErrorValue DefaultErrorValue =
      new DataErrorValue(DataErrorCodes.GeneralError, "Error", null);

    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static DataErrorValue DefaultError
    {
      [ApiVersion("3.1.0")]
      get
      {
        return DataErrorValue.DefaultErrorValue;
      }
    }


    /// <summary>
    /// All three fields are readonly; an error value never changes after construction.
    /// </summary>
    private readonly int errorCode;
    private readonly string errorMessage;
    private readonly string localizedErrorMessage;


    /// <summary>
    /// Initializes a new <see cref="DataErrorValue"/> instance.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataErrorValue(int errorCode, string errorMessage, string localizedErrorMessage)
    {
      // The int overload is the real constructor; the enum overload casts and forwards here, so
      // codes outside DataErrorCodes can still be stored.
      this.errorCode = errorCode;
      this.errorMessage = errorMessage;
      this.localizedErrorMessage = localizedErrorMessage;
    }

    
    /// <inheritdoc cref="DataErrorValue(int, string, string)"/>
    [DoNotUseOutsideAssembly]
    internal DataErrorValue(DataErrorCodes errorCode, string errorMessage, string localizedErrorMessage) :
      this((int)errorCode, errorMessage, localizedErrorMessage)
    {
    }

  
    /// <summary>
    /// Gets the error code of this error.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ErrorCode
    {
      [ApiVersion("2.0")]
      get
      {
        return this.errorCode;
      }
    }


    /// <summary>
    /// Gets the textual description of the error in English.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ErrorMessage
    {
      [ApiVersion("2.0")]
      get
      {
        return this.errorMessage;
      }
    }


    /// <summary>
    /// Gets the textual description of the error in the current UI culture.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string LocalizedErrorMessage
    {
      [ApiVersion("2.0")]
      get
      {
        return this.localizedErrorMessage;
      }
    }


    /// <summary>
    /// Creates a new argument error value.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <returns>A new argument error value.</returns>
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static DataErrorValue CreateArgumentErrorValue(string message)
    {
      // The argument error uses the given message for both the English and the localized text, so
      // the two properties return the same string.
      return new DataErrorValue(DataErrorCodes.ArgumentError, message, message);
    }


    /// <summary>
    /// Creates a new general error value.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <returns>A new general error value.</returns>
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static DataErrorValue CreateGeneralError(string message)
    {
      // Like the argument error, the localized text here is the caller's message.
      return new DataErrorValue(DataErrorCodes.GeneralError, message, message);
    }
  }
}
