using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// Data model parameter prompt UI device for the values prompt.
    /// </summary>
    internal class ValuesPromptDevice : ValuesPromptDeviceBase
    {
        /// <summary>
        /// Value prompt type string.
        /// </summary>
        internal const string PromptTypeString = "Values";

        /// <summary>
        /// Initializes a new instance of the <see cref="ValuesPromptDevice"/> class.
        /// </summary>
        internal ValuesPromptDevice(PromptDeviceFactoryBase factory)
              : base(factory)
        {
        }

        /// <summary>
        /// Gets the localized display name.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.ValuesPrompt_DisplayName;
            }
        }

        /// <summary>
        /// Gets the type of the prompt.
        /// </summary>
        /// <value>The type of the prompt.</value>
        public override string PromptType
        {
            get
            {
                return PromptTypeString;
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

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
        {
            get
            {
                // Any invalid entry makes the whole prompt invalid, even when enough valid entries
                // remain.
                if (!values.IsValid)
                    return false;

                // A mandatory prompt, or one whose parameter is not nullable, needs at least one
                // valid value; otherwise an empty selection is accepted.
                if (Mandatory || !Definition.Nullable)
                {
                    if (values.ValidCount == 0)
                        return false;
                }

                // A MaxSelections of zero or less means no upper limit; for example, with
                // MaxSelections 3, four valid values make the prompt invalid.
                if (MaxSelections > 0 && values.ValidCount > MaxSelections)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        protected override void Initialize()
        {
            // The list is rebuilt on every Initialize, so values shown before are dropped and only
            // the definition's values are loaded back in.
            values = new EditableValueList(this);
            if (Definition.Values != null)
                values.SetValues(Definition.Values);
        }

        /// <summary>
        /// Refreshes the device.
        /// </summary>
        public override void Refresh()
        {            
        }
        
        /// <summary>
        /// Returns a <see cref="Parameter"/> object that represents the current state of the device.
        /// </summary>
        /// <returns>A <see cref="Parameter"/> object.</returns>
        public override Parameter GetResult()
        {
            // The definition object itself is changed and returned, not a copy, so callers holding
            // Definition see the new Values.
            Parameter p = Definition;
            if (IsValid && values.ValidCount > 0)
            {            
                p.Values = values.GetValues();
            }
            else
            {
                // An invalid or empty state is reported as null values rather than an empty list.
                p.Values = null;
            }
            
            return p;
        }

    }
}
