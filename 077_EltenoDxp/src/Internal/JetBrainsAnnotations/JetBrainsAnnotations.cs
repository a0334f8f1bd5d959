using System;

// ReSharper disable InconsistentNaming

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Indicates that the marked parameter is the name of a parameter of the caller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method can be used as unit test assertion.
    /// </summary>
    /// <example><code>
    /// [AssertionMethod]
    /// void MyAssert(bool trueExpression, string message) { ... }
    /// 
    /// int Test() {
    ///   MyAssert(true, "message");
    ///   // Warning: Function always return the same value
    ///   return 1;
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    sealed class AssertionMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates the condition parameter of the assertion method. The method itself should be
    /// marked by [AssertionMethod] attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// The condition kind tells the analyser which argument value makes the assertion fail.
        /// </summary>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            ConditionType = conditionType;
        }

        public AssertionConditionType ConditionType { get; private set; }
    }


    /// <summary>
    /// Indicates that marked method unconditionally terminates control flow execution.
    /// For example, it could unconditionally throw exception.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    sealed class TerminatesProgramAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates the specified localization is required.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of LocalizationRequiredAttribute class.
        /// </summary>
        public LocalizationRequiredAttribute(bool required)
        {
            // Required may also be changed later through its public setter.
            this.Required = required;
        }

        /// <summary>
        /// Indicates whether the marked symbol should be localized.
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// Two instances are equal when their Required flags match, regardless of reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            var lra = obj as LocalizationRequiredAttribute;
            return lra != null && lra.Required == Required;
        }

        /// <summary>
        /// Uses the base hash, so equal instances may hash differently; keep this in mind if these
        /// are put into hashed sets.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Indicates that the marked parameter is handled immediately by the called method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method or constructor builds a string by format pattern and arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// The value must be the name of the parameter holding the format string.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; private set; }
    }
}
