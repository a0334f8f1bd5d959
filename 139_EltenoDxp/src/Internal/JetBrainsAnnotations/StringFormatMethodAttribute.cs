using System; 

namespace Elteno.Dxp.Internal.JetBrainsAnnotations 
{    
    /// <summary> 
    /// <para>Indicates that marked method builds string by format pattern and (optional) arguments.</para> 
    /// <para>Parameter, which contains format string, should be given in constructor. </para> 
    /// The format string should be in <see cref="string.Format"/>-like form 
    /// <example><code> 
    /// [StringFormatMethod("messageFormat")] 
    /// void ShowError(string messageFormat, params object[] args) { /* do something */ } 
    /// 
    /// void Foo() 
    /// { 
    ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string 
    /// } 
    /// </code></example> 
    /// </summary> 
    [AttributeUsage( 
    AttributeTargets.Constructor | AttributeTargets.Method, 
    AllowMultiple = false, Inherited = true)] 
    internal sealed class StringFormatMethodAttribute : Attribute 
    { 
        /// <summary> 
        /// Initializes new instance of StringFormatMethodAttribute 
        /// </summary> 
        /// <param name="formatParameterName"> 
        /// Specifies which parameter of an annotated method should be treated as format-string 
        /// </param> 
        public StringFormatMethodAttribute(string formatParameterName) 
        { 
            // Holds the name of the format parameter, not its value.
            FormatParameterName = formatParameterName; 
        } 

        /// <summary> 
        /// Gets format parameter name 
        /// </summary> 
        public string FormatParameterName { get; private set; } 
    } 
} 
