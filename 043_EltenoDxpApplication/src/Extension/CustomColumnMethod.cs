using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides a base implementation for column methods.
    /// </summary>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public abstract class CustomColumnMethod<T> : ColumnMethod<T>
    {
        private readonly string displayName;
        private readonly string description;
        private readonly string section;
        private readonly LicensedFunction requiredLicense;

        /// <summary>
        /// To be implemented by subclasses, the method should specify the types on the argument list.
        /// </summary>
        /// <param name="argumentTypes">Represents the data types of the arguments.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected abstract void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes);

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomColumnMethod{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method if known; otherwise null.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomColumnMethod(string name, string methodNamespace, DataType resultType, string displayName, string description, string section)
            : this(name, methodNamespace, resultType, displayName, description, section, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomColumnMethod{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method if known; otherwise null.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        /// <param name="requiredLicense">The target license required to enable this method. If NULL, the license <c>AlwaysEnabled</c> is used.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomColumnMethod(string name, string methodNamespace, DataType resultType, string displayName,
                                     string description, string section, LicensedFunction requiredLicense)
            : base(name, methodNamespace, resultType, true, null)
        {
            // Display name, description and section must each be non-empty; null or "" throws
            // before any field is set.
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            Robustness.ValidateArgumentNotNullOrEmptyString("description", description);
            Robustness.ValidateArgumentNotNullOrEmptyString("section", section);

            this.displayName = displayName;
            this.description = description;
            this.section = section;

            // A null license is replaced by AlwaysEnabled, so RequiredLicense never returns null.
            this.requiredLicense = requiredLicense == null ?
                                         License.Functions.AlwaysEnabled :
                                         requiredLicense;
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
            get
            {
                return requiredLicense;
            }
        }

        internal sealed override Framework.License.ILicensedFeature RequiredLicensedFeatureCore
        {
            get { return this.requiredLicense; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                // Rebuilt on every read, so SpecifyArgumentTypesCore must give the same result
                // each time for the name to stay stable.
                ArgumentTypeList argumentTypeList = new ArgumentTypeList();
                SpecifyArgumentTypesCore(argumentTypeList);

                // The operator name is prefix, method name, then "$" and each argument type name.
                // For example, "Rank" with a single String argument gives
                // "$CustomColumnMethod$Rank$String".
                StringBuilder sb = new StringBuilder("$CustomColumnMethod$");
                sb.Append(Name);
                foreach (DataType dt in argumentTypeList)
                {
                    sb.Append("$");
                    sb.Append(dt.Name);
                }
                return sb.ToString();
            }
        }

        internal override ImmutableList<CalculationType> GetCustomArgumentTypes()
        {
            ArgumentTypeList argumentTypeList = new ArgumentTypeList();
            SpecifyArgumentTypesCore(argumentTypeList);
            return CalculationType.Columns(argumentTypeList);
        }

        internal override IList<string> ColumnPropertiesUsed
        {
            get
            {
                // The subclass fills a fresh list and a copy of it is returned, so the list the
                // override was handed is not exposed.
                List<string> usedProperties = new List<string>();
                this.SpecifyColumnPropertiesUsedCore(usedProperties);
                return new List<string>(usedProperties);
            }            
        }

        /// <summary>
        /// Sets up a to list of properties that should be made available to the custom extension
        /// </summary>
        /// <param name="usedProperties">The argument list to add the properties to</param>
        [ApiVersion(ApiVersions.Version320)]
        protected virtual void SpecifyColumnPropertiesUsedCore(IList<string> usedProperties)
        {
            // Default set of column properties; an override that does not call the base leaves out
            // Formatter and Comparer.
            usedProperties.Add("Formatter");
            usedProperties.Add("Comparer");
        }
    }
}
