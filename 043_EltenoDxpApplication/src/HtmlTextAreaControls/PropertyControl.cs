using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A text area control that displays and modifies a data property.
	/// </summary>
	[Serializable, PersistenceVersion(6, 0)]
	internal sealed class PropertyControl : HtmlTextAreaControl
	{
		private readonly UndoableCrossReferenceProperty<ManagedDataProperty> dataProperty;
		private readonly UndoableProperty<ImmutableDataFormatter> formatter;
		private readonly UndoableProperty<InputError> inputError;
		private readonly UndoableProperty<RenderType> renderType;
		private readonly UndoableProperty<ValueProvider> valueProvider;

		/// <summary>
		/// Initializes an instance of the <see cref="PropertyControl"/> class.
		/// </summary>
		public PropertyControl()
		{
			CreateProperty(PropertyNames.RenderType, out renderType, RenderType.None);
			CreateProperty(PropertyNames.DataPropertyReference, out dataProperty, (ManagedDataProperty)null);
			CreateProperty(PropertyNames.Formatter, out formatter, (ImmutableDataFormatter)null);
			CreateProperty(PropertyNames.ValueProvider, out valueProvider, (ValueProvider)null);
			CreateProperty(PropertyNames.InputError, out inputError, Application.HtmlTextAreaControls.InputError.NoError);
		}

		/// <summary>
		/// Initializes an instance of the <see cref="PropertyControl"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public PropertyControl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.RenderType, out renderType);
			DeserializeProperty(info, context, PropertyNames.DataPropertyReference, out dataProperty);
			DeserializeProperty(info, context, PropertyNames.Formatter, out formatter);
			DeserializeProperty(info, context, PropertyNames.ValueProvider, out valueProvider);
			DeserializeProperty(info, context, PropertyNames.InputError, out inputError);
		}

		#region Public Instance Methods

		/// <summary>
		/// Indicates if the control supports mutable font, color, width, height, or no mutable properties at all.
		/// </summary>
		public override HtmlTextAreaControl.CapabilitesFlags Capabilites
		{
			get
			{
				HtmlTextAreaControl.CapabilitesFlags capabilites = HtmlTextAreaControl.CapabilitesFlags.None;

				switch (RenderType)
				{
					case RenderType.Label:
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableFont;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableColor;

						break;
					case RenderType.TextBox:
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableFont;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableColor;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableWidth;

						break;
					case RenderType.DropDown:
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableFont;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableColor;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableWidth;

						break;
					case RenderType.MultiLineTextBox:
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableFont;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableColor;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableWidth;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableHeight;

						break;
					case RenderType.ListBox:
					case RenderType.MultiSelectListBox:
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableFont;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableColor;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableWidth;
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableHeight;

						break;
					case RenderType.Slider:
						capabilites |= HtmlTextAreaControl.CapabilitesFlags.MutableWidth;

						break;
				}

				return capabilites;
			}
		}

		/// <summary>
		/// Gets the property that will be modified when the control writes text written by the user.
		/// </summary>
		public ManagedDataProperty DataProperty
		{
			get { return dataProperty.Value; }
			set { dataProperty.Value = value; }
		}

		/// <summary>
		/// Gets or sets the input error that originated from the text entered in the control.
		/// </summary>
		public InputError InputError
		{
			get { return inputError.Value; }
			set { inputError.Value = value; }
		}

		/// <summary>
		/// Gets the value indicating if the configuration of the control is valid.
		/// </summary>
		public bool IsValidConfiguration
		{
			get
			{
				if (ValueProvider != null && !ValueProvider.IsValid)
				{
					return false;
				}

				// Requires a data property whose type the current render type accepts; a provider
				// that exists but is invalid fails first.
				return DataProperty != null && SupportsDataType(DataProperty.Metadata.DataType);
			}
		}

		/// <summary>
		/// Gets the maximum allowed size of the control.
		/// </summary>
		public override Size MaxSize
		{
			get
			{
				// Setting maximum size of an HTML SPAN is bad. The content wont scale but the span wont resize.
				if (RenderType == RenderType.Slider)
				{
					// Sliders have a fixed height: the maximum height equals the minimum height,
					// and only the width can grow.
					return new Size(base.MaxSize.Width, MinSize.Height);
				}

				return base.MaxSize;
			}
		}

		/// <summary>
		/// Gets the minimum allowed size of the control.
		/// </summary>
		public override Size MinSize
		{
			get
			{
				// Setting minimum size of an HTML SPAN is bad. The content wont scale but the span wont resize.
				if (RenderType == RenderType.Slider)
				{
					// Minimum width 100 and height 45 for a slider.
					return new Size(100, 45);
				}

				return base.MinSize;
			}
		}

		/// <summary>
		/// Gets the type of HTML control used to render the property control.
		/// </summary>
		public RenderType RenderType
		{
			get { return renderType.Value; }
			set { renderType.Value = value; }
		}

		/// <summary>
		/// Gets a bool indicating if the control supports multiselection.
		/// </summary>
		public bool SupportsMultiSelect
		{
			// CheckBox counts as multi-select even though it has no modify or render path in this
			// class.
			get { return RenderType == RenderType.MultiSelectListBox || RenderType == RenderType.CheckBox; }
		}

		/// <summary>
		/// Gets or sets the value provider that will be used to render the control.
		/// </summary>
		public ValueProvider ValueProvider
		{
			get { return valueProvider.Value; }
			set { valueProvider.Value = value; }
		}
		#endregion

		#region HtmlTextAreaControl members

		/// <summary>
		/// Gets the HTML position for edit mode.
		/// </summary>
		public override string GetEditModeText()
		{
			if (DataProperty != null)
			{
				// The property name and render type are HTML-encoded because they are inserted
				// into markup.
				return Localization.Format("{0}<br/>{1}", HttpUtility.HtmlEncode(DataProperty.Metadata.Name), HttpUtility.HtmlEncode(RenderType.ToString()));
			}

			return base.GetEditModeText();
		}

		/// <summary>
		/// Gets the <see cref="IDataFormatter"/> to use when generating input arguments for <see cref="Modify(object)"/>.
		/// </summary>
		public IDataFormatter GetFormatter()
		{
			if (formatter.Value != null)
			{
				return formatter.Value.GetReadOnlyFormatter();
			}

			// Throws if DataProperty is null, since the default formatter depends on its data
			// type.
			return PropertiesFormatterFactory.CreateFormatter(DataProperty.Metadata.DataType);
		}

		/// <summary>
		/// Initializes the HTML control.
		/// </summary>
		/// <param name="scriptBuilder">The script to initialize the HTML control.</param>
		/// <param name="context">The HTML render context.</param>
		public override void Initialize(StringBuilder scriptBuilder, HtmlRenderContext context)
		{
			base.Initialize(scriptBuilder, context);

			if (IsValidConfiguration)
			{
				switch (RenderType)
				{
					case RenderType.Label:
						scriptBuilder.Append(HtmlControlRenderer.GetLabelScript(this, context.ImageUrlGenerator));
						break;
					case RenderType.TextBox:
					case RenderType.MultiLineTextBox:
						scriptBuilder.Append(HtmlControlRenderer.GetTextBoxScript(this));
						break;
					case RenderType.DropDown:
						scriptBuilder.Append(HtmlControlRenderer.GetDropDownScript(this, context));
						break;
					case RenderType.ListBox:
					case RenderType.MultiSelectListBox:
						scriptBuilder.Append(HtmlControlRenderer.GetListBoxInitializeScript(this, context.RenderPurpose));
						break;
					case RenderType.Slider:
						scriptBuilder.Append(HtmlControlRenderer.GetSliderScript(this));
						break;
				}
			}
		}

		/// <summary>
		/// Sets the <see cref="DataFormatterBase"/> to use when generating input arguments for <see cref="Modify(object)"/>. 
		/// Default is null.
		/// </summary>
		public void SetFormatter(DataFormatterBase dataFormatter)
		{
			formatter.Value = new ImmutableDataFormatter(dataFormatter);
		}

		/// <summary>
		/// Checks if the control supports the data type.
		/// </summary>
		/// <param name="dataType">The data type to check.</param>
		/// <returns>True if the <see cref="PropertyControl"/> does support the data type. Otherwise false.</returns>
		public bool SupportsDataType(DataType dataType)
		{
			switch (RenderType)
			{
				case RenderType.Label:
					return true;
				case RenderType.TextBox:
					return dataType != DataType.Binary; // DataType binary cannot be edited in a textbox.
				case RenderType.MultiLineTextBox:
					return dataType == DataType.String;
				default:
					if (ValueProvider != null)
					{
						return ValueProvider.SupportsDataType(dataType);
					}
					// Other render types need a value provider to decide; without one the check
					// cannot answer and throws.
					throw ExceptionHelper.InvalidOperation("Cannot determine if data type '{0}' is supported.", dataType.Name);
			}
		}

		/// <summary>
		/// Updates the HTML control.
		/// </summary>
		/// <param name="scriptBuilder">The script to update the HTML control.</param>
		/// <param name="urlGenerator">Generates urls for HTML controls. This includes images, CSS and script file.</param>
		/// <param name="clientGeneration"> The generation of the HTML page (at the client-side). </param>
		public override void Update(StringBuilder scriptBuilder, UrlGenerator urlGenerator, int clientGeneration)
		{
			base.Update(scriptBuilder, urlGenerator, clientGeneration);

			if (IsValidConfiguration)
			{
				switch (RenderType)
				{
					case RenderType.Label:
						scriptBuilder.Append(HtmlControlRenderer.GetLabelScript(this, urlGenerator));
						break;
					case RenderType.TextBox:
					case RenderType.MultiLineTextBox:
						scriptBuilder.Append(HtmlControlRenderer.GetTextBoxUpdateScript(this));
						break;
					case RenderType.Slider:
						scriptBuilder.Append(HtmlControlRenderer.GetSliderScript(this));
						break;
					case RenderType.DropDown:
						scriptBuilder.Append(HtmlControlRenderer.GetDropDownUpdateScript(this));
						break;
					case RenderType.ListBox:
					case RenderType.MultiSelectListBox:
						scriptBuilder.Append(HtmlControlRenderer.GetListBoxUpdateScript(this, clientGeneration));
						break;
				}
			}
		}
		#endregion

		#region Internal Instance Methods

		[DoNotUseOutsideAssembly]
		internal string GetImageFileName()
		{
			if (DataProperty != null && DataProperty.Metadata.DataType == DataType.Binary)
			{
				BinaryLargeObject blob = DataProperty.Value as BinaryLargeObject;

				if (blob != null)
				{
					// The name comes from the content hash, so identical images share a name and
					// changed content gets a new one.
					return blob.HashValue.AsHexString() + ".png";
				}
			}
			return null;
		}

		#endregion

		#region DocumentNode Members

		/// <summary>
		/// Declares all the <see cref="InternalEventHandler"/>s and <see cref="Executor"/>s on the <paramref name="eventManager"/>.
		/// </summary>
		/// <param name="eventManager">The <see cref="InternalEventManager"/> to declare <see cref="InternalEventHandler"/>s and <see cref="Executor"/>s on.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			Trigger dataPropertyTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.DataPropertyReference);

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, DataPropertyChanged,
				dataPropertyTrigger);

			// Runs whenever RenderType changes so a control never renders without the value
			// provider its type needs.
			eventManager.AddInvariantKeeper(EnsureValueProviderInvariantHolds,
				PropertyNames.ValueProviderInvariant,
				Trigger.CreatePropertyTrigger(this, PropertyNames.RenderType));
		}

		/// <summary>
		/// Gets an byte array representing a specific image using the <paramref name="key"/>.
		/// </summary>
		/// <param name="key">The key which determine the image.</param>
		/// <returns>An byte array representing the image.</returns>
		protected override byte[] GetImageBytesCore(string key)
		{
			// The key must match the current blob's hash-based file name; otherwise null is
			// returned, so stale image keys fetch nothing.
			return GetImageFileName() == key ? ((BinaryLargeObject)DataProperty.Value).GetBytes() : null;
		}

		/// <summary>
		/// Gets the complete initialization that will be executed when any of the triggers within the composite trigger are triggered.
		/// </summary>
		protected override Trigger GetInitializationTriggerCore()
		{
			Trigger renderTypeTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.RenderType);
			// Reinitializes when the provider is replaced or its value list changes, since the
			// rendered options come from it.
			Trigger valueProvideTrigger = Trigger.CreateMutablePropertyTrigger<ValueProvider>(this, PropertyNames.ValueProvider, provider => provider.ValuesTrigger);
			Trigger dataPropertyTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.DataPropertyReference);

			return Trigger.CreateCompositeTrigger(base.GetInitializationTriggerCore(), renderTypeTrigger, valueProvideTrigger, dataPropertyTrigger);
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data. </param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Written in the same order the deserializing constructor reads them back.
			SerializeProperty(info, context, renderType);
			SerializeProperty(info, context, dataProperty);
			SerializeProperty(info, context, formatter);
			SerializeProperty(info, context, valueProvider);
			SerializeProperty(info, context, inputError);
		}

		/// <summary>
		/// Gets the trigger that should cause an update of the control.
		/// </summary>
		protected override Trigger GetUpdateTriggerCore()
		{
			Trigger inputErrorTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.InputError);
			// Updates follow changes to the referenced property's value, not only replacement of
			// the reference.
			Trigger dataPropertyTrigger = Trigger.CreateMutablePropertyTrigger<ManagedDataProperty>(
				this,
				PropertyNames.DataPropertyReference,
				ManagedDataProperty.PropertyNames.Value);

			return Trigger.CreateCompositeTrigger(
				base.GetUpdateTriggerCore(), 
				dataPropertyTrigger,
				inputErrorTrigger);
		}

		/// <summary>
		/// Modifies the data property according to the text the user entered in the HTML control.
		/// </summary>
		protected override void ModifyCore(object value)
		{
			// A null value is treated as empty text, which the formatter then parses or rejects.
			string inputText = value == null ? string.Empty : value.ToString();

			if (this.DataProperty == null)
			{
				return;
			}

			switch (RenderType)
			{
				case RenderType.TextBox:
				case RenderType.MultiLineTextBox:
					object parsedValue;
					if (GetFormatter().TryParse(inputText, out parsedValue))
					{
						this.DataProperty.Value = parsedValue;
						this.InputError = Application.HtmlTextAreaControls.InputError.NoError;
					}
					else
					{
						DataType dataType = this.DataProperty.Metadata.DataType;
						// The rejected text is kept with the error so it can be shown back to the
						// user.
						this.InputError = new InputError(inputText, dataType.GetParseErrorMessage());
					}

					// Runs on both success and failure so the control is redrawn, which restores
					// the stored value in the box after a rejected entry.
					SetPropertyValueAndForceEvents(this.DataProperty.Value);
					break;
				case RenderType.ListBox:
				case RenderType.DropDown:
				case RenderType.MultiSelectListBox:
				case RenderType.Slider:

					// Stays null when the text starts with a brace or fails to parse; only the
					// multi-select list box rebuilds it, so other render types reaching line 550
					// with null input depend on the client sending index arguments.
					List<int> inputArguments = null;
					try
					{
						// Check for other supported types sent from client.
						if (!inputText.StartsWith("{", StringComparison.Ordinal))
						{
							inputArguments = HtmlControlRenderer.ParseInputArguments(inputText);
						}
					}
					catch (FormatException)
					{
					}

					if (RenderType == RenderType.MultiSelectListBox && inputArguments == null)
					{
						// More advanced multi select ListBoxes uses a more object oriented approach when sending back selections to the property control
						int currentIndex = ValueProvider.IncludeNoneAlternative ? 1 : 0;
						IEnumerable<NameValuePair> values = ValueProvider.Values;
						// One value may appear at several indexes, so each value maps to every
						// index it occupies and all of them count as selected.
						Dictionary<object, List<int>> valueToIndexListMap = new Dictionary<object, List<int>>();
						foreach (NameValuePair pair in values)
						{
							List<int> currentIndexList;
							if (!valueToIndexListMap.TryGetValue(pair.Value, out currentIndexList))
							{
								currentIndexList = new List<int>();
								valueToIndexListMap.Add(pair.Value, currentIndexList);
							}
							currentIndexList.Add(currentIndex++);
						}

						// The rebuilt selection starts from the indexes of the values currently
						// stored, then applies the pending client operations on top.
						inputArguments = new List<int>();

						IEnumerable enumerable = DataProperty.Value as IEnumerable;
						if (enumerable != null)
						{
							foreach (object oldSelection in enumerable)
							{
								List<int> oldSelectedIndexes;
								if (valueToIndexListMap.TryGetValue(oldSelection, out oldSelectedIndexes))
								{
									inputArguments.AddRange(oldSelectedIndexes);
								}
							}
						}

						// Reached only when the text starts with a brace or could not be parsed as
						// index arguments; the raw value is read as JSON.
						JsonBundle root = JsonBundle.Deserialize((string)value);
						JsonBundle[] listBoxSelections = root.GetBundles("pendingSelects");
						foreach (JsonBundle listBoxSelection in listBoxSelections)
						{
							string operation = listBoxSelection.GetString("operation", null);
							// Only indexes that map to an available value can be selected.
							int low = Math.Max(listBoxSelection.GetInt("low", 0), 0);
							// currentIndex is one past the last assigned index here, so high is
							// clamped to the last real index; a range with low above high adds or
							// removes nothing.
							int high = Math.Min(listBoxSelection.GetInt("high", 0), currentIndex - 1);

							// An operation other than replace, add or remove is ignored.
							if (operation == "replace" || operation == "add")
							{
								if (operation == "replace")
								{
									inputArguments.Clear();
								}
								for (int index = low; index <= high; index++)
								{
									inputArguments.Add(index);
								}
							}

							if (operation == "remove")
							{
								for (int index = low; index <= high; index++)
								{
									inputArguments.RemoveAll(i => { return i == index; });
								}
							}
						}
					}

					// An empty selection, or the none alternative at index 0 in first position,
					// clears the property instead of looking up values.
					if (inputArguments.Count == 0 || (ValueProvider.IncludeNoneAlternative && inputArguments[0] == 0))
					{
						DataProperty.Value = null;
						break;
					}

					List<object> selectedValues = ValueProvider.GetSelectedValues(inputArguments);

					// No value matched the given indexes, so the property is left as it was.
					if (selectedValues.Count == 0)
					{
						break;
					}

					if (DataProperty.Metadata.IsListValued)
					{
						// List-valued properties are written only when the count satisfies the
						// constraints, or is trimmed down to the maximum; a count below the
						// minimum leaves the property unchanged.
						if (ValueProvider.SelectionConstraints == null || ValueProvider.SelectionConstraints.IsValid(inputArguments.Count))
						{
							SetListProperty(DataProperty, selectedValues);
						}
						else if (ValueProvider.SelectionConstraints.Maximum != null)
						{
							if (inputArguments.Count > ValueProvider.SelectionConstraints.Maximum.Value)
							{
								int selectedValueMaximum = ValueProvider.SelectionConstraints.Maximum.Value;
								// Keeps the first Maximum values in selection order; for example 5
								// selected with a maximum of 3 keeps the first 3.
								selectedValues.RemoveRange(selectedValueMaximum, selectedValues.Count - selectedValueMaximum);

								SetListProperty(DataProperty, selectedValues);
							}
						}
					}
					else
					{
						// A single-valued property takes the first selected value.
						SetPropertyValueAndForceEvents(selectedValues[0]);
					}

					break;
				case RenderType.CheckBox:
				case RenderType.RadioButton:
				default:
					// Ignore. Other htmlcontrols does not modify the underlying property.
					break;
			}
		}

		/// <summary>
		/// Renders the control to HTML.
		/// </summary>
		/// <param name="context">The HTML rendering context.</param>
		/// <returns>HTML for the control.</returns>
		protected override string RenderCore(HtmlRenderContext context)
		{
			if (!IsValidConfiguration)
			{
				return CreateSpan(Resources.InvalidControlConfiguration);
			}

			string result = string.Empty;

			switch (RenderType)
			{
				case RenderType.DropDown:
					result = HtmlControlRenderer.RenderDropDown(this);
					break;
				case RenderType.ListBox:
				case RenderType.MultiSelectListBox:
					result = HtmlControlRenderer.RenderListBox(this);
					break;
				case RenderType.Slider:
					result = HtmlControlRenderer.RenderSlider(this);
					break;
				case RenderType.Label:
					result = HtmlControlRenderer.RenderLabel(this);
					break;
				case RenderType.TextBox:
					result = HtmlControlRenderer.RenderTextBox(this, false);
					break;
				case RenderType.MultiLineTextBox:
					result = HtmlControlRenderer.RenderTextBox(this, true);
					break;
			}

			return result;
		}

		#endregion

		#region Private Methods

		private void DataPropertyChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			// A formatter chosen for the previous property may not suit the new data type, so it
			// is dropped and the default for the new type is used.
			formatter.Value = null;

			// An error from text typed against the previous property no longer applies.
			if (this.InputError.HasError)
			{
				this.InputError = Application.HtmlTextAreaControls.InputError.NoError;
			}
		}

		private static bool ContainsValue(IComparer comparer, IEnumerable<object> values, object value)
		{
			foreach (object item in values)
			{
				if (comparer.Compare(item, value) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps ValueProvider consistent with RenderType: list-style types get a column names
		/// provider and sliders a numerical range provider if none is set, and every other type
		/// loses its provider.
		/// </summary>
		private void EnsureValueProviderInvariantHolds()
		{
			switch (RenderType)
			{
				case RenderType.DropDown:
				case RenderType.ListBox:
				case RenderType.MultiSelectListBox:
					if (ValueProvider == null)
					{
						ValueProvider = new ColumnNamesValueProvider();
					}
					break;
				case RenderType.Slider:
					if (ValueProvider == null)
					{
						ValueProvider = new NumericalRangeValueProvider();
					}
					break;
				default:
					ValueProvider = null;
					break;
			}
		}

		private static void SetListProperty(ManagedDataProperty dataProperty, List<object> selection)
		{
			// Copies the current values so those still selected keep their existing order, and new
			// selections are appended after them.
			List<object> currentValues = new List<object>();
			IEnumerable dataPropertyValue = dataProperty.Value as IEnumerable;

			if (dataPropertyValue != null)
			{
				foreach (object value in dataPropertyValue)
				{
					currentValues.Add(value);
				}
			}

			// Values are matched with the data type's comparer rather than object equality, so
			// equal values of different instances count as the same.
			IComparer comparer = dataProperty.Metadata.DataType.DefaultComparer;
			// Iterates backwards so RemoveAt does not shift the items still to be checked.
			for (int currentIndex = currentValues.Count - 1; currentIndex >= 0; currentIndex--)
			{
				object item = currentValues[currentIndex];
				if (!ContainsValue(comparer, selection, item))
				{
					currentValues.RemoveAt(currentIndex);
				}
			}

			foreach (object selectedValue in selection)
			{
				if (!ContainsValue(comparer, currentValues, selectedValue))
				{
					currentValues.Add(selectedValue);
				}
			}

			dataProperty.Value = currentValues.ToArray();
		}

		private void SetPropertyValueAndForceEvents(object value)
		{
			// Setting null then the value inside one transaction makes the value change even when
			// it equals the current one, so update triggers fire.
			InternalTransaction(() =>
			{
				// The following code is only to force the control to update
				this.DataProperty.Value = null;
				this.DataProperty.Value = value;
			});
		}
		#endregion

		#region PropertyNames

		/// <summary>
		/// Contains the property names of the document node.
		/// </summary>
		public new abstract class PropertyNames : HtmlTextAreaControl.PropertyNames
		{
			/// <summary>
			/// Initializes an instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Contains the full name of the <see cref="DataProperty"/> property.
			/// </summary>
			public static readonly PropertyName DataPropertyReference = DocumentNode.PropertyNames.CreatePropertyName("DataProperty");

			/// <summary>
			/// Contains the full name of the Formatter property.
			/// </summary>
			public static readonly PropertyName Formatter = DocumentNode.PropertyNames.CreatePropertyName("Formatter");

			/// <summary>
			/// Contains the full name of the <see cref="InputError"/> property.
			/// </summary>
			public static readonly PropertyName InputError = DocumentNode.PropertyNames.CreatePropertyName("InputError");

			/// <summary>
			/// Contains the full name of the <see cref="RenderType"/> property.
			/// </summary>
			public static readonly PropertyName RenderType = DocumentNode.PropertyNames.CreatePropertyName("RenderType");

			/// <summary>
			/// Contains the full name of the <see cref="ValueProvider"/> property.
			/// </summary>
			public static readonly PropertyName ValueProvider = DocumentNode.PropertyNames.CreatePropertyName("ValueProvider");

			/// <summary>
			/// Contains the full name of the ValueProviderInvariant property.
			/// </summary>
			public static readonly PropertyName ValueProviderInvariant = DocumentNode.PropertyNames.CreatePropertyName("ValueProviderInvariant");
		}
		#endregion
	}
}
