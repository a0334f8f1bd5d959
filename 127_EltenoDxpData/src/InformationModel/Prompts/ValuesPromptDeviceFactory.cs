using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// Represents a factory that creates Parameter prompt UI devices.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class ValuesPromptDeviceFactory : PromptDeviceFactoryBase
    {
        /// <summary>
        /// Creates a prompt UI device.
        /// </summary>
        public override PromptDeviceBase NewPromptDevice()
        {
            return new ValuesPromptDevice(this);
        }

        /// <inheritdoc />
        public override bool SupportsDataType(string dataType)
        {
            // Values prompt doesn't support large binary and clob types.
            if (dataType == "Blob" || dataType == "Clob")
                return false;

            return true;
        }

        /// <summary>
        /// Gets the prompt type.
        /// </summary>
        /// <returns>The Values prompt type, unique among all prompt device factories.</returns>
        public override string PromptType
        {
            get
            {
                // Shares the device's constant so the factory and the devices it creates always
                // report the same prompt type.
                return ValuesPromptDevice.PromptTypeString;
            }
        }

        /// <summary>
        /// Gets the localized prompt type title.
        /// </summary>
        /// <returns>The prompt type title.</returns>
        public override string PromptTypeTitle
        {
            get
            {
                return Properties.Resources.ValuesPrompt_DisplayName;
            }
        }

        /// <summary>
        /// Determines whether this prompt is a filter prompt.
        /// </summary>
        /// <value>True if this is a filter prompt.</value>
        public override bool IsFilterPrompt
        {
            get { return false; }
        }
    }
}
