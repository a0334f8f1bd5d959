using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Immutable;
using System.ComponentModel;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// A PromptValue paired with some information about the parse result of the
    /// text it represents.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The use case is that in UIs the user may input weird or incomplete
    /// text while the UI is still reacting to what the user has input.  For
    /// example, if the user has input the text '&gt;' but nothing following, this would
    /// be a valid input for a numeric prompt, but not a valid number pattern.  In
    /// such cases the result should not show in the UI as a valid choice for accepting,
    /// so the UI has to know the type and format parse state for this text.
    /// </para>
    /// </remarks>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class ParsedPromptValue
    {
        private readonly string userInput;
        private readonly PromptValue promptValue;
        private readonly string errorMessage;

        /// <summary>
        /// Creates a successful parse result.
        /// </summary>
        /// <param name="userInput">User input</param>
        /// <param name="promptValue">Resulting PromptValue</param>
        public ParsedPromptValue(string userInput, PromptValue promptValue)
        {
            // A success result requires a value, because Success is computed from promptValue
            // being non-null. Passing null would quietly turn the result into a failure that has
            // no message.
            Robustness.ValidateArgumentNotNull(nameof(promptValue), promptValue);
            this.userInput = userInput;
            this.promptValue = promptValue;
        }

        /// <summary>
        /// Creates an unsuccessful parse result.
        /// </summary>
        /// <param name="userInput">User input</param>
        /// <param name="errorMessage">Parse error, ready for display to end users</param>
        public ParsedPromptValue(string userInput, [LocalizationRequired(true)] string errorMessage)
        {
            // A failure result requires a message, so every instance holds exactly one of
            // promptValue or errorMessage, never both and never neither.
            Robustness.ValidateArgumentNotNull(nameof(errorMessage), errorMessage);
            // The user input may be null in either constructor, because only the value or the
            // message is validated.
            this.userInput = userInput;
            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// User input that were the source for the parsed prompt value.
        /// </summary>
        public string UserInput
        {
            get { return userInput; }
        }

        /// <summary>
        /// Returns whether the parse was a success or failure.
        /// </summary>
        public bool Success
        {
            // Success is derived rather than stored, so it depends on the constructors' guarantee
            // that only a successful result sets promptValue.
            get { return promptValue != null; }
        }

        /// <summary>
        /// The result of a parse.  Null if <see cref="Success"/> returns false.
        /// </summary>
        public PromptValue PromptValue
        {
            get { return promptValue; }
        }

        /// <summary>
        /// The reason for a parse failure, or <code>null</code> if <see cref="Success"/> returns true.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
        }
    }
}
