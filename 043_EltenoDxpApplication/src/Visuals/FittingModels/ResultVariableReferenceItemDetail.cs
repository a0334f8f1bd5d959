using System;
using System.Runtime.Serialization;
using System.Threading;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// A reference detail item for a reference line in a curve that belongs to a <see cref="FittingModel"/>
	/// visual that refers to the value of a custom fitting model result variable, i.e. a value that is outputted
	/// as a result of the fitting model but that is not explicitly outputted as an in-document column.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
    [PersistenceVersion(3, 0)]
	internal sealed class ResultVariableReferenceItemDetail : ReferenceDetailItem
	{
		#region PropertyNames

		/// <mastername>ResultVariableReferenceItemDetail.PropertyNames</mastername>
		/// <summary>
		/// Contains the names of the properties belonging to <see cref="ResultVariableReferenceItemDetail"/>.
		/// </summary>
		public abstract new class PropertyNames : ReferenceDetailItem.PropertyNames
		{
			#region Construction

			/// <mastername>ResultVariableReferenceItemDetail.PropertyNames..ctor</mastername>
			/// <summary>
			/// Initializes a new instance of the <see cref="ResultVariableReferenceItemDetail.PropertyNames"/> class.
			/// </summary>
			protected PropertyNames() { }

			#endregion
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			#region Construction

			protected PrivatePropertyNames() { }

			#endregion

			#region Property names

			public static readonly PropertyName ResultVariableName = CreatePropertyName("ResultVariableName");
			public static readonly PropertyName ResultVariableDataType = CreatePropertyName("ResultVariableDataType");

			#endregion
		}

		#endregion PropertyNames

		#region Property fields

		private readonly UndoableProperty<string> resultVariableName;
		private readonly UndoableProperty<DataType> resultVariableDataType;

		#endregion Property fields

		#region Construction and serialization

		/// <summary>
		/// The formatter is chosen in this order: one set explicitly on the item, then the fitting
		/// model's formatter for this variable, then the default formatter of the stored data type.
		/// </summary>
		internal override IDataFormatter GetCurrentFormatterCore()
		{
			IDataFormatter result = base.GetCurrentFormatterCore();
			if (result != null)
			{
			    return result;
			}

		    // This call assumes the item sits under a FittingModel; GetAncestor is used without a
		    // null check.
		    result = this.Context.GetAncestor<FittingModel>().GetResultVariableFormatter(this.ResultVariableName);
            if (result != null)
            {
                return result;
            }

		    return this.ResultVariableDataType.Formatter;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ResultVariableReferenceItemDetail"/> class.
		/// </summary>
		/// <param name="resultVariable">The result variable.</param>
		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal ResultVariableReferenceItemDetail(ResultVariable resultVariable)
			: base(resultVariable.Name)
		{
			// The validation runs too late to help, because the base constructor call has already
			// dereferenced resultVariable.Name.
			Robustness.ValidateArgumentNotNull("resultVariable", resultVariable);

			CreateProperty(PrivatePropertyNames.ResultVariableName, out this.resultVariableName, resultVariable.Name);
			CreateProperty(PrivatePropertyNames.ResultVariableDataType, out this.resultVariableDataType, resultVariable.DataType);
		}

		#endregion Construction and serialization

		#region Publics

		/// <summary>
		/// Gets the name of the result variable this item refers to.
		/// </summary>
		public string ResultVariableName
		{
			get { return this.resultVariableName.Value; }
		}

		/// <summary>
		/// Gets or sets the data type of the variable.
		/// </summary>
		/// <value>The type of the variable.</value>
		/// <since>2.1</since>
		internal DataType ResultVariableDataType
		{
			get { return this.resultVariableDataType.Value; }
			set
			{
				this.Transactions.ExecuteTransaction(() =>
				{
				    this.resultVariableDataType.Value = value;
				    // Clearing the formatter inside the same transaction makes formatting fall
				    // back along the chain for the new type, and a single undo restores both
				    // changes.
				    this.Formatter = null; 
				});
			}
		}

		#endregion Publics

		#region Display text

		/// <summary>
		/// Gets the name to show in several UI places, such as context area and tooltips.
		/// </summary>
		/// <value></value>
		/// <since>2.1</since>
		public override string DisplayName
		{
			get
			{
				ResultVariable resultVariable = this.GetResultVariable();
				return GetDisplayName(resultVariable);
			}
		}

		private string GetDisplayName(ResultVariable resultVariable)
		{
			if (resultVariable != null)
			{
				// get localized description for resultVariable
				string description = this.Context.GetAncestor<FittingModel>().GetLocalizedDescriptionFromName(resultVariable);

				// The comparison ignores case under the current culture. For example, a
				// description of "B" with name "b" shows just "B" rather than "B (b)".
				if (string.Compare(description, resultVariable.Name, true, Thread.CurrentThread.CurrentCulture) == 0)
				{
					return description;
				}

				// only show variable name if description is different
				return Localization.Format("{0} ({1})", description, resultVariable.Name);
			}

			// If the variable is no longer in the model, the stored name is shown as-is.
			return this.ResultVariableName;
		}

		private ResultVariable GetResultVariable()
		{
			ResultVariable resultVariable = null;
			foreach(var item in this.Context.GetAncestor<FittingModel>().ResultVariables)
			{
				// The match is ordinal and case-sensitive, in line with ResultVariable equality.
				if (String.Equals(this.ResultVariableName, item.Name, StringComparison.Ordinal))
				{
					resultVariable = item;
					break;
				}
			}

			return resultVariable;
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal string GetValue(ResultValueCollection resultValues)
		{
			Robustness.ValidateArgumentNotNull("resultValues", resultValues);

			ResultVariable resultVariable = this.GetResultVariable();
			return this.GetValue(resultValues, resultVariable);
		}

		private string GetValue(ResultValueCollection resultValues, ResultVariable resultVariable)
		{
			if (resultVariable == null)
			{
				// An unresolved variable gives a localized placeholder text rather than a lookup
				// exception.
				return Localization.FormatInvariant(Elteno.Dxp.Application.Properties.Resources.InvalidResultVariableInDetail, this.GetDisplayName(null));
			}

			// This throws if the result collection lacks the variable name, even though the
			// variable exists in the model.
			DistinctDataValue distinctValue = resultValues.GetResult(resultVariable.Name);

			string text;
			if (this.TryFormat(distinctValue.Value, out text))
			{
				return text;
			}

			// This is the culture-invariant fallback when no formatter applies or the formatter
			// cannot cast the value.
			return Localization.FormatInvariant("{0}", distinctValue.Value);
		}

		private bool TryFormat(object value, out string text)
		{
			text = string.Empty;
			IDataFormatter formatter = this.GetCurrentFormatter();
			if (formatter != null)
			{
				try
				{
					if (value == null)
					{
						text = formatter.FormatInvalid(null);
					}
					else
					{
						text = formatter.Format(value);
					}
					return true;
				}
				catch(InvalidCastException)
				{
					// Data types of the code row is not matching with result variable data types.
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the text for the reference detail item tooltip showing where the reference line crosses the curve.
		/// </summary>
		/// <param name="category">Category of the reference line</param>
		/// <param name="resultValues">Result value collection containing a result for the detail value.</param>
		internal override string GetTooltipText(int category, ResultValueCollection resultValues)
		{
			Robustness.ValidateArgumentNotNull("resultValues", resultValues);

			ResultVariable resultVariable = this.GetResultVariable();
			string text = this.GetValue(resultValues, resultVariable);
			return Localization.FormatInvariant("{0}={1}", this.GetDisplayName(resultVariable), text);
		}

		/// <summary>
		/// Gets the text for the label string show next to the reference line.
		/// </summary>
		/// <param name="category">Category of the reference line</param>
		/// <param name="resultValues">Result value collection containing a result for the detail value.</param>
		/// <returns>The label text.</returns>
		/// <since>2.1</since>
		internal override string GetLabelText(int category, ResultValueCollection resultValues)
		{
			string value = this.GetValue(resultValues);
			// The label uses the raw variable name, while the tooltip uses the localized display
			// name.
			return Localization.FormatInvariant("{0}={1}", this.ResultVariableName, value);
		}

		#endregion Display text


		#region Settings advanced formatter

		/// <exclude/>
		internal override bool GetSupportsFormatterCore()
		{
			return true;
		}

		/// <exclude/>
		internal override void ValidateFormatterCore(IDataFormatter formatter)
		{
			// Data types that are not numeric, time or TimeSpan accept any formatter.
			if (this.ResultVariableDataType.IsNumeric)
			{
				if (!(formatter is NumberFormatter))
				{
					throw new ArgumentException("Only number formatters are supported for numeric types.", "Formatter");
				}
			}
			else if (this.ResultVariableDataType.IsTime)
			{
				if (!(formatter is DateTimeFormatter))
				{
					throw new ArgumentException("Only date time formatters are supported for date time types.", "Formatter");
				}
			}
			else if (this.ResultVariableDataType == DataType.TimeSpan)
			{
				if (!(formatter is TimeSpanFormatter))
				{
					throw new ArgumentException("Only time span formatters are supported for time span types.", "Formatter");
				}
			}
		}

		#endregion


		#region Serialization

		private ResultVariableReferenceItemDetail(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.ResultVariableName, out this.resultVariableName);
			DeserializeProperty(info, context, PrivatePropertyNames.ResultVariableDataType, out this.resultVariableDataType);
		}

		/// <exclude/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.resultVariableName);
			SerializeProperty(info, context, this.resultVariableDataType);
		}

		#endregion
	}
}
