using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// The factory plugin for the <see cref="MultiSelectFilterPromptDevice"/> prompt device
    /// plugin.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MultiSelectFilterPromptDeviceFactory : PromptDeviceFactoryBase
    {
        /// <summary>
        /// Creates a new
        /// <see cref="Elteno.Dxp.Data.InformationModel.Prompts.MultiSelectFilterPromptDevice"/>
        /// instance.
        /// </summary>
        /// <returns>a new
        /// <see cref="Elteno.Dxp.Data.InformationModel.Prompts.MultiSelectFilterPromptDevice"/>
        /// instance</returns>
        public override PromptDeviceBase NewPromptDevice()
        {
            // Each call creates a fresh device bound to this factory.
            return new MultiSelectFilterPromptDevice(this);
        }

        /// <summary>
        /// Checks if this factory can handle the given data type.
        /// </summary>
        /// <param name="dataType">the data type</param>
        /// <returns>
        /// <code>true</code> if the plugin can handle the data type, <code>false</code> otherwise
        /// </returns>
        public override bool SupportsDataType(string dataType)
        {
            // Large object types are the only ones rejected. Every other data type string,
            // including an unknown one, is accepted.
            if (dataType == DataTypes.Blob || dataType == DataTypes.Clob)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The prompt type of the prompt device.
        /// </summary>
        public override string PromptType
        {
            get { return MultiSelectFilterPromptDevice.PromptTypeString; }
        }

        /// <summary>
        /// The localized prompt type of the prompt device.
        /// </summary>
        public override string PromptTypeTitle
        {
            get { return Resources.MultiSelectFilterPrompt_DisplayName; }
        }

        /// <summary>
        /// True if the prompt device is a filter prompt, false if it is a parameter prompt.
        /// </summary>
        public override bool IsFilterPrompt
        {
            // Marks the device as working on a filter definition, which also makes
            // SupportsNullCondition true by default.
            get { return true; }
        }

        /// <summary>
        /// True if the prompt supports the parameter or filter being mandatory. If not, the
        /// mandatory setting will be locked to the DefaultMandatory setting.
        /// </summary>
        public override bool SupportsMandatory
        {
            get { return true; }
        }

        /// <summary>
        /// True if the prompt supports the Max Selections setting.
        /// </summary>
        public override bool SupportsMaxSelections
        {
            get { return true; }
        }

        /// <summary>
        /// The default mandatory setting. Either imposed by the user interface or initialized for
        /// parameters and filters with no defined mandatory setting.
        /// </summary>
        public override bool DefaultMandatory
        {
            // When the information link has no mandatory setting for the element, the filter is
            // treated as mandatory.
            get { return true; }
        }
    }
}
