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
    /// A utility class from which mutable <see cref="InputParameter"/> instances are built.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class InputParameterBuilder
    {
        readonly ValidatingDictionary<string, string> settings;
        readonly ValidatingList<DataType> allowedDataTypes;
        readonly string name;
        readonly ParameterType parameterType;
        string displayName;
        string description;
        bool optional;

        /// <summary>
        /// Creates a new, uninitialized, mutable <see cref="InputParameter"/> instance.
        /// </summary>
        /// <param name="name">The name of the input parameter</param>
        /// <param name="parameterType">The type of the input parameter</param>
        /// <exception cref="ArgumentNullException"><paramref name="name" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="name" /> is an empty string.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="parameterType" /> is not a valid value.</exception>
        [ApiVersion("3.1.0")]
        public InputParameterBuilder(string name, ParameterType parameterType)
        {
            // Validation runs before any field is assigned, so a rejected name or type leaves no
            // partly built instance.
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateEnum("parameterType", typeof(ParameterType), parameterType);
            
            this.name = name;
            this.parameterType = parameterType;

            // Settings keys compare case-insensitively under the invariant culture, so "MimeType"
            // and "mimetype" are one key; adding both is a duplicate.
            this.settings = new ValidatingDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            this.allowedDataTypes = new ValidatingList<DataType>();
        }

        /// <summary>
        /// Creates a new mutable <see cref="InputParameter"/> instance based on an existing input parameter.
        /// </summary>
        /// <param name="inputParameter">The input parameter to copy</param>
        [ApiVersion("3.1.0")]
        public InputParameterBuilder(InputParameter inputParameter)
        {
            // Name and type are copied without validation here, since they come from an existing
            // input parameter.
            this.name = inputParameter.Name;
            this.parameterType = inputParameter.ParameterType;
            this.displayName = inputParameter.DisplayName;
            this.description = inputParameter.Description;
            this.optional = inputParameter.IsOptional;

            // Settings and data types are copied entry by entry into new collections, so changes
            // made through this builder do not reach the source parameter's collections.
            this.settings = new ValidatingDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (KeyValuePair<string, string> keyValuePair in inputParameter.Settings)
            {
                this.settings.Add(keyValuePair.Key, keyValuePair.Value);
            }

            this.allowedDataTypes = new ValidatingList<DataType>();
            foreach (DataType dataType in inputParameter.AllowedDataTypes)
            {
                this.allowedDataTypes.Add(dataType);
            }
        }

        /// <summary>
        /// Gets or sets the display name of the input parameter.
        /// </summary>
        /// <exception cref="ArgumentNullException">The specified value is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">The specified value is an empty string.</exception>
        public string DisplayName
        {
            // Display name stays null until it is set; null is passed to Build unchanged.
            [ApiVersion("3.1.0")]
            get
            {
                return this.displayName;
            }

            [ApiVersion("3.1.0")]
            set
            {
                // Null or empty is rejected, so once set, the display name cannot be cleared
                // through this setter.
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                this.displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the input parameter.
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
        /// Gets or sets a boolean indicating if the input parameter is optional.
        /// </summary>
        public bool IsOptional
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.optional;
            }

            [ApiVersion("3.1.0")]
            set
            {
                this.optional = value;
            }
        }

        /// <summary>
        /// Gets a collection that defines implementation specific information that can be useful in semantic evaluation or user interface contexts.
        /// Example is a key'value pair for a "mime type" which is a hint in distinguishing parameters that may differ only by content.
        /// </summary>
        public IDictionary<string, string> Settings
        {
            [ApiVersion("3.1.0")]
            get
            {
                // The live collection is returned; callers add, change or remove settings directly
                // through it.
                return this.settings; 
            }
        }

        /// <summary>
        /// Gets the list of permitted data types for this input parameter.
        /// </summary>
        public IList<DataType> AllowedDataTypes
        {
            [ApiVersion("3.1.0")]
            get
            {
                // The live list is returned; items added here or through AddAllowedDataType both
                // reach Build.
                return this.allowedDataTypes;
            }
        }

        /// <summary>
        /// Adds a data type to the list of permitted data types.
        /// </summary>
        /// <param name="dataType">The data type to add to the list of permitted data types for this input parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataType" /> is <see langword="null" />.</exception>
        [ApiVersion("3.1.0")]
        public void AddAllowedDataType(DataType dataType)
        {
            Robustness.ValidateArgumentNotNull("dataType", dataType);

            // Duplicates are not filtered here; adding the same data type twice stores it twice.
            this.allowedDataTypes.Add(dataType);
        }

        /// <summary>
        /// Builds a new instance of <see cref="InputParameter"/> based on the defined input parameter semantic.
        /// </summary>
        /// <returns>A new instance of<see cref="InputParameter"/></returns>
        /// <exception cref="InvalidOperationException">Required information is missing.</exception>
        [ApiVersion("3.1.0")]
        public InputParameter Build()
        {
            // The builder's own collections are handed to the constructor, and any check for
            // missing information happens there.
            return new InputParameter(this.name, this.displayName, this.parameterType,
                this.description, this.optional, this.settings, this.allowedDataTypes);
        }
    }
}
