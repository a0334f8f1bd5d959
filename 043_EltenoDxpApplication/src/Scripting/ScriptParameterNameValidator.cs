using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// Validator for allowed names for script parameters.
    /// </summary>
    internal static class ScriptParameterNameValidator
    {
        /// <summary>
        /// Validates whether the given parameterName is a valid IronPython variable name.
        /// </summary>
        /// <param name="parameterName">the name to validate</param>
        /// <returns>true if the name is valid</returns>
        /// <remarks>
        /// See specs at https://docs.python.org/3.4/reference/lexical_analysis.html#identifiers.
        /// Slightly modified to only allow a subset of ASCII (no unicode).
        /// </remarks>
        internal static bool IsPythonParameterNameValid(string parameterName)
        {
            // ASCII only: a letter or underscore first, then letters, digits or underscores, so
            // "_x1" passes and "1x" fails.
            var nameValidationRegExp = new Regex(@"^[_A-Za-z][_a-zA-Z0-9]*$");

            // A name that matches the pattern is still rejected if it equals a reserved word,
            // compared case-sensitively, so "None" fails but "none" passes.
            return nameValidationRegExp.IsMatch(parameterName) && !Array.Exists(PythonReservedWords, s => s.EqualsOrdinal(parameterName));
        }

        /// <summary>
        /// Validates whether the given parameterName is a valid JavaScript variable name.
        /// </summary>
        /// <param name="parameterName">the name to validate</param>
        /// <returns>true if the name is valid</returns>
        internal static bool IsJavaScriptParameterNameValid(string parameterName)
        {
            // Allows $, underscore and any Unicode letter first; later characters may also be
            // combining marks, digits, connector punctuation, ZWNJ or ZWJ.
            var nameValidationRegex = new Regex(@"^[$_\p{L}][$_\p{L}\p{Mn}\p{Mc}\p{Nd}\p{Pc}\u200C\u200D]*$");
            // Reserved words are checked ordinally, so "Class" is accepted while "class" is not.
            return nameValidationRegex.IsMatch(parameterName) && !Array.Exists(JavaScriptReservedWords, s => s.EqualsOrdinal(parameterName));
        }

        /// <summary>
        /// These are identifiers that are reserved by Python.
        /// </summary>
        private static readonly string[] PythonReservedWords =
            { "False", "class", "from", "or", "None", "continue", "global", "pass", "True", "def", "if", "raise", "and", "del", "import",
            "return", "as", "elif", "in", "try", "assert", "else", "is", "while", "async", "except", "lambda", "with", "await", "finally",
            "nonlocal", "yield", "break", "for", "not" };

        /// <summary>
        /// These are identifiers that are reserved by JavaScript.
        /// </summary>
        private static readonly string[] JavaScriptReservedWords =
            { "abstract", "arguments", "await", "boolean", "break", "byte", "case", "catch", "char", "class", "const", "continue", "debugger",
            "default", "delete", "do", "double", "else", "enum", "eval", "export", "extends", "false", "final", "finally", "float", "for",
            "function", "goto", "if", "implements", "import", "in", "instanceof", "int", "interface", "let", "long", "native", "new", "null",
            "package", "private", "protected", "public", "return", "short", "static", "super", "switch", "synchronized", "this", "throw", "throws",
            "transient", "true", "try", "typeof", "var", "void", "volatile", "while", "with", "yield" };
    }
}
