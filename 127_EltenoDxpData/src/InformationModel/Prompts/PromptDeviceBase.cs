using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
    /// <summary>
    /// A base class for all prompt devices. The plugins must inherit from this class (directly or
    /// indirectly).
    /// </summary>
    internal abstract class PromptDeviceBase
    {
        #region Values and accessors

        private Parameter definition;
        private IDataFormatter localizedFormatter;
        private IDataFormatter internalFormatter;
        private PromptModelBase promptModel;

        private bool initialized;

        private InformationModelElement element;

        //Prompt Settings
        private bool includeNullCondition;

        /// <summary>
        /// Creates a new prompt device.
        /// </summary>
        /// <param name="factory">the factory creating this plugin instance</param>
        internal PromptDeviceBase(PromptDeviceFactoryBase factory)
        {
            // The factory supplies DefaultMandatory when no prompt model or stored setting exists.
            this.factory = factory;
        }

        /// <summary>
        /// Override this to set the title for this prompt device.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Override this to set the prompt type for this prompt device.
        ///</summary>
        public abstract string PromptType { get; }

        /// <summary>
        /// True if the prompt is working with a filter definition or false if it is working with
        /// a parameter definition.
        /// </summary>
        public abstract bool IsFilterPrompt { get; }

        /// <summary>
        /// True if the prompt device is valid. It will only be if all properties are ok.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// "An event that will be raised when the prompt data has changed.
        /// </summary>
        public event EventHandler<DataChangedEventArgs> DataChanged;

        /// <summary>
        /// Fires the DataChanged event.
        /// </summary>
        public void SetDataChanged(bool refreshed)
        {
            // Uses the shared Refreshed or NotRefreshed instances rather than allocating new event
            // arguments.
            DataChangedEventArgs args = refreshed ? DataChangedEventArgs.Refreshed : DataChangedEventArgs.NotRefreshed;

            if (DataChanged != null)
            {
                DataChanged(this, args);
            }
        }

        //The plugin that created this instance
        private PromptDeviceFactoryBase factory;

        internal PromptDeviceFactoryBase Factory { get { return this.factory; } }

        /// <summary>
        /// The data type of the prompt device.
        /// </summary>
        public DataType DataType
        {
            get { return DataTypes.ToDataType(this.Definition.DataType); }
        }

        /// <summary>
        /// The definition of the Parameter or Filter.
        /// </summary>
        public virtual Parameter Definition
        {
            get { return this.definition; }
            [DoNotUseOutsideAssembly]
            internal set { this.definition = value; }
        }

        /// <summary>
        /// The referenced Information Model element.
        /// </summary>
        public InformationModelElement Element { get { return this.element; } }

        /// <summary>
        /// The title of the Parameter or Filter.
        /// </summary>
        public virtual string ParameterTitle
        {
            get
            {
                // With an element and a parameter id, the title reads, for example, "p1 (Sales)".
                // Without an element, only the parameter id is shown, which may be null.
                if (this.Element != null)
                {
                    if (this.Definition.ParameterId == null)
                    {
                        return this.Element.Name;
                    }
                    else
                    {
                        return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", this.Definition.ParameterId, this.Element.Name);
                    }
                }
                else
                {
                    return this.Definition.ParameterId;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if the filter should also include null (used by
        /// <see cref="Elteno.Dxp.Data.InformationModel.Prompts.SelectSingleFilterPromptDevice"/>,
        /// <see cref="Elteno.Dxp.Data.InformationModel.Prompts.MultiSelectFilterPromptDevice"/>
        /// and
        /// <see cref="Elteno.Dxp.Data.InformationModel.Prompts.MultiSelectParameterPromptDevice"/>).
        /// </summary>
        /// <remarks>
        /// This property is ignored for any prompt device that derives from
        /// <see cref="Elteno.Dxp.Data.InformationModel.Prompts.SelectFilterPromptDevice"/> if
        /// the <see cref="Elteno.Dxp.Data.InformationModel.Prompts.SelectFilterPromptDevice.IncludeNullEnabled"/>
        /// property is <code>false</code>.
        /// </remarks>
        public bool IncludeNullCondition
        {
            get { return this.includeNullCondition; }
            set
            {
                // Any change to this setting raises DataChanged with refreshed set to false, even
                // when the value is unchanged.
                this.includeNullCondition = value;
                this.SetDataChanged(false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the null condition should be selectable in the IDE.
        /// </summary>
        public virtual bool SupportsNullCondition
        {
            get { return this.IsFilterPrompt; }
        }

        /// <summary>
        /// <para>True if the prompt device is a valid filter. It has sets a value to filter on (if
        /// any values are selected and the filter not only contains nulls). If no values are
        /// selected or nulls not allowed to be filtered out the any value in data will result in
        /// a match.</para>
        ///
        /// <para>If the prompt is a parameter instead of a filter this property is the same as <see cref="PromptDeviceBase.IsValid">IsValid</see>.</para>
        /// </summary>
        public virtual bool IsValidFilter
        {
            get { return this.IsValid; }
        }

        /// <summary>
        /// The localized formatter for the data type of the prompt.
        /// </summary>
        public IDataFormatter LocalizedFormatter
        {
            get { return this.localizedFormatter; }
            [DoNotUseOutsideAssembly]
            internal set { this.localizedFormatter = value; }
        }

        /// <summary>
        /// The internal formatter for the data type of the prompt.
        /// </summary>
        public IDataFormatter InternalFormatter
        {
            get { return this.internalFormatter; }
            internal set { this.internalFormatter = value; }
        }

        /// <summary>
        /// The information about the referenced information link element
        /// </summary>
        public PromptModelBase PromptModel
        {
            get { return this.promptModel; }
            [DoNotUseOutsideAssembly]
            internal set { this.promptModel = value; }
        }

        #endregion

        /// <summary>
        /// <para>Refresh data in the prompt device. Ie. refill the list of values. It should try
        /// to rebuild the set of selected values to match the definition.</para>
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// <para>Returns the PromptDevice's current values as a IronPython Parameter. If the values at the same time
        /// would be corrupt or not complete the returned result must not be a valid parameter.</para>
        ///
        /// <para>If the client need for some reason need to hold on to a returned result and to be able compare it with
        /// different instances of parameters it must call Parameter.clone to create a local copy. </para>
        /// </summary>
        /// <returns>the current selected value as a Parameter object</returns>
        public virtual Parameter GetResult()
        {
            return this.Definition;
        }

        /// <summary>
        /// Converts a data type value to a localized string given the definition.
        /// </summary>
        /// <param name="value">a value of a type matching the prompt definition.</param>
        /// <returns>a localized string representation of the value.</returns>
        public string FormatValue(object value)
        {
            if (!this.DataType.Equals(DataType.String))
            {
                // For non-string types, a string value is returned as is, so parameter references
                // that are not real values still display.
                string svalue = value as string;
                if (svalue != null)
                {
                    return svalue;
                }
                // A null value for a time type is shown as the current time rather than passed to
                // the formatter.
                if (value == null && this.DataType.IsTime)
                {
                    value = DateTime.Now;
                }
            }
            return this.LocalizedFormatter.Format(value);
        }

        /// <summary>
        /// Converts a string to to a localized string given the definition. This method doesn't
        /// check if the string can be expressed by the definition's data type.
        /// </summary>
        /// <param name="stringValue">a localized string representing a value</param>
        /// <param name="value">the value the string represents</param>
        /// <returns></returns>
        public bool TryParseValue(string stringValue, out object value)
        {
            // A null string is rejected here without calling the formatter.
            if (stringValue == null)
            {
                value = null;
                return false;
            }
            // For non-string types, a named parameter reference is accepted verbatim instead of
            // being parsed as a value.
            if (!this.DataType.Equals(DataType.String) && Parameter.IsNamedClientOrServerParameterReference(stringValue))
            {
                value = stringValue;
                return true;
            }
            return this.LocalizedFormatter.TryParse(stringValue, out value);
        }

        /// <summary>
        /// Converts a string to to a localized value given the definition. This method doesn't
        /// check if the string can be expressed by the definition's data type.
        /// </summary>
        /// <param name="stringValue">a localized string representing a value</param>
        /// <returns>the value the string represents</returns>
        public object ParseValue(string stringValue)
        {
            // Unlike TryParseValue, there is no null check here, so a null string goes on to the
            // reference check and the formatter.
            if (!this.DataType.Equals(DataType.String) && Parameter.IsNamedClientOrServerParameterReference(stringValue))
            {
                return stringValue;
            }
            else
            {
                return this.LocalizedFormatter.Parse(stringValue);
            }
        }

        /// <summary>
        /// If the plugin defines any control properties this method must be override and initial
        /// the control(s).
        /// </summary>
        public virtual void Initialize(PromptModelBase promptModel, Parameter parameter)
        {
            // Initialization is one-shot, and a second call throws.
            if (this.IsInitialized)
            {
                throw new InvalidOperationException("The prompt device is already initialized.");
            }
            // The flag is set before the state is filled in, so a failure part-way still blocks
            // re-initialization.
            this.initialized = true;
            this.promptModel = promptModel;
            this.definition = parameter;
            if (promptModel != null)
            {
                // Without a prompt model, Element stays null. Mandatory and MaxSelections then
                // fall back to their defaults.
                this.element = promptModel.GetReferencedElement(this.definition.ElementId);
            }

            // The formatters follow the definition's data type and are ready before the derived
            // Initialize runs, so overrides can use them.
            this.localizedFormatter = DataTypes.GetLocalizedFormatter(this.definition.DataType);
            this.internalFormatter = DataTypes.GetInternalFormatter(this.definition.DataType);

            //Call the physical initialize
            this.Initialize();
        }

        /// <summary>
        /// Called by the base class when it is done initializing.
        /// </summary>
        protected abstract void Initialize();

        [DoNotUseOutsideAssembly]
        internal bool IsInitialized
        {
            get { return this.initialized; }
        }

        /// <summary>
        /// <para>Default = <see cref="PromptDeviceFactoryBase.DefaultMandatory">Factory.DefaultMandatory</see>.</para>
        /// <para>True if the filter or parameter should not have an empty value, false if it can
        /// have an empty value.</para>
        /// </summary>
        internal bool Mandatory
        {
            get
            {
                // Without a prompt model, the factory default applies.
                if (this.PromptModel == null)
                {
                    return factory.DefaultMandatory;
                }
                else
                {
                    // Reading this with a prompt model present requires Element to be non-null. A
                    // stored null setting falls back to the factory default.
                    bool? ans = this.promptModel.InformationLink.GetPromptSettingMandatory(this.Element.Id);
                    return ans != null ? ans.Value : factory.DefaultMandatory;
                }
            }
        }

        /// <summary>
        /// <para>Default = <code>0</code>.</para>
        /// <para>The maximum number of selection possible in the prompt device. 0 means no limit.</para>
        /// </summary>
        internal int MaxSelections
        {
            get
            {
                if (this.PromptModel == null)
                {
                    // Zero means no limit, so a device with no prompt model is unlimited.
                    return 0;
                }
                else
                {
                    return this.promptModel.InformationLink.GetPromptSettingMaxSelections(this.Element.Id);
                }
            }
        }

        #region DataChangedEventArgs

        /// <summary>
        /// The event arguments for the DataChanged event.
        /// </summary>
        public class DataChangedEventArgs : EventArgs
        {
            private bool refreshed;

            private DataChangedEventArgs(bool refreshed)
            {
                this.refreshed = refreshed;
            }

            /// <summary>
            /// True if the prompt has been refreshed.
            /// </summary>
            public bool IsRefreshed { get { return refreshed; } }

            /// <summary>
            /// Use when the data has been refreshed.
            /// </summary>
            public static DataChangedEventArgs Refreshed = new DataChangedEventArgs(true);

            /// <summary>
            /// Use when the data has not been refreshed.
            /// </summary>
            public static DataChangedEventArgs NotRefreshed = new DataChangedEventArgs(false);
        }

        #endregion
    }

    /// <summary>
    /// <para>Base class for prompt factories. The plugin must inherit from this class (directly or
    /// indirectly).</para>
    /// </summary>
    internal abstract class PromptDeviceFactoryBase
    {
        /// <summary>
        /// Physical properties
        /// </summary>
        /// <returns></returns>
        public abstract PromptDeviceBase NewPromptDevice();

        /// <summary>
        /// Checks if the prompt device created by the plugin supports the specified data type.
        /// </summary>
        /// <param name="dataType">the data type in question</param>
        /// <returns>
        /// <code>true</code> if the prompt device can prompt a parameter or filter of the given
        /// data type.
        /// </returns>
        public abstract bool SupportsDataType(string dataType);

        /// <summary>
        /// This value must correctly describe the prompt support of the prompt device the plugin
        /// will instantiate.
        /// </summary>
        public abstract string PromptType { get; }
        /// <summary>
        /// The title of the prompt device created by the plugin.
        /// </summary>
        public abstract string PromptTypeTitle { get; }
        /// <summary>
        /// Indicates if the prompt device created by the plugin is a filter prompt or a parameter
        /// prompt.
        /// <code>true</code> if the created prompt device if a filter prompt and
        /// <code>false</code> if it is a parameter prompt.
        /// </summary>
        public abstract bool IsFilterPrompt { get; }

        /// <summary>
        /// <para>True if the prompt supports the parameter or filter being mandatory. If not, the
        /// mandatory setting will be locked to the <see cref="PromptDeviceFactoryBase.DefaultMandatory"/> setting.</para>
        /// <para>Default = false.</para>
        /// </summary>
        public virtual bool SupportsMandatory
        {
            get { return false; }
        }

        /// <summary>
        /// <para>The default mandatory setting. Either imposed by the user interface or initialized
        /// for parameters and filters with no defined mandatory setting.
        /// Default = <code>false</code>.</para>
        /// </summary>
        public virtual bool DefaultMandatory
        {
            get { return false; }
        }

        /// <summary>
        /// True if the prompt supports the Max Selections setting.
        /// Default = <code>false</code>.
        /// </summary>
        public virtual bool SupportsMaxSelections
        {
            get { return false; }
        }
    }
}
