using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides a base implementation for row methods.
    /// </summary>
    /// <typeparam name="T">The type of the non-null value that is passed (unboxed) when the row method is evaluated.
    /// If this is not the case, EvaluateAsNonNull will throw an InvalidCastException.</typeparam>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public abstract class CustomRowMethod<T> : RowMethod<T>
    {
        /// <summary>
        /// Fields are set only in the constructor; they are not marked readonly but are never
        /// reassigned.
        /// </summary>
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
        /// Initializes a new instance of the <see cref="CustomRowMethod{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method, if known.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomRowMethod(string name, string methodNamespace, DataType resultType, string displayName, string description, string section)
            : this(name, methodNamespace, resultType, displayName, description, section, null)
        {

        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomRowMethod{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method, if known.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        /// <param name="requiredLicense">The target license required to enable this method. If NULL, the license <c>AlwaysEnabled</c> is used.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomRowMethod(string name, string methodNamespace, DataType resultType, string displayName, string description, string section, LicensedFunction requiredLicense)
            : this(name, methodNamespace, resultType, displayName, description, section, requiredLicense, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomRowMethod{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodNamespace">The namespace of the method. This must be unique.</param>
        /// <param name="resultType">The return type of the method, if known.</param>
        /// <param name="displayName">The display name of the method that the user will see.</param>
        /// <param name="description">A description of this method that can be displayed in dialogs.</param>
        /// <param name="section">The section this method should be in in the user interface.</param>
        /// <param name="requiredLicense">The target license required to enable this method. If NULL, the license <c>AlwaysEnabled</c> is used.</param>
        /// <param name="propagateEmptyValues">Indicates if the exalt engine should handle input and output null values.</param>
        [ApiVersion(ApiVersions.Version1010)]
        protected CustomRowMethod(string name, string methodNamespace, DataType resultType, string displayName,
                                  string description, string section, LicensedFunction requiredLicense, bool propagateEmptyValues)
            : base(name, methodNamespace, resultType, GetMethodProperties(propagateEmptyValues), null)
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
        /// Every custom method has its namespace validated; RemoveNullValues is added only on request, so null handling
        /// is left to the engine when the flag is set.
        /// </summary>
        private static MethodProperties GetMethodProperties(bool propagateEmptyValues)
        {
            MethodProperties properties = MethodProperties.ValidateNotEltenoNamespace;
            if (propagateEmptyValues) properties |= MethodProperties.RemoveNullValues;
            return properties;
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
        
        internal override string QueryOperatorName
        {
            get
            {
                // SpecifyArgumentTypesCore is called again on every read, so it must give the same
                // types each time or the operator name will change.
                ArgumentTypeList argumentTypeList = new ArgumentTypeList();
                SpecifyArgumentTypesCore(argumentTypeList);

                // Gives the operator name used in queries: prefix, method name, then each argument
                // type name after a "$". For example, name "Add" with types Integer and Real gives
                // "$CustomRowMethod$Add$Integer$Real".
                System.Text.StringBuilder sb = new System.Text.StringBuilder("$CustomRowMethod$");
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
        /// Builds a new list on each call from the same override that feeds QueryOperatorName, so
        /// the two stay consistent.
        /// </summary>
        internal override ImmutableList<CalculationType> GetCustomArgumentTypes()
        {
            ArgumentTypeList argumentTypeList = new ArgumentTypeList();
            SpecifyArgumentTypesCore(argumentTypeList);
            return CalculationType.Columns(argumentTypeList);
        }
    }
}
