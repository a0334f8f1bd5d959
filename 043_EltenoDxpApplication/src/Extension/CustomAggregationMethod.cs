using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides a base implementation for aggregation methods.
    /// </summary>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public abstract class CustomAggregationMethod : AggregationMethod
    {
        /// <summary>
        /// Aggregations must give their result type up front; unlike row and column methods, it is
        /// checked for null here.
        /// </summary>
        private DataType resultType;
        private string displayName;
        private string description;
        private string section;
        private LicensedFunction requiredLicense;

        /// <summary>
        /// To be implemented by subclasses, the method should specify the types on the argument list.
        /// </summary>
        /// <param name="argumentTypes">Represents the data types of the arguments.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected abstract void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes);

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomAggregationMethod"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method, if known.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomAggregationMethod(string name, string methodNamespace, DataType resultType, string displayName, string description, string section)
            : this(name, methodNamespace, resultType, displayName, description, section, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomAggregationMethod"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method, if known.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        /// <param name="requiredLicense">The target license required to enable this method. If NULL, the license <c>AlwaysEnabled</c> is used.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomAggregationMethod(string name, string methodNamespace, DataType resultType, string displayName,
                                          string description, string section, LicensedFunction requiredLicense)
            : base(name, methodNamespace, true, null)
        {
            // A null result type throws; the other text arguments must be non-empty.
            Robustness.ValidateArgumentNotNull("resultType", resultType);
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            Robustness.ValidateArgumentNotNullOrEmptyString("description", description);
            Robustness.ValidateArgumentNotNullOrEmptyString("section", section);

            this.resultType = resultType;
            this.displayName = displayName;
            this.description = description;
            this.section = section;

            // A null license is replaced by AlwaysEnabled, so RequiredLicense never returns null.
            this.requiredLicense = requiredLicense == null ?
                                         License.Functions.AlwaysEnabled :
                                         requiredLicense;
        }


        internal sealed override DataType ResultType
        {
            get { return resultType; }
        }


        /// <summary>
        /// The name of the method that should be presented in text.
        /// It can be the method name or a shortblob phrase.
        /// </summary>
        public sealed override string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        /// <summary>
        /// The description of the method.
        /// </summary>
        public sealed override string Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// The section this method should be in in the user interface.
        /// </summary>
        public sealed override string Section
        {
            get
            {
                return section;
            }
        }

        /// <summary>
        /// Gets the target license required to enable this class.
        /// If NULL is specified, the license AlwaysEnabled is used.
        /// </summary>
        public sealed override LicensedFunction RequiredLicense
        {
            get { return requiredLicense; }
        }

        internal sealed override Framework.License.ILicensedFeature RequiredLicensedFeatureCore
        {
            get { return this.requiredLicense; }
        }
        
        /// <summary>
        /// True when the aggregation method is an abstraction, i.e. the aggregation should be interpreted in a root context rather than in a child context.
        /// </summary>
        public sealed override bool Abstraction
        {
            // Sealed as true: every custom aggregation is read in the root context, and subclasses
            // cannot change that.
            get { return true; }
        }

        internal override System.Collections.Generic.IList<string> ColumnPropertiesUsed
        {
            get
            {
                // Filled by the overridable hook, then copied, so callers get a list separate from
                // the one the override saw.
                System.Collections.Generic.List<string> usedProperties = new System.Collections.Generic.List<string>();
                this.SpecifyColumnPropertiesUsedCore(usedProperties);
                return new System.Collections.Generic.List<string>(usedProperties);
            }
        }

        /// <summary>
        /// Builds a new list from SpecifyArgumentTypesCore on each call, the same source as
        /// QueryOperatorName.
        /// </summary>
        internal override ImmutableList<CalculationType> GetCustomArgumentTypes()
        {
            ArgumentTypeList argumentTypeList = new ArgumentTypeList();
            SpecifyArgumentTypesCore(argumentTypeList);
            return CalculationType.Columns(argumentTypeList);
        }

        internal override string QueryOperatorName
        {
            get
            {
                ArgumentTypeList argumentTypeList = new ArgumentTypeList();
                SpecifyArgumentTypesCore(argumentTypeList);

                // Same scheme as the row and column methods, with its own prefix so names cannot
                // clash across kinds. For example, "Median" with a Real argument gives
                // "$CustomAggregationMethod$Median$Real".
                System.Text.StringBuilder sb = new System.Text.StringBuilder("$CustomAggregationMethod$");
                sb.Append(Name);
                foreach (DataType dt in argumentTypeList)
                {
                    sb.Append("$");
                    sb.Append(dt.Name);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Sets up a to list of properties that should be made available to the custom extension
        /// </summary>
        /// <param name="usedProperties">The argument list to add the properties to</param>
        [ApiVersion(ApiVersions.Version320)]
        protected virtual void SpecifyColumnPropertiesUsedCore(System.Collections.Generic.IList<string> usedProperties)
        {
            // Default property set; overrides that replace it without calling the base lose
            // Formatter and Comparer.
            usedProperties.Add("Formatter");
            usedProperties.Add("Comparer");
        }
    }
}
