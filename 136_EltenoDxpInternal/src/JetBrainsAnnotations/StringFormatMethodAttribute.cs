#pragma warning disable 1591

using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Indicates that the marked method is string formatting method, which can use formatted string as a parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    internal sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        /// Specifies which parameter of the annotated method should be treated as format-string. 
        /// For example: a method <c>void AssertFormat(string condition, string format, params object[] args)</c> should be marked
        /// with attribute <c>[StringFormatMethod("format")]</c>.
        /// </param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // The name is stored as given and not checked against the method's parameters, so a
            // misspelt name only loses the format-string checking that analysis tools would apply
            // to calls.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Specifies which parameter of the annotated method should be treated as format-string.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }
}
