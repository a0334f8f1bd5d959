using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A value provider with a list of predefined items.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class FixedValuesProvider : ValueProvider
	{
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Values = CreatePropertyName("Values");
			public static readonly PropertyName HasExpressionValues = CreatePropertyName("HasExpressionValues");
		}

		/// <summary>
		/// Persisted as part of the document, so the "Name" and "Value" keys must stay stable for
		/// saved files to load.
		/// </summary>
		[Serializable]
		[Immutable]
		[PersistenceVersion(6, 0)]
		public class FixedValueItem : ISerializable
		{
			private readonly string name;
			private readonly object value;

			public FixedValueItem(string name, object value)
			{
				this.name = name;
				this.value = value;
			}

			private FixedValueItem(SerializationInfo info, StreamingContext context)
			{
				name = (string)info.GetValue("Name", typeof(string));
				value = info.GetValue("Value", typeof(object));
			}

			/// <summary>
			/// Gets the name of the item as presented in a control.
			/// </summary>
			public string Name
			{
				get
				{
					return name;
				}
			}

			/// <summary>
			/// Gets the value of the item.
			/// </summary>
			public object Value
			{
				get
				{
					return value;
				}
			}

			/// <summary>
			/// Sets the <see cref="SerializationInfo"/> with information about the object.
			/// </summary>
			/// <param name="info">The object to populate with data.</param>
			/// <param name="context">The destination for this serialization.</param>
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Name", name, typeof(string));
				// Value is typed as object and must itself be serializable.
				info.AddValue("Value", value, typeof(object));
			}
		}

		private readonly UndoableList<FixedValueItem> values;
		private readonly UndoableProperty<bool> hasExpressionValues;

		public FixedValuesProvider()
		{
			CreateProperty(PrivatePropertyNames.Values, out values);
			CreateProperty(PrivatePropertyNames.HasExpressionValues, out hasExpressionValues, false);
		}
		public FixedValuesProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Values, out values);
			DeserializeProperty(info, context, PrivatePropertyNames.HasExpressionValues, out hasExpressionValues);
		}

		public IList<FixedValueItem> FixedValues
		{
			get { return values; }
		}

		/// <summary>
		/// When set, the items hold expressions as text, so only string properties are supported.
		/// </summary>
		public bool HasExpressionValues
		{
			get { return hasExpressionValues.Value; }
			set { hasExpressionValues.Value = value; }
		}

		/// <summary>
		/// Gets the full collection of available values of this provider.
		/// </summary>
		public override IEnumerable<NameValuePair> Values
		{
			get
			{
				foreach (FixedValueItem item in values)
				{
					yield return new NameValuePair(item.Name, item.Value);
				}
			}
		}


		/// <summary>
		/// Returns the set of selected data values corresponding to selected indices with support for IncludeNoneAlternative.
		/// </summary>
		/// <param name="selectedIndices">The indices for the selected values.</param>
		public override List<object> GetSelectedValues(IEnumerable<int> selectedIndices)
		{
			// Index 0 is the "none" entry when it is shown: selection 1 then returns the first
			// fixed item's value; indices outside the list are skipped.
			int offset = IncludeNoneAlternative ? 1 : 0;
			var result = new List<object>();

			foreach (int selIx in selectedIndices)
			{
				int index = selIx - offset;
				if (index >= 0 && index < FixedValues.Count)
				{
					result.Add(FixedValues[index].Value);
				}
			}

			return result;
		}

		/// <summary>
		/// Determines whether a <see cref="DataType"/> is supported by this provider.
		/// </summary>
		/// <param name="dataType">The data type.</param>
		/// <returns><c>true</c> if the <paramref name="dataType"/> is supported otherwise <c>false</c>.</returns>
		public override bool SupportsDataType(DataType dataType)
		{
			return !HasExpressionValues || dataType == DataType.String;
		}

		/// <summary>
		/// Replaces the whole list; passing the list itself would be cleared before it was copied.
		/// </summary>
		public void SetValues(IEnumerable<FixedValueItem> values)
		{
			this.values.Clear();
			this.values.AddRange(values);
		}

		protected override Trigger GetTriggerCore()
		{
			// Either change alters the values or the supported types, so both must refresh the
			// control.
			var itemsTrigger = Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Values);
			var hasExpressionsTrigger = Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.HasExpressionValues);
			return Trigger.CreateCompositeTrigger(itemsTrigger, hasExpressionsTrigger);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, values);
			SerializeProperty(info, context, hasExpressionValues);
		}
	}
}
