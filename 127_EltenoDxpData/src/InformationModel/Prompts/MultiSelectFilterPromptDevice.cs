using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// A prompt device asking the user to optionally select one or more values from a list. The
    /// prompt will be rendered as a list of check boxes. The selected values will be applied as a
    /// "Where In" filter.
    /// </summary>
    /// <seealso cref="MultiSelectFilterPromptDeviceFactory"/>
    internal class MultiSelectFilterPromptDevice : SelectFilterPromptDevice
    {
        internal const string PromptTypeString = "MultiSelectFilter";
        /// <summary>
        /// %Column% and %Values% are placeholders in the filter expression. These three texts are
        /// the only expressions this device produces.
        /// </summary>
        internal const string ExpressionValues = "%Column% in (%Values%)";
        internal const string ExpressionValuesIncludeNull = "%Column% in (%Values%) or %Column% is null";
        internal const string ExpressionIsNull = "%Column% is null";

        /// <summary>
        /// Creates a new MultiSelectFilterPromptDevice.
        /// </summary>
        /// <param name="factory">the factory creating this plugin instance</param>
        [DoNotUseOutsideAssembly]
        internal MultiSelectFilterPromptDevice(PromptDeviceFactoryBase factory) : base(factory)
        {
        }

        /// <summary>
        /// The title of the prompt device.
        /// </summary>
        public override string Title
        {
            get { return Resources.MultiSelectFilterPrompt_DisplayName; }
        }

        /// <summary>
        /// The prompt type of the prompt.
        /// </summary>
        public override string PromptType
        {
            get { return PromptTypeString; }
        }

        /// <summary>
        /// <para>Do any custom initialization</para>
        /// </summary>
        protected override void Initialize()
        {
            // Null matching is switched on when the stored expression is one of the two
            // null-including forms, compared without regard to case. SupportsExpression, by
            // contrast, requires an exact match.
            if (ExpressionValuesIncludeNull.Equals(Definition.Expression, System.StringComparison.OrdinalIgnoreCase)
                || ExpressionIsNull.Equals(Definition.Expression, System.StringComparison.OrdinalIgnoreCase))
            {
                IncludeNullCondition = true;
            }
            else
            {
                IncludeNullCondition = false;
            }
        }

        /// <summary>
        /// <para>Refresh data in the prompt device. Ie. refill the list of values. It should try
        /// to rebuild the set of selected values to match the definition.</para>
        /// </summary>
        public override void Refresh()
        {
            // Find the old set of selected values
            IList selectedValues = new List<object>();
            // Any current selection takes priority over the values saved in the definition, so a
            // refresh keeps what the user has picked.
            if (AllValues != null && this.Selection != null)
            {
                foreach (int index in this.Selection)
                {
                    selectedValues.Add(AllValues[index]);
                }
            }
            else if (Definition.Values != null)
            {
                Type representationType = DataTypes.ToDataType(Definition.DataType).RepresentationType;
                foreach (object value in Definition.Values)
                {
                    // The whole saved selection is dropped if any one value has the wrong runtime
                    // type, rather than keeping a partial set.
                    if (value.GetType() != representationType)
                    {
                        // Corrupt definition - it does not contain the correct data type
                        selectedValues = new List<object>();
                        break;
                    }
                    selectedValues.Add(value);
                }
            }

            // Apply the new set of values
            AllValues = PromptModel.LoadColumnValues(this);

            // Find the new set of selected values
            Selection = new IndexSet(AllValues.Count, false);
            // With no values loaded, there is nothing to select.
            if (Selection.Capacity > 0)
            {
                foreach (object value in selectedValues)
                {
                    // A previously selected value that is no longer in the list is dropped. If the
                    // same value appears more than once, IndexOf selects its first occurrence.
                    int idx = AllValues.IndexOf(value);
                    if (idx != -1)
                    {
                        this.Selection.AddIndex(idx);
                    }
                }
            }
            // Raised with refreshed set to true, so listeners can tell a reload apart from a
            // setting change.
            SetDataChanged(true);
        }

        /// <summary>
        /// <para>Returns the PromptDevice's current values as a IronPython Parameter. If the values at the same time
        /// would be corrupt or not complete the returned result must not be a valid parameter.</para>
        ///
        /// <para>If the client need for some reason need to hold on to a returned result and to be able compare it with
        /// different instances of parameters it must call Parameter.clone to create a local copy. </para>
        /// </summary>
        /// <returns>the current selected value as a Parameter object</returns>
        public override Parameter GetResult()
        {
            // The result is built on Definition, with Values and Expression overwritten from the
            // current selection.
            Parameter parameter = Definition;
            if (Selection.Count > 0)
            {
                parameter.Values = new object[Selection.Count];
                int i = 0;
                foreach (int index in Selection)
                {
                    parameter.Values[i] = AllValues[index];

                    if (this.DataType == DataType.String)
                    {
                        // String values are escaped before they go into the filter. Other data
                        // types are passed as their loaded values.
                        parameter.Values[i] = Parameter.EscapeStringValue(parameter.Values[i] as string);
                    }

                    i++;
                }

                // The "or is null" form is used only when values are selected and null matching is
                // on.
                if (IncludeNullCondition)
                {
                    parameter.Expression = ExpressionValuesIncludeNull;
                }
                else
                {
                    parameter.Expression = ExpressionValues;
                }
            }
            else
            {
                // With nothing selected, the filter matches only null values, whatever
                // IncludeNullCondition is set to.
                parameter.Values = null;
                parameter.Expression = ExpressionIsNull;
            }

            return parameter;
        }

        /// <summary>
        /// Checks if the given expression is a valid expression for this plugin.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>true if this plugin can handle this expression</returns>
        public static bool SupportsExpression(string expression)
        {
            // An exact, case-sensitive comparison against the three expressions this device
            // writes.
            return ExpressionValues == expression
                || ExpressionValuesIncludeNull == expression
                || ExpressionIsNull == expression;
        }
    }
}
