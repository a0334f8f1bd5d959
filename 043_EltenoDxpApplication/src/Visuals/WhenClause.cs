/*
 * Document node holding a date-time column and start and end expressions. From these it computes
 * two runtime properties: Expression, a call to the data table's when-between method, and
 * RelativeTimeRange, parsed from the start and end input text. Expression is recomputed when the
 * column reference, the column's name or data type, or either expression's parsed form may have
 * changed. RelativeTimeRange is recomputed when Expression changes. Only the column, start and end
 * are serialized, and both constructors rebuild the runtime properties. ChangeDataTable and
 * CopyFrom rebind the expressions to a table, and ChangeDataTable clears the clause when the new
 * table cannot support it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// NOT PUBLIC. Represents a When-clause.
	/// </summary>
	[Serializable]
	[PersistenceVersion(36)]
	[PersistenceCompatibilityTypeAdded(36)]
	internal sealed class WhenClause : DocumentNode
	{
		/// <summary>
		/// Not serialized; InitRuntimeProperties recreates it, and it is computed from the
		/// persisted properties.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<string> expression;

		[NonSerialized]
		private readonly RuntimeProperty<RelativeTimeRange> relativeTimeRange;

		private readonly UndoableCrossReferenceProperty<DataColumn> dataColumn;
		/// <summary>
		/// Start and end are read-only properties: the ManagedExpression objects stay the same and
		/// only their content changes through SetExpression.
		/// </summary>
		private readonly ManagedExpression start;
		private readonly ManagedExpression end;

		public WhenClause()
		{
			CreateProperty(PrivatePropertyNames.Column, out dataColumn);
			// Both expressions start out empty, so Expression computes to null until they are set.
			CreateReadOnlyProperty(PrivatePropertyNames.Start, new ManagedExpression(null), out start);
			CreateReadOnlyProperty(PrivatePropertyNames.End, new ManagedExpression(null), out end);
			InitRuntimeProperties(out expression, out relativeTimeRange);
		}

		private WhenClause(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Column, out dataColumn);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Start, out start);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.End, out end);
			// The runtime properties are created in both constructors because they are not part of
			// the serialized data.
			InitRuntimeProperties(out expression, out relativeTimeRange);
		}

		public string Expression
		{
			get { return expression.Value; }
		}

		public RelativeTimeRange RelativeTimeRange
		{
			get { return relativeTimeRange.Value; }
		}

		/// <summary>
		/// Expression's name is exposed so triggers can depend on it, as
		/// GetRelativeTimeRangeTrigger does.
		/// </summary>
		public abstract class PublicPropertyNames : PropertyNames
		{
			protected PublicPropertyNames()
			{
			}

			public static readonly PropertyName Expression = CreatePropertyName("Expression");
		}

		private abstract class PrivatePropertyNames : PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName Column = CreatePropertyName("Column");
			public static readonly PropertyName Start = CreatePropertyName("Start");
			public static readonly PropertyName End = CreatePropertyName("End");
			public static readonly PropertyName RelativeTimeRange = CreatePropertyName("RelativeTimeRange");
		}

		public DataColumn DataColumn
		{
			get { return dataColumn.Value; }
			set { dataColumn.Value = value; }
		}

		public ManagedExpression Start
		{
			get { return start; }
		}

		public ManagedExpression End
		{
			get { return end; }
		}

		public void Clear()
		{
			// The column and both expressions are reset inside a single transaction.
			Transactions.ExecuteTransaction(delegate
			{
				DataColumn = null;
				start.SetExpression(null);
				end.SetExpression(null);
			});
		}

		/// <summary>
		/// The column reference is always copied. The expressions are copied only when the source
		/// has a column, rebound to that column's data table; when the source column is null, this
		/// clause's start and end keep their current input.
		/// </summary>
		public void CopyFrom(WhenClause whenClause)
		{
			dataColumn.Value = whenClause.DataColumn;
			if (whenClause.DataColumn != null)
			{
				DataTable dataTable = whenClause.DataColumn.Context.GetAncestor<DataTable>();
				#pragma warning disable SP0012
				start.SetExpression(whenClause.start.InputExpression, dataTable);
				end.SetExpression(whenClause.end.InputExpression, dataTable);
				#pragma warning restore SP0012
			}
		}

		/// <summary>
		/// The clause survives only if the new table has a when-between method, already has a
		/// column, contains a column of the same name, and that column is DateTime. In that case
		/// the expressions are re-set from their input text against the new table; in every other
		/// case the clause is cleared.
		/// </summary>
		public void ChangeDataTable(DataTable newDataTable)
		{
			DataTableCapabilites capabilities = newDataTable.Capabilites;
			if (capabilities.WhenBetweenMethodName == null || dataColumn.Value == null)
			{
				Clear();
				return;
			}

			DataColumn column;
			if (newDataTable.Columns.TryGetValue(dataColumn.Value.Name, out column) && SupportsColumn(column))
			{
				dataColumn.Value = column;
				#pragma warning disable SP0012
				start.SetExpression(start.InputExpression, newDataTable);
				end.SetExpression(end.InputExpression, newDataTable);
				#pragma warning restore SP0012
				return;
			}
			Clear();
		}

		/// <summary>
		/// Static delegates shared by all instances; each casts the node and forwards to the
		/// instance logic.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ExpressionTrigger = GetExpressionTrigger;
		private static readonly StatelessPropertyComputer<string> ExpressionComputer = ComputeExpression;

		private static bool SupportsColumn(DataColumn column)
		{
			// Compares by reference against the single DateTime data type instance.
			return ReferenceEquals(column.DataType, DataType.DateTime);
		}

		public WhenClauseDisplayInfo GetDisplayInfo()
		{
			RelativeTimeRange displayRange = RelativeTimeRange;
			// Labels come from the computed range, or are an empty list when no range was
			// computed.
			IList<string> labels = displayRange != null ? displayRange.GetDisplayInfoLabels() : new List<string>();
			string details = Localization.Format(Properties.Resources.WhenClause_Details, DataColumn.Name, start.InputExpression, end.InputExpression);
			return new WhenClauseDisplayInfo(labels, details);
		}

		public Trigger GetExpressionTrigger()
		{
			// Also fires when the referenced column's name or data type changes, since the
			// computed expression uses the escaped name and SupportsColumn checks the type.
			Trigger dataTableTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(this, PrivatePropertyNames.Column, DataColumn.PropertyNames.Name, DataColumn.PropertyNames.DataType);
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Column), dataTableTrigger, Trigger.CreatePropertyTrigger(start, ManagedExpression.PropertyNames.ParsedExpressionMayHaveChanged), Trigger.CreatePropertyTrigger(end, ManagedExpression.PropertyNames.ParsedExpressionMayHaveChanged));
		}

		private static Trigger GetExpressionTrigger(DocumentNode node)
		{
			return ((WhenClause) node).GetExpressionTrigger();
		}

		private static string ComputeExpression(DocumentNode node)
		{
			WhenClause whenClause = (WhenClause) node;
			// Returns null unless a DateTime column is set and both preprocessed expressions are
			// non-empty.
			if (whenClause.DataColumn == null || !SupportsColumn(whenClause.DataColumn) || string.IsNullOrEmpty(whenClause.start.PreProcessedExpression) || string.IsNullOrEmpty(whenClause.end.PreProcessedExpression))
			{
				return null;
			}

			DataTable dataTable = whenClause.DataColumn.Context.GetAncestor<DataTable>();
			if (dataTable.Capabilites.WhenBetweenMethodName == null)
			{
				return null;
			}

			// For example, method M, column [Date], start S and end E give "M([Date], S\r\n,
			// E\r\n)".
			return Localization.FormatInvariant("{0}({1}, {2}\r\n, {3}\r\n)", dataTable.Capabilites.WhenBetweenMethodName, whenClause.DataColumn.NameEscapedForExpression, whenClause.Start.PreProcessedExpression, whenClause.End.PreProcessedExpression);
		}

		private static readonly StatelessDependencyDeclarer RelativeTimeRangeTrigger = GetRelativeTimeRangeTrigger;
		private static readonly StatelessPropertyComputer<RelativeTimeRange> RelativeTimeRangeComputer = ComputeRelativeTimeRange;

		private static Trigger GetRelativeTimeRangeTrigger(DocumentNode node)
		{
			// Depends only on Expression. Because Expression depends on the column and both
			// expressions, changes to those reach the range through it.
			return Trigger.CreatePropertyTrigger(node, WhenClause.PublicPropertyNames.Expression);
		}

		private static RelativeTimeRange ComputeRelativeTimeRange(DocumentNode node)
		{
			WhenClause whenClause = (WhenClause) node;
			// Expression is non-null only when a column is set, so the DataColumn access below
			// needs no null check. The range is parsed from the raw input text, not the
			// preprocessed form.
			if (whenClause.Expression == null)
			{
				return null;
			}

			RelativeTimeCapabilities capabilities = whenClause.DataColumn.Context.GetAncestor<DataTable>().Capabilites.RelativeTimeCapabilities;
			RelativeTime startTime = capabilities.Parse(whenClause.Start.InputExpression);
			RelativeTime endTime = capabilities.Parse(whenClause.End.InputExpression);
			return new RelativeTimeRange(startTime, endTime);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Only the persisted properties are written; the runtime properties are rebuilt on
			// deserialization.
			SerializeProperty(info, context, dataColumn);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Start, start);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.End, end);
		}

		private void InitRuntimeProperties(out RuntimeProperty<string> expression, out RuntimeProperty<RelativeTimeRange> relativeTimeRange)
		{
			CreateRuntimeProperty(PublicPropertyNames.Expression, out expression, ExpressionTrigger, ExpressionComputer);
			CreateRuntimeProperty(PrivatePropertyNames.RelativeTimeRange, out relativeTimeRange, RelativeTimeRangeTrigger, RelativeTimeRangeComputer);
		}
	}

	/// <summary>
	/// Pairs the range labels with the details text built by GetDisplayInfo; the values can be set
	/// only through the constructor.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class WhenClauseDisplayInfo
	{
		public WhenClauseDisplayInfo(IList<string> labels, string details)
		{
			Labels = labels;
			Details = details;
		}

		public IList<string> Labels { get; private set; }

		public string Details { get; private set; }
	}
}
