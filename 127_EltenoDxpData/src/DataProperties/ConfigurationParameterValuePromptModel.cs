using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    ///   Represents a value prompter for a parameter.
    /// </summary>
    internal sealed class ConfigurationParameterValuePromptModel
    {
        /// <summary>
        /// Set only at construction. The prompt receives the name and type, and returns its answer
        /// through ParameterValue.
        /// </summary>
        private readonly string parameterName;
        private readonly Type type;
        private object parameterValue;

        [DoNotUseOutsideAssembly]
        internal ConfigurationParameterValuePromptModel(string parameterName, Type type)
        {
            this.parameterName = parameterName;
            this.type = type;
        }

        /// <summary>
        ///   Gets the name of the parameter to get input for.
        /// </summary>
        public string ParameterName
        {
            get { return parameterName; }
        }

        /// <summary>
        ///   Gets or sets the parameter value. Use this property to get the return value by setting this as an out parameter.
        /// </summary>
        public object ParameterValue
        {
            // Null until the prompt service sets it.
            get { return parameterValue; }
            set { parameterValue = value; }
        }

        /// <summary>
        ///   Gets the type of the parameter.
        /// </summary>
        public Type Type
        {
            get { return type; }
        }
    }
}
