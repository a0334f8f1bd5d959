using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a binding of an axis.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("2.0")]
	public sealed class AxisBinding : DocumentNode
	{
		/// <summary>
		/// Provides names of properties belonging to the <see cref="AxisBinding"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Provides a property name for the marking used in this axis binding.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MarkingReference = CreatePropertyName("Marking");

			/// <summary>
			/// Provides a property name for the column that is plotted on the axis.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ColumnReference = CreatePropertyName("Column");

			/// <summary>
			/// Provides a property name for the template used when generating expression for this axis binding from filtering. A template is a format
			/// string where all expression keywords must be escaped using an escape character. Use <c>ExpressionUtilities.StringFormatEscape</c> for
			/// escaping string format characters in the template, and <c>ExpressionUtilities.EscapeIdentifier</c> to properly escape the expression
			/// keywords that will fill up the template. For example, if the template is "bin(a, {0})" and the relevant expression is "c.d.e", the generated
			/// expression will be "bin(a, c.d.e)".
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ExpressionTemplate = CreatePropertyName("ExpressionTemplate");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName MultipleMarkingAllowed = CreatePropertyName("MultipleMarkingAllowed");
		}

		private readonly UndoableCrossReferenceProperty<DataMarkingSelection> marking;
		private readonly UndoableCrossReferenceProperty<DataColumn> column;
		private readonly UndoableProperty<string> expressionTemplate;
		private readonly UndoableProperty<bool> multipleMarkingAllowed;
		/// <summary>
		/// The trigger makes the binding recalculate when the referenced marking's selection
		/// changes, not just when a different marking is assigned.
		/// </summary>
		static readonly ReferenceTriggerDeclarer<DataMarkingSelection> RecalculateMarkingReferenceTrigger = RecalculateMarkingReferenceTrigger_;
		static readonly ReferenceTriggerDeclarer<DataColumn> RecalculateColumnReferenceTrigger = RecalculateColumnReferenceTrigger_;

		private static Trigger RecalculateMarkingReferenceTrigger_(DataMarkingSelection dataMarkingSelection)
		{
			return Trigger.CreatePropertyTrigger(dataMarkingSelection, DataSelection.PropertyNames.Selection);
		}

		/// <summary>
		/// Column changes are tracked through its row values, so a reload of the data re-runs the
		/// recalculation even if the same column stays referenced.
		/// </summary>
		private static Trigger RecalculateColumnReferenceTrigger_(DataColumn dataColumn)
		{
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.RowValues);
		}

		/// <summary>
		/// Creates an instance of the <see cref="AxisBinding"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public AxisBinding()
		{
			CreateProperty(PropertyNames.MarkingReference, out marking);
			CreateProperty(PropertyNames.ColumnReference, out column);
			CreateProperty(PropertyNames.ExpressionTemplate, out expressionTemplate, string.Empty);
			// Multiple marked rows are allowed by default; plots over aggregated rows turn this
			// off so only a single marked row produces an expression.
			CreateProperty(PrivatePropertyNames.MultipleMarkingAllowed, out multipleMarkingAllowed, true);
		}
		internal Axis AxisReference
		{
			get { return Context.GetAncestor<Axis>(); }
		}

		internal DataTable DataTableReference
		{
			get
			{
				if (ColumnReference == null)
				{
					return null;
				}
				return ColumnReference.Context.GetAncestor<DataTable>();
			}
		}

		/// <summary>
		/// Gets the <see cref="DataMarkingSelection"/> instance being used in a marking by hiding checker on this axis.
		/// </summary>
		[ApiVersion("2.0")]
		public DataMarkingSelection MarkingReference
		{
			get
			{
				return marking.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				marking.Value = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="DataColumn"/> instance being used in a marking by hiding checker on this axis.
		/// </summary>
		[ApiVersion("2.0")]
		public DataColumn ColumnReference
		{
			get
			{
				return column.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				column.Value = value;
			}
		}

		/// <summary>
		/// Gets the expression template to use when generating expression for this axis binding. A template is a
		/// <see cref="String.Format(System.String,System.Object[])"/> format
		/// string where <c>{0}</c> is filled with the relevant scalarized expression. An empty string means that the expression
		/// should not be overridden, which is the default value.
		/// </summary>
		[ApiVersion("2.0")]
		public string ExpressionTemplate
		{
			get
			{
				return expressionTemplate.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				expressionTemplate.Value = value;
			}
		}

		/// <summary>
		/// Should be set to false if the plot uses aggregated rows.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool MultipleMarkingsAllowed
		{
			get
			{
				return multipleMarkingAllowed.Value;
			}
			set
			{
				multipleMarkingAllowed.Value = value;
			}
		}

		/// <summary>
		/// Convenience overload that always allows multiple marked rows.
		/// </summary>
		internal static PlotExpressionParsed GenerateExpression(DataTable dataTable, DataMarkingSelection marking, string parameterExpression, string expressionTemplate)
		{
			return GenerateExpression(dataTable, marking, true, parameterExpression, expressionTemplate);
		}

		/// <summary>
		/// Returns null when there is no table or marking, when the selection is invalid or empty,
		/// or when the expression cannot be built or parsed; callers treat null as leaving the axis
		/// unchanged.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static PlotExpressionParsed GenerateExpression(DataTable dataTable, DataMarkingSelection marking, bool multipleMarkingAllowed, string parameterExpression, string expressionTemplate)
		{
			Robustness.ValidateArgumentNotNull("parameterExpression", parameterExpression);
			Robustness.ValidateArgumentNotNull("expressionTemplate", expressionTemplate);

			if (dataTable == null || marking == null)
			{
				return null;
			}

			string generatedExpression = null;
			var selection = marking.GetSelection2(dataTable);
			if (!selection.IsValid || selection.IsEmpty())
			{
				return null;
			}

			// With multiple markings disallowed, exactly one marked row is required: zero rows
			// gives null, and two or more give an empty continuous expression rather than keeping
			// the old one.
			if (!multipleMarkingAllowed)
			{
				var nofRows = selection.CalculateNumberOfIncludedRows(dataTable);
				if (nofRows == 0)
				{
					return null;
				}

				if (nofRows > 1)
				{
					return PlotExpressionParsed.EmptyContinuous;
				}
			}

			var arguments = new List<string>();
			try
			{
				// Each column expression in the parameter becomes one argument, evaluated over the
				// marked rows and escaped as an identifier so it can be spliced into expression
				// text.
				foreach (var columnExpression in ColumnExpressionList.Create(parameterExpression, dataTable.Context.GetService<DataManager>()))
				{
					string argument = dataTable.CalculateFormattedMeasure(columnExpression.Expression, selection, null);
					arguments.Add(ExpressionUtilities.EscapeIdentifier(argument));
				}

				// Implement formats
				if (expressionTemplate.Length > 0)
				{
					string argumentList = ExpressionUtilities.StringFormatEscape(expressionTemplate);
					generatedExpression = Localization.FormatInvariant(argumentList, arguments.ToArray());
				}
				else
				{
					// Without a template the arguments are joined with ", ", for example two
					// arguments a and b give "a, b".
					generatedExpression = string.Join(", ", arguments.ToArray());
				}
			}
			catch (ExpressionException) {}
			catch (FormatException) {}
			
			// Parse the expression, and return null if it fails
			return PlotExpressionParsed.Create(generatedExpression, dataTable);
		}

		private AxisBinding(SerializationInfo info, StreamingContext context) 
			: base(info, context) 
		{
			// Without a persistence context the version is unknown and the data is read with the
			// pre-6.0 layout.
			PersistenceVersionAttribute persistedVersion = null;
			if (context.Context != null)
			{
				persistedVersion = context.GetPersistedVersion(info, typeof(AxisBinding));
			}

			if (persistedVersion == null || persistedVersion.IsLessThan(6, 0))
			{
				// Exclude multipleMarkingAllowed which is serialized in >= 6.0
				// Don't serialize axis/axis type, would otherwise cause recursivity
				DeserializeProperty(info, context, PropertyNames.MarkingReference, out marking);
				DeserializeProperty(info, context, PropertyNames.ColumnReference, out column);
				DeserializeProperty(info, context, PropertyNames.ExpressionTemplate, out expressionTemplate);
				// Documents older than 6.0 carry no MultipleMarkingAllowed value, so it gets the
				// same default as a new binding.
				CreateProperty(PrivatePropertyNames.MultipleMarkingAllowed, out multipleMarkingAllowed, true);
			}
			else
			{
				// Don't serialize axis/axis type, would otherwise cause recursivity
				DeserializeProperty(info, context, PropertyNames.MarkingReference, out marking);
				DeserializeProperty(info, context, PropertyNames.ColumnReference, out column);
				DeserializeProperty(info, context, PropertyNames.ExpressionTemplate, out expressionTemplate);
				DeserializeProperty(info, context, PrivatePropertyNames.MultipleMarkingAllowed, out multipleMarkingAllowed);
			}
		}

		/// <summary>
		/// Fills the
		/// <see cref="SerializationInfo"/> with the data needed to serialize the node.
		/// </summary>
		/// <param name="info">Holds the serialized data associated with the node.</param>
		/// <param name="context">Contains the destination context of the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Don't serialize axis/axis type, would otherwise cause recursivity
			SerializeProperty(info, context, marking);
			SerializeProperty(info, context, column);
			SerializeProperty(info, context, expressionTemplate);
			SerializeProperty(info, context, multipleMarkingAllowed);
		}

		/// <summary>
		/// Declares internal event handlers on the internal event manager.
		/// </summary>
		/// <param name="eventManager">Internal event manager for this node.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// One handler covers template, column and marking changes; the mutable triggers also
			// follow the row values and selection of whatever column and marking are currently
			// referenced.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				(node, name) => Recalculate(), Trigger.CreatePropertyTrigger(this, PropertyNames.ExpressionTemplate), Trigger.CreateMutablePropertyTrigger(this, PropertyNames.ColumnReference, RecalculateColumnReferenceTrigger), Trigger.CreateMutablePropertyTrigger(this, PropertyNames.MarkingReference, RecalculateMarkingReferenceTrigger));
		}

		void Recalculate()
		{
			if (ColumnReference == null)
			{
				return;
			}

			string expression;
			// Boolean columns use Max, other types the most common value, so the marked rows
			// reduce to one value per column.
			if (ColumnReference.DataType == DataType.Boolean)
			{
				expression = "Max(" + ColumnReference.EscapedQualifiedName + ")";
			}
			else
			{
				expression = "MostCommon(" + ColumnReference.EscapedQualifiedName + ")";
			}
			PlotExpressionParsed newExpression = GenerateExpression(DataTableReference, MarkingReference, MultipleMarkingsAllowed, expression, ExpressionTemplate);

			if (newExpression != null)
			{
				try
				{
					// With a template the result replaces the plot expression directly; otherwise
					// the plot heuristics adjust the axis expressions while keeping the current
					// axis mode.
					if (ExpressionTemplate.Length > 0)
					{
						AxisReference.PlotExpression = newExpression;
					}
					else
					{
						PlotHeuristics.ChangeAxisExpressions(AxisReference, newExpression,
															AxisReference.AxisMode, -1, -1);
					}
				}
				catch (ExpressionException) { }
				catch (ArgumentException) { }
			}
		}
	}
}
