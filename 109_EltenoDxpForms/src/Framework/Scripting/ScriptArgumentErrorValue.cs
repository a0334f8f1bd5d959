using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.Scripting
{
    /// <summary>
    /// Error value
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ScriptArgumentErrorValue
    {
        /// <summary>
        /// Keeps the text shown to the user apart from the raw text of the argument; both are fixed
        /// at construction.
        /// </summary>
        private readonly string errorDisplayString;
        private readonly string textValue;

        /// <summary>
        /// Creates an instance of the ScriptArgumentErrorValue class
        /// </summary>
        /// <param name="errorDisplayString">Error string to display to the user</param>
        /// <param name="textValue">Raw text value used by the document</param>
        public ScriptArgumentErrorValue(string errorDisplayString, string textValue)
        {
            // Both values are stored as given, with no null checks.
            this.errorDisplayString = errorDisplayString;
            this.textValue = textValue;
        }

        /// <summary>
        /// Error string to display to the user
        /// </summary>
        public string ErrorDisplayString
        {
            get { return errorDisplayString; }
        }

        /// <summary>
        /// Raw text value of the argument. For display purposes see <see cref="ErrorDisplayString"/>
        /// </summary>
        public string TextValue
        {
            get { return textValue; }
        }
    }
}
