using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// This class is a plugin registry for prompt device factories. Prompt device factories can
    /// extend it by using the
    /// <see cref="Elteno.Dxp.Framework.ApplicationModel.ExtensionRegistry.RegisterExtensionType"/>
    /// method.
    /// </summary>
    internal class InformationModelPromptDeviceRegistry :
        ExtensionRegistry
    {
        /// <summary>
        /// The registered factories, kept in the order they were added.
        /// </summary>
        private readonly List<PromptDeviceFactoryBase> prompts = new List<PromptDeviceFactoryBase>();

        /// <summary>
        /// Register a new prompt device factory.
        /// </summary>
        /// <param name="promptDevice">the prompt device factory to register.</param>
        [DoNotUseOutsideAssembly]
        internal void Add(PromptDeviceFactoryBase promptDevice)
        {
            // Modification is checked against the registry's state before the factory is stored.
            this.ValidateModificationAllowed();
            this.prompts.Add(promptDevice);
        }

        /// <summary>
        /// The prompt devices that have been registered.
        /// </summary>
        internal IList<PromptDeviceFactoryBase> PromptDevices
        {
            get
            {
                this.ValidateReadingAllowed();
                // Returns a copy, so callers can change the returned list without affecting the
                // registered set.
                return new List<PromptDeviceFactoryBase>(this.prompts);
            }
        }
    }
}
