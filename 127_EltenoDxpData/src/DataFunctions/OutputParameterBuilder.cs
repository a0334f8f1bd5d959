#region Using directives

using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

#endregion

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
    /// A utility class from which mutable <see cref="OutputParameter"/> instances are built.
	/// </summary>
	[ApiVersion("3.1.0")]
	public sealed class OutputParameterBuilder
	{
		/// <summary>
		/// Unlike the input parameter builder, name and type are not readonly, because both can be
		/// changed through their properties.
		/// </summary>
		readonly ValidatingDictionary<string, string> settings;
	    string name;
	    ParameterType parameterType;
	    string displayName;
	    string description;

        /// <summary>
        /// Creates a new, uninitialized, mutable <see cref="OutputParameter"/> instance.
        /// </summary>
        /// <param name="name">The name of the output parameter</param>
        /// <param name="parameterType">The type of the output parameter</param>
        /// <exception cref="ArgumentNullException"><paramref name="name" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="name" /> is an empty string.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="parameterType" /> is not a valid value.</exception>
        [ApiVersion("3.1.0")]
		public OutputParameterBuilder(string name, ParameterType parameterType)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateEnum("parameterType", typeof(ParameterType), parameterType);
		    
            this.name = name;
			this.parameterType = parameterType;

			// Keys compare case-insensitively under the invariant culture, matching
			// OutputParameter.
			this.settings = new ValidatingDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}

        /// <summary>
        /// Creates a new, uninitialized, mutable <see cref="OutputParameter"/> instance based on an existing OutputParameter instance.
        /// </summary>
        /// <param name="outputParameter">The OutputParameter used to initialize the settings</param>
        [ApiVersion("3.1.0")]
		public OutputParameterBuilder(OutputParameter outputParameter)
		{
            // The copied values are not validated again; the display name and description are
            // never null here, because OutputParameter stores them as non-null.
            this.name = outputParameter.Name;
			this.parameterType = outputParameter.ParameterType;
            this.displayName = outputParameter.DisplayName;
            this.description = outputParameter.Description;

			// Settings are copied into a new dictionary, so edits here do not reach the source
			// parameter.
			this.settings = new ValidatingDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (KeyValuePair<string, string> keyValuePair in outputParameter.Settings)
            {
                this.settings.Add(keyValuePair.Key, keyValuePair.Value); 
            }
		}

        /// <summary>
        /// Gets or sets the name of output parameter
        /// </summary>
        public string Name
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.name;
            }

            [ApiVersion("3.1.0")]
            set
            {
                // Null or empty is rejected, keeping the same rule as the constructor.
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the parameter type of this output parameter.
        /// </summary>
        public ParameterType ParameterType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.parameterType;
            }

            [ApiVersion("3.1.0")]
            set
            {
                // Values outside the ParameterType enum are rejected here, just as in the
                // constructor.
                Robustness.ValidateEnum("value", typeof(ParameterType), value);
                this.parameterType = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name of the output parameter.
        /// </summary>
        /// <exception cref="ArgumentNullException">The specified value is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">The specified value is an empty string.</exception>
        public string DisplayName
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.displayName;
            }

            [ApiVersion("3.1.0")]
            set
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                this.displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the output parameter.
        /// </summary>
        /// <exception cref="ArgumentNullException">The specified value is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">The specified value is an empty string.</exception>
        public string Description
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.description;
            }

            [ApiVersion("3.1.0")]
            set
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                this.description = value;
            }
        }
        
        /// <summary>
        /// Provides access to the mutable setting values of this instance.
        /// </summary>
        public IDictionary<string, string> Settings
		{
            [ApiVersion("3.1.0")]
            get
            {
                // The live dictionary is returned; Build copies its current entries into the
                // immutable settings.
                return this.settings; 
            }
		}

        /// <summary>
        /// Builds a new instance of <see cref="OutputParameter"/> based on the defined output parameter semantic.
        /// </summary>
        /// <returns>A new instance of <see cref="OutputParameter"/></returns>
        /// <exception cref="InvalidOperationException">Required information is missing.</exception>
        [ApiVersion("3.1.0")]
        public OutputParameter Build()
		{
            // A display name that is still unset falls back to the name inside the OutputParameter
            // constructor.
            return new OutputParameter(this.name, this.displayName, this.parameterType, this.description, this.settings);
		}
	}
}
