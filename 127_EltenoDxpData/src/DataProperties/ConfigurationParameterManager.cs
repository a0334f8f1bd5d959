using System;
using System.IO;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using static Elteno.Dxp.Framework.Licenses.InformationModeler;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    ///   Represents a mutable collection of DataFunction parameters (System properties in the
    ///   ApplicationMode.Configuration sense).
    /// </summary>
    internal class ConfigurationParameterManager : ParameterManager
    {
        /// <summary>
        /// Configured values take priority over runtime values, which are the ones gathered by
        /// prompting.
        /// </summary>
        private readonly ConfigurationParameterCollection configurationParameters;
        private readonly ConfigurationParameterCollection runtimeParameters;
        private readonly PromptService promptService;
        private readonly LicenseManager licenseManager;

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref = "ConfigurationParameterManager" /> class.
        /// </summary>
        /// <param name = "promptService">The prompt service.</param>
        /// <param name = "licenseManager">The license manager.</param>
        internal ConfigurationParameterManager(PromptService promptService, LicenseManager licenseManager)
            : this(new ConfigurationParameterCollection(), promptService, licenseManager)
        {}

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref = "ConfigurationParameterManager" /> class.
        /// </summary>
        /// <param name = "configurationParameters">The configuration Parameters.</param>
        /// <param name="promptService">The prompt service.</param>
        /// <param name = "licenseManager">The license manager.</param>
        internal ConfigurationParameterManager(ConfigurationParameterCollection configurationParameters,
                                               PromptService promptService, LicenseManager licenseManager)
            : this(configurationParameters, new ConfigurationParameterCollection(), promptService, licenseManager)
        {}

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref = "ConfigurationParameterManager" /> class.
        /// </summary>
        /// <param name = "configurationParameters">The configuration Parameters.</param>
        /// <param name="runtimeParameters">The runtime parameters.</param>
        /// <param name="promptService">The prompt service.</param>
        /// <param name = "licenseManager">The license manager.</param>
        internal ConfigurationParameterManager(ConfigurationParameterCollection configurationParameters,
                                               ConfigurationParameterCollection runtimeParameters,
                                               PromptService promptService,
                                               LicenseManager licenseManager)
        {
            Robustness.ValidateArgumentNotNull("configurationParameters", configurationParameters);
            Robustness.ValidateArgumentNotNull("runtimeParameters", runtimeParameters);

            // Both collections are copied, so the caller's collections are never changed by this
            // manager.
            this.configurationParameters = new ConfigurationParameterCollection(configurationParameters);
            this.runtimeParameters = new ConfigurationParameterCollection(runtimeParameters);
            this.promptService = promptService;
            this.licenseManager = licenseManager;
        }

        /// <summary>
        ///   Attempts to get a parameter value from the manager.
        /// </summary>
        /// <typeparam name = "T">The parameter type.</typeparam>
        /// <param name = "parameterName">The parameter name.</param>
        /// <param name = "value">
        ///   Receives the parameter value if a such a value exists.
        /// </param>
        /// <returns>
        ///   <c>true</c> if a parameter value with the given name and of type T was found;
        ///   otherwise <c>false</c>.
        /// </returns>
        public override bool TryGetParameterValue<T>(string parameterName, out T value)
        {
            // A configured value that cannot convert to T does not block the lookup. The runtime
            // value is tried next.
            if (configurationParameters.TryGetParameterValue(parameterName, out value))
            {
                return true;
            }

            if (runtimeParameters.TryGetParameterValue(parameterName, out value))
            {
                return true;
            }

            value = default(T);
            return false;
        }

        internal object GetOrPromptForParameterValue(string parameterName, Type type)
        {
            // Checked first, so an unsupported type throws even when a value already exists.
            if (!ConfigurationParameterCollection.IsSupportedType(type))
            {
                throw new ArgumentException(Localization.FormatInvariant("Unsupported parameter type: {0}", type), "type");
            }

            object value;

            // A name that is configured but cannot be converted does not fall back to runtime
            // values or to a prompt. It goes on to the type error thrown below.
            if (configurationParameters.ContainsParameter(parameterName))
            {
                // Already configured

                if (configurationParameters.TryGetParameterValue(parameterName, type, out value))
                {
                    return value;
                }
            }
            else if (runtimeParameters.ContainsParameter(parameterName))
            {
                // Already prompted 

                if (runtimeParameters.TryGetParameterValue(parameterName, type, out value))
                {
                    return value;
                }
            }
            else
            {
                // Neither configured nor prompted for previously
                if (!IsPromptingAllowed())
                {
                    throw ExceptionHelper.InvalidOperation("No value was provided for parameter " + parameterName);
                }

                object v = GetParameterValueFromPrompt(parameterName, type);
                // SetValue accepts only a string or IList<string>. Any other value from the prompt
                // makes it throw, and nothing is recorded.
                runtimeParameters.SetValue(parameterName, v);

                if (runtimeParameters.TryGetParameterValue(parameterName, type, out value))
                {
                    return value;
                }
            }

            // Reached only when the stored value exists but cannot be converted to the requested
            // type.
            throw ExceptionHelper.InvalidOperation("The supplied value for parameter {0} has an unexpected type", parameterName);
        }

        internal void WriteAsConfigurationBlockAssignmentStatements(TextWriter textWriter)
        {
            configurationParameters.WriteAsConfigurationBlockAssignmentStatements(textWriter);
        }

        /// <summary>
        /// Gets a copy of the runtime parameters recorded during operation.
        /// </summary>
        /// <returns>A parameter collection with a copy of the runtime parameters.</returns>
        internal ConfigurationParameterCollection GetRuntimeParameters()
        {
            // Returned as a copy, so callers cannot change this manager's runtime parameters.
            return new ConfigurationParameterCollection(runtimeParameters);
        }

        /// <summary>
        /// Attempts to get a parameter value from the configured prompter service.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="type">The parameter type.</param>
        /// <returns>
        /// The parameter value.
        /// </returns>
        private object GetParameterValueFromPrompt(string parameterName, Type type)
        {
            ConfigurationParameterValuePromptModel promptModel =
                new ConfigurationParameterValuePromptModel(parameterName, type);

            // Only Cancel is treated as an abort. Any other result uses whatever ParameterValue
            // holds, which is null if the prompt never set it.
            if (promptService.Prompt(promptModel) == PromptResult.Cancel)
            {
                throw new PromptCanceledException(
                    Localization.FormatInvariant(Resources.ConfigurationParameterManager_PromptCanceledMessage, parameterName));
            }

            return promptModel.ParameterValue;
        }

        private bool IsPromptingAllowed()
        {
            // Prompting needs a prompt service that permits prompting and a license manager. With
            // either one missing, nothing is prompted, and callers get an error instead.
            if (promptService == null
                || !promptService.IsPromptingAllowed
                || licenseManager == null)
            {
                return false;
            }

            return licenseManager.IsEnabled(Functions.PromptForParameter);
        }
    }
}
