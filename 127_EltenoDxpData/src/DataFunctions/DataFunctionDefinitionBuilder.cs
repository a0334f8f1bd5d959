using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Defines an object that that is used to create new data function definitions.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class DataFunctionDefinitionBuilder
    {
        /// <summary>
        /// The list of input parameters.
        /// </summary>
        private readonly ValidatingList<InputParameter> inputArguments;

        /// <summary>
        /// List of output results.
        /// </summary>
        private readonly ValidatingList<OutputParameter> outputResults;

        /// <summary>
        /// A dictionary of data function settings.
        /// </summary>
        private readonly ValidatingDictionary<string, string> settings;

        /// <summary>
        /// The library identifier of the function.
        /// </summary>
        private Guid libraryIdentifier;

        /// <summary>
        /// The name of the data function.
        /// </summary>
        private string functionName;

        /// <summary>
        /// The type of service that this data function represents.
        /// </summary>
        private TypeIdentifier serviceType;

        /// <summary>
        /// The description of the data function.
        /// </summary>
        private string description;

        /// <summary>
        /// The display name of the data function.
        /// </summary>
        private string displayName;

        /// <summary>
        /// A boolean that refers if the data function allows caching or not.
        /// </summary>
        private bool allowCaching;

        private DataFunctionCategory category;

        /// <summary>
        /// The file name of the custom icon.
        /// </summary>
        private string customIconName;

        /// <summary>
        /// The custom icon SVG image data.
        /// </summary>
        private byte[] customIcon;

        /// <summary>
        /// Gets or sets the TrustApproval.
        /// </summary>
        internal ScriptTrustApproval TrustApproval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the function was created programmatically.
        /// </summary>
        internal bool CreatedProgrammatically { get; set; }

        [ApiVersion("3.1.0")]
        public DataFunctionDefinitionBuilder(string functionName, TypeIdentifier serviceType)
        {
            Robustness.ValidateArgumentNotNull("functionName", functionName);
            Robustness.ValidateArgumentNotNull("serviceType", serviceType);

            this.functionName = functionName;
            this.serviceType = serviceType;

            // Collections, the empty description, display name equal to function name, caching on,
            // empty library identifier and Default category are the starting state that Build
            // relies on when nothing else is set.
            this.inputArguments = new ValidatingList<InputParameter>();
            this.outputResults = new ValidatingList<OutputParameter>();
            this.description = string.Empty;
            this.displayName = functionName;
            this.settings = new ValidatingDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            this.allowCaching = true;
            this.libraryIdentifier = Guid.Empty;
            CreatedProgrammatically = true;
            category = DataFunctionCategory.Default;
        }

        [ApiVersion("3.1.0")]
        public DataFunctionDefinitionBuilder(DataFunctionDefinition functionDefinition)
        {
            Robustness.ValidateArgumentNotNull("functionDefinition", functionDefinition);

            this.functionName = functionDefinition.FunctionName;
            this.serviceType = functionDefinition.ServiceType;
            // Input and output parameters, and the settings copied below, go into new collections,
            // so editing the builder's lists leaves the source definition's lists unchanged.
            this.inputArguments = new ValidatingList<InputParameter>(functionDefinition.InputParameters);
            this.outputResults = new ValidatingList<OutputParameter>(functionDefinition.OutputParameters);
            // Settings keys ignore case, so two source keys differing only in case would collide
            // in Add.
            this.settings = new ValidatingDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (KeyValuePair<string, string> pair in functionDefinition.Settings)
            {
                this.settings.Add(pair.Key, pair.Value);
            }

            this.description = functionDefinition.Description;
            this.displayName = functionDefinition.DisplayName;
            this.allowCaching = functionDefinition.AllowCaching;
            this.libraryIdentifier = functionDefinition.LibraryIdentifier;

            CreatedProgrammatically = ((IApprovedScriptTrustIdentity)functionDefinition).CreatedProgrammatically;

            category = functionDefinition.Category;
            customIconName = functionDefinition.CustomIconName;
            // The icon array is taken as it is from the definition, not copied as SetCustomIcon
            // does.
            customIcon = functionDefinition.CustomIcon;
        }

        /// <summary>
        /// Gets the input parameters for the defined data function.
        /// </summary>
        public IList<InputParameter> InputParameters
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.inputArguments;
            }
        }

        /// <summary>
        /// Gets the output parameters for the defined data function.
        /// </summary>
        public IList<OutputParameter> OutputParameters
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.outputResults;
            }
        }

        /// <summary>
        /// Gets or sets the function name of the defined data function.
        /// </summary>
        public string FunctionName
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.functionName;
            }

            [ApiVersion("3.1.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                this.functionName = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean that indicates if the data function allows caching or not.
        /// </summary>
        public bool AllowCaching
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.allowCaching;
            }

            [ApiVersion("3.1.0")]
            set
            {
                this.allowCaching = value;
            }
        }

        /// <summary>
        /// Gets or sets the service type of the defined data function.
        /// </summary>
        public TypeIdentifier ServiceType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.serviceType;
            }

            [ApiVersion("3.1.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                this.serviceType = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the defined data function.
        /// </summary>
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
                Robustness.ValidateArgumentNotNull("value", value);
                this.description = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name of the defined data function.
        /// </summary>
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
                Robustness.ValidateArgumentNotNull("value", value);
                this.displayName = value;
            }
        }

        /// <summary>
        /// Gets the service type settings used by the defined data function.
        /// </summary>
        public IDictionary<string, string> Settings
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.settings;
            }
        }

        /// <summary>
        /// Gets the library identifier of the data function.
        /// </summary>
        public Guid LibraryIdentifier
        {
            [ApiVersion("3.2.0")]
            get
            {
                return this.libraryIdentifier;
            }

            internal set
            {
                this.libraryIdentifier = value;
            }
        }

        /// <summary>
        /// Gets a boolean indicating if the builder has valid values.
        /// </summary>
        public bool IsValid
        {
            [ApiVersion("3.2.0")]
            get
            {
                // Build requires both names to be non-empty. Setters reject null but accept an
                // empty string, which makes the builder invalid without throwing.
                return (!string.IsNullOrEmpty(this.FunctionName) && !string.IsNullOrEmpty(this.DisplayName));
            }
        }

        /// <summary>
        /// Gets or sets the category of the data function.
        /// </summary>
        public DataFunctionCategory Category
        {
            [ApiVersion("12.1.0")]
            get
            {
                return category;
            }

            [ApiVersion("12.1.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                // The Custom category needs an icon, so it may only be set through SetCustomIcon.
                // Any other category discards a previously set icon.
                if (value == DataFunctionCategory.Custom)
                {
                    throw ExceptionHelper.Argument("Use SetCustomIcon instead of the Category setter.");
                }
                category = value;
                customIconName = null;
                customIcon = null;
            }
        }

        /// <summary>
        /// Gets the file name of the custom icon.
        /// </summary>
        internal string CustomIconName => this.customIconName;

        /// <summary>
        /// Gets the custom icon SVG image data.
        /// </summary>
        internal byte[] CustomIcon => this.customIcon;

        /// <summary>
        /// Sets the custom category and icon of the data function.
        /// </summary>
        /// <param name="name">Used to identify and name the icon.</param>
        /// <param name="svgData">SVG image data.</param>
        [ApiVersion("12.1.0")]
        public void SetCustomIcon(string name, byte[] svgData)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNull("svgData", svgData);
            category = DataFunctionCategory.Custom;
            customIconName = name;
            // The data is copied so later changes to the caller's array do not alter the icon.
            customIcon = svgData.ToArray();
        }

        /// <summary>
        /// Loads a custom category and icon from an svg file.
        /// </summary>
        /// <param name="fileName">SVG image file.</param>
        [ApiVersion("12.1.0")]
        public void LoadCustomIcon(string fileName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
            // Only the file name part is kept as the icon name. Reading failures from
            // File.ReadAllBytes propagate to the caller.
            SetCustomIcon(Path.GetFileName(fileName), File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Gets a value indicating if the data function can be used on an empty document, without any data table parameters. It must not have any non-optional input parameters, and at least one output parameter.
        /// </summary>
        internal bool CanBeUsedWithoutDocument => this.InputParameters.All(p => p.ParameterType == ParameterType.Value || p.IsOptional) && this.OutputParameters.Count > 0;

        /// <summary>
        /// Clears the library identifier.
        /// </summary>
        [ApiVersion("6.5.0")]
        public void ClearLibraryIdentifier()
        {
            this.libraryIdentifier = Guid.Empty;
        }

        /// <summary>
        /// Constructs and returns a data function definition from this builder, if valid.
        /// </summary>
        /// <returns>A data function definition object.</returns>
        [ApiVersion("3.1.0")]
        public DataFunctionDefinition Build()
        {
            if (!this.IsValid)
            {
                throw ExceptionHelper.InvalidOperation("The builder needs to be valid to be able to build.");
            }

            // An approval set explicitly takes priority over one derived from the settings.
            ScriptTrustApproval approval = this.TrustApproval ??
                DataFunctionDefinition.CreateScriptTrustApprovalFromSettings(this.settings);

            return new DataFunctionDefinition(
                this.functionName,
                this.serviceType,
                this.inputArguments,
                this.outputResults,
                this.description,
                this.displayName,
                this.settings,
                this.allowCaching,
                this.LibraryIdentifier,
                approval,
                category,
                customIconName,
                customIcon,
                CreatedProgrammatically);
        }
    }
}
