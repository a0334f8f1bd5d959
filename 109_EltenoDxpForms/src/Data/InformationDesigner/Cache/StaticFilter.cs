/*
 * Edits a static filter of an information link by wrapping its Parameter in a prompt device,
 * either a range device or a values device chosen by the prompt type. Setters write into the
 * device and raise a matching change event. For values the device accepts, they also register a
 * named parameter definition on the owner when a value references a named client parameter. The
 * Parameter property rebuilds the parameter from the device on every read, and the copy
 * constructor starts from that rebuilt parameter, so a copy carries the source's current edits.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class StaticFilter
	{
		private Parameter parameter;
		private CachedInformationLinkElement owner;
		private string values;
		private PromptDeviceBase device;

		internal StaticFilter(Parameter parameter, CachedInformationLinkElement owner)
		{
			Robustness.ValidateArgumentNotNull("parameter", parameter);
			Robustness.ValidateArgumentNotNull("owner", owner);

			this.parameter = parameter;
			this.owner = owner;

			// A missing prompt type is treated as a range filter and written back onto the
			// parameter.
			if (this.parameter.PromptType == null)
				this.parameter.PromptType = "RangeFilter";

			if (this.parameter.PromptType == "RangeFilter")
				device = new RangeFilterPromptDeviceFactory().NewPromptDevice();
			else if (this.parameter.PromptType == "ValuesFilter")
				device = new ValuesFilterPromptDeviceFactory().NewPromptDevice();

			device.Initialize(null, parameter);
		}

		internal StaticFilter(StaticFilter filter)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			parameter = filter.device.GetResult();
			owner = filter.owner;

			// The copy's device kind follows the source device: anything other than a values
			// device becomes a range device.
			if (filter.device is ValuesFilterPromptDevice)
				device = new ValuesFilterPromptDeviceFactory().NewPromptDevice();
			else
				device = new RangeFilterPromptDeviceFactory().NewPromptDevice();

			device.Initialize(null, parameter);
		}

		public string FilterType
		{
			get
			{
				return parameter.PromptType;
			}
			set
			{
				// True whenever the new type differs from the current one, null included. For
				// example, RangeFilter to ValuesFilter switches to a values device, while any
				// other value, null included, gets a range device.
				if((value == null && parameter.PromptType != null) || (value != null && parameter.PromptType == null) || (value != null && parameter.PromptType != null && parameter.PromptType != value))
				{
					parameter.PromptType = value;
					if (parameter.PromptType == "ValuesFilter")
					{
						device = new ValuesFilterPromptDeviceFactory().NewPromptDevice();
						device.Initialize(null, parameter);
						// Named parameter definitions are registered only when the newly
						// initialized device is valid.
						if (device.IsValid)
							UpdateNamedParameterDefinitions(((ValuesFilterPromptDevice)device).Values);
					}
					else
					{
						device = new RangeFilterPromptDeviceFactory().NewPromptDevice();
						device.Initialize(null, parameter);
						if (device.IsValid)
						{
							UpdateNamedParameterDefinition(((RangeFilterPromptDevice)device).LowValue);
							UpdateNamedParameterDefinition(((RangeFilterPromptDevice)device).HighValue);
						}
					}

					if (FilterTypeChanged != null)
						FilterTypeChanged(this, new EventArgs());
				}
			}
		}

		public event EventHandler FilterTypeChanged;

		public string Values
		{
			get
			{
				// Joins the device's values with the separator and remembers the text; for
				// example, values a and b give a;b.
				ValuesFilterPromptDevice valuesDevice = device as ValuesFilterPromptDevice;
				if (valuesDevice != null)
				{
					string[] values = new string[valuesDevice.Values.Count];
					int i = 0;
					foreach (DataValue value in valuesDevice.Values)
						values[i++] = value.Value;
					
					this.values = string.Join(ValuesSeparator, values);
					return this.values;
				}

				return string.Empty;
			}
			set
			{
				ValuesFilterPromptDevice valuesDevice = device as ValuesFilterPromptDevice;
				// Nothing happens when the device is a range device or when the text equals the
				// last one read or written here.
				if (valuesDevice != null && values != value)
				{
					valuesDevice.Values.Clear();

					if (!string.IsNullOrEmpty(value))
					{
						// The semicolon has no special meaning in a regular expression, so this
						// splits on each one: a;;b gives a, an empty string and b, and each is
						// stored as a value.
						IList<string> split = Regex.Split(value, ValuesSeparator);
						foreach (string s in split)
							valuesDevice.Values.Add(new DataValue(s));

						// Named parameter definitions are registered only if the whole device is
						// valid after all values are added.
						if (device.IsValid)
						{
							foreach (string s in split)
								UpdateNamedParameterDefinition(s);
						}
					}

					this.values = value;
					if (ValuesChanged != null)
						ValuesChanged(this, new EventArgs());
				}
			}
		}

		public event EventHandler ValuesChanged;

		public string LowValue
		{
			get
			{
				RangeFilterPromptDevice rangeDevice = device as RangeFilterPromptDevice;

				if (rangeDevice != null)
					return rangeDevice.LowValue;
				return string.Empty;
			}
			set
			{
				RangeFilterPromptDevice rangeDevice = device as RangeFilterPromptDevice;
				// Unchanged values are ignored. A new low value raises LowValueChanged even when
				// it is invalid, but only a valid one registers a named parameter definition.
				if (rangeDevice != null && !rangeDevice.LowValue.Equals(value))
				{
					rangeDevice.LowValue = value;
					if (rangeDevice.IsLowValueValid)
						UpdateNamedParameterDefinition(value);

					if (LowValueChanged != null)
						LowValueChanged(this, new EventArgs());
				}
			}
		}

		public event EventHandler LowValueChanged;

		public string HighValue
		{
			get
			{
				RangeFilterPromptDevice rangeDevice = device as RangeFilterPromptDevice;

				if (rangeDevice != null)
					return rangeDevice.HighValue;
				return string.Empty;
			}
			set
			{
				RangeFilterPromptDevice rangeDevice = device as RangeFilterPromptDevice;
				if (rangeDevice != null && !rangeDevice.HighValue.Equals(value))
				{
					rangeDevice.HighValue = value;
					if (rangeDevice.IsHighValueValid)
						UpdateNamedParameterDefinition(value);

					if (HighValueChanged != null)
						HighValueChanged(this, new EventArgs());
				}
			}
		}

		public event EventHandler HighValueChanged;

		public bool IsLowValueValid
		{
			get
			{
				RangeFilterPromptDevice rangeDevice = device as RangeFilterPromptDevice;
				// A values device has no range bounds, so both range checks report false for it.
				return rangeDevice != null ? rangeDevice.IsLowValueValid : false;
			}
		}

		public bool IsHighValueValid
		{
			get
			{
				RangeFilterPromptDevice rangeDevice = device as RangeFilterPromptDevice;
				return rangeDevice != null ? rangeDevice.IsHighValueValid : false;
			}
		}

		public bool IsValidFilter
		{
			get
			{
				return device.IsValidFilter;
			}
		}

		public bool IsValid
		{
			get
			{
				return device.IsValid;
			}
		}

		public CachedColumnElement Column
		{
			get
			{
				MutableElementReference elementReference;
				// The column is looked up in the owner's elements by the stored parameter's
				// element id; an unknown id or a non-column element gives null.
				if (owner.Elements.TryGetValue(parameter.ElementId, out elementReference))
					return elementReference.Element as CachedColumnElement;
				return null;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("Column", value);
				// Only a column already included in the owner may be set, and setting the same
				// column again raises no event.
				if (!owner.ElementIncluded(value))
					throw new ArgumentException("Cannot add a prompt using a column that is not part of the Information Link.");
				if (parameter.ElementId != value.Id)
				{
					parameter.ElementId = value.Id;

					if (ColumnChanged != null)
						ColumnChanged(this, new EventArgs());
				}
			}
		}

		public event EventHandler ColumnChanged;

		//HARDCODED TO BE A SEMICOLON
		public static string ValuesSeparator
		{
			get
			{
				return ";";
			}
		}

		internal Parameter Parameter
		{
			get
			{
				// Rebuilt from the device on each read, so it reflects the latest edits.
				return device.GetResult();
			}
		}

		//Check if the provided values could be a reference to a named parameter, if it is we create a corresponding named parameter definition
		private void UpdateNamedParameterDefinition(string value)
		{
			string name = null;
			// When the value names a client parameter, a default definition is created. It allows
			// multiple values only for a values device, takes its data type from the current
			// column, and replaces any definition already stored under that name.
			if (Parameter.TryGetNameFromNamedClientParameterReference(value, out name))
			{
				Parameter newParameter = Parameter.CreateDefaultNamedParameterDefinition(name);
				newParameter.AllowsMultipleValues = device is ValuesFilterPromptDevice;
				newParameter.DataType = DataTypes.ConvertToDataSourceDataType(Column.DataType);
				owner.NamedParameterDefinitions[name] = newParameter;
			}
		}

		private void UpdateNamedParameterDefinitions(IList<DataValue> values)
		{
			// A null list adds nothing, and values the device marks invalid are skipped.
			if (values == null)
				return;
			
			foreach (DataValue value in values)
			{
				if (value.Valid)
					UpdateNamedParameterDefinition(value.Value);
			}
		}
	}
}
