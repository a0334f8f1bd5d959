/*
 * Turns a user-edited list of text values into an "in" filter parameter for one prompt. Each entry
 * is a DataValue whose text is checked by parsing it through the owning prompt device.
 * EditableValueList revalidates entries as they are added or changed, and it notifies the device
 * of every change. The device reads its starting values and null option from the parameter
 * definition, and GetResult writes the parsed values and a matching expression back into that same
 * definition. The factory supplies new devices under the "ValuesFilter" prompt type and turns away
 * Blob and Clob data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Represents a prompt device that outputs a filter on the form '%Column% in (%Values%)'.
	/// </summary>
	internal class ValuesFilterPromptDevice : ValuesPromptDeviceBase
	{
		internal const string PromptTypeString = "ValuesFilter";
		internal const string ExpressionValues = "%Column% in (%Values%)";
		internal const string ExpressionValuesIncludeNull = "%Column% in (%Values%) or %Column% is null";
		internal const string ExpressionIsNull = "%Column% is null";

		/// <summary>
		/// Initializes a new instance of the ValuesFilterPromptDevice class.
		/// </summary>
		internal ValuesFilterPromptDevice(PromptDeviceFactoryBase factory)
			: base(factory)
		{
		}

		public override string Title
		{
			get { return Elteno.Dxp.Data.Properties.Resources.ValuesFilterPrompt_DisplayName; }
		}

		public override string PromptType
		{
			get { return PromptTypeString; }
		}

		public override bool IsFilterPrompt
		{
			get { return true; }
		}

		/// <summary>
		/// A MaxSelections of zero or less means no limit; with a limit of 2 and three valid
		/// entries, the device is invalid.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				if(!values.IsValid)
				{
					return false;
				}
				if(Mandatory && values.ValidCount == 0)
				{
					return false;
				}
				if(MaxSelections > 0 && values.ValidCount > MaxSelections)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// With no entries and no null option the device yields no usable filter, so
		/// PromptModelBase.GetResultParameters leaves its result out.
		/// </summary>
		public override bool IsValidFilter
		{
			get { return values.IsValid && (values.ValidCount > 0 || IncludeNullCondition); }
		}

		/// <summary>
		/// Initializes the device from the definition.
		/// </summary>
		protected override void Initialize()
		{
			IncludeNullCondition = false;

			values = new EditableValueList(this);
			if (Definition.Values != null)
			{
				values.SetValues(Definition.Values);
			}
			// The bare null test also counts as the null option, so a result written with no
			// values reads back as a filter that still passes IsValidFilter.
			if (ExpressionValuesIncludeNull.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase)
				|| ExpressionIsNull.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				IncludeNullCondition = true;
			}
		}

		public override void Refresh()
		{
		}

		public override Parameter GetResult()
		{
			// The definition itself is changed and returned, not a copy. With no valid entries the
			// expression becomes the null test, whatever IncludeNullCondition says.
			Parameter par = Definition;
			if (values.ValidCount > 0)
			{
				par.Values = values.GetValues();
				if (IncludeNullCondition)
				{
					par.Expression = ExpressionValuesIncludeNull;
				}
				else
				{
					par.Expression = ExpressionValues;
				}
			}
			else
			{
				par.Values = null;
				par.Expression = ExpressionIsNull;
			}
			return par;
		}

		/// <summary>
		/// This is an exact, case-sensitive match, unlike the case-insensitive checks in
		/// Initialize; PromptModelBase uses it to accept preset expressions as values-compatible.
		/// </summary>
		public static bool SupportsExpression(string expression)
		{
			return ExpressionValues == expression
				|| ExpressionValuesIncludeNull == expression
				|| ExpressionIsNull == expression;
		}
	}

	internal class DataValue
	{
		private string value;
		private bool valid;
		private bool initialized;

		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
				initialized = true;
			}
		}

		internal bool Valid
		{
			get
			{
				// A value that was never set counts as valid, so a blank entry does not make the
				// whole list fail.
				return !Initialized || valid;
			}
			set
			{
				valid = value;
				initialized = true;
			}
		}

		internal bool Initialized
		{
			get
			{
				return initialized;
			}
		}

		public DataValue()
		{

		}

		public DataValue(string value)
		{
			this.value = value;
			initialized = true;
		}

	}

	[DoNotUseOutsideAssembly]
	internal class EditableValueList : BindingList<DataValue>
	{
		PromptDeviceBase promptDevice;
		internal EditableValueList(PromptDeviceBase promptDevice)
		{
			this.promptDevice = promptDevice;
		}

		internal bool IsValid
		{
			get
			{
				foreach (DataValue v in this)
				{
					if (!v.Valid)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal void SetValues(IList<object> values)
		{
			// Events are off while the list fills, so ValidateItem does not run for each entry;
			// entries are marked valid directly, and a single Reset notifies listeners afterwards.
			RaiseListChangedEvents = false;
			Clear();
			foreach (object o in values)
			{
				DataValue v = new DataValue(promptDevice.FormatValue(o));
				v.Valid = true;
				Add(v);
			}
			RaiseListChangedEvents = true;
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		internal int ValidCount
		{
			get
			{
				if (Count == 0)
					return 0;
				// Only the last entry is checked: a trailing entry that was never set, such as one
				// made by the parameterless constructor, is not counted, so three entries with an
				// unset last one give 2.
				if (!this[Count - 1].Initialized)
				{
					return Count - 1;
				}
				return Count;
			}
		}

		internal object[] GetValues()
		{
			object[] result = new object[ValidCount];
			for (int i = 0; i < ValidCount; i++)
			{
				result[i] = promptDevice.ParseValue(this[i].Value);
			}
			return result;
		}

		private void ValidateItem(DataValue dv)
		{
			if (dv.Initialized)
			{
				object value = null;
				dv.Valid = promptDevice.TryParseValue(dv.Value, out value);
			}
		}

		protected override void OnListChanged(ListChangedEventArgs e)
		{
			// If the base notification throws InvalidOperationException, both validation and the
			// device change notice are skipped.
			try
			{
				base.OnListChanged(e);
			}
			catch (InvalidOperationException)
			{
				return;
			}

			if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemChanged)
			{
				ValidateItem(this[e.NewIndex]);
			}
			promptDevice.SetDataChanged(false);
		}
	}

	/// <summary>
	/// Represents the prompt device that outputs a filter on the form '%Column% in (%Values%)'.
	/// Can also test if the value is null.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class ValuesFilterPromptDeviceFactory : PromptDeviceFactoryBase
	{
		public override PromptDeviceBase NewPromptDevice()
		{
			return new ValuesFilterPromptDevice(this);
		}

		/// <summary>
		/// Determines if this prompt device can be used to create results with
		/// the specified type name.
		/// </summary>
		/// <param name="dataType">The type name as defined by the InformationDesigner API.</param>
		/// <returns>True if this device supports the specified data type.</returns>
		/// <seealso cref="ExternalDataType"/>
		public override bool SupportsDataType(string dataType)
		{
			if (dataType == "Blob" || dataType == "Clob")
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the identifier which corresponds to the identifier in the InformationDesigner API.
		/// </summary>
		public override string PromptType
		{
			// This must equal ValuesFilterPromptDevice.PromptTypeString, since PromptModelBase
			// picks factories by comparing this value with the parameter's prompt type.
			get { return "ValuesFilter"; }
		}

		public override string PromptTypeTitle
		{
			get { return Elteno.Dxp.Data.Properties.Resources.ValuesFilterPrompt_DisplayName; }
		}

		public override bool IsFilterPrompt
		{
			get { return true; }
		}

		public override bool SupportsMandatory
		{
			get { return true; }
		}

		public override bool SupportsMaxSelections
		{
			get { return true; }
		}

		public override bool DefaultMandatory
		{
			get { return false; }
		}
	}
}
