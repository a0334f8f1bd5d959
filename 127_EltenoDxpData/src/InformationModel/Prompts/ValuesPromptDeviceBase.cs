using System.Collections.Generic;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// Data model parameter prompt UI device base for the values prompt.
    /// </summary>
    internal abstract class ValuesPromptDeviceBase : PromptDeviceBase
    {
        /// <summary>
        /// List of current values and state.
        /// </summary>
        protected EditableValueList values;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValuesPromptDeviceBase"/> class.
        /// </summary>
        internal ValuesPromptDeviceBase(PromptDeviceFactoryBase factory)
              : base(factory)
        {
        }

        /// <summary>
        /// Gets the values in the Parameter.
        /// </summary>
        /// <value>The values.</value>
        public IList<DataValue> Values
        {
            get { return values; }
        }

        internal IList<object> GetValues()
        {
            return values.GetValues();
        }

        internal void SetValues(IList<object> values)
        {
            this.values.SetValues(values);
        }

        /// <summary>
        /// Returns the index of the first invalid entry, or -1 when the list is valid as a whole.
        /// </summary>
        public int InvalidIndex
        {
            get
            {
                // Find invalid values.
                if (values.IsValid)
                    return -1;

                // Reached only when the list reports itself invalid; -1 can still come back if no
                // single entry is marked invalid.
                for (int i = 0; i < values.Count; i++)
                {
                    if (!values[i].Valid)
                        return i;
                }
                return -1;
            }
        }

        public bool IsValidItem(int index)
        {
            // No range check is done here; the index must be within the current value count.
            return values[index].Valid;
        }
    }
}
