using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a translation of a partial selection in a table.
	/// </summary>
	/// <remarks>
	/// <para>This class should be used when the selected vaules do not have to be updated when the 
	/// underlying raw data is updated. Otherwise <see cref="StreamingTranslatedPartialSelection"/>
	/// should be used. An example of a time when the value does not need to be updated is when the
	/// selection translation takes place in a web deployment and the result needs to shipped
	/// together with the plot. In this case the start import overheading of streaming would not 
	/// pay for itselfes.</para>
	/// </remarks>
	[Serializable]
	[PersistenceVersion(33,0)]
	[PersistenceCompatibilityTypeAdded(33,0)]
	[DoNotUseOutsideAssembly]
	sealed class SnapshotTranslatedPartialSelection : TranslatedPartialSelection
	{
		/// <summary>
		/// Runtime property, recomputed after loading and never persisted.
		/// </summary>
		readonly RuntimeProperty<ViewHandle> relationColumnValues;

		public SnapshotTranslatedPartialSelection(PartialSelection selection, DataRelation relation)
			: base(selection, relation)
		{
			InitializeRuntimeProperties(out relationColumnValues);
		}

		private SnapshotTranslatedPartialSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitializeRuntimeProperties(out relationColumnValues);
		}

		protected override IEnumerable<IList<DataValue>> GetRelationColumnValues()
		{
			return GetRelationColumnValues(relationColumnValues.Value);
		}

		protected override Trigger CreateSelectionEventRelayTrigger()
		{
			return RelationColumnValuesTrigger_(this);
		}

		public override bool TryGetSelectionValidInLive(out Selection selection)
		{
			// Use the base result when it is already valid in live mode; otherwise fall back to
			// the computed values.
			if (base.TryGetSelectionValidInLive(out selection))
			{
				return true;
			}
			// The Selection read below relies on these values, so it is valid only once they have
			// been evaluated.
			if (relationColumnValues.IsEvaluatedAndValidInLive)
			{
				selection = Selection;
				return true;
			}
			selection = null;
			return false;
		}

		#region Calculates RelationColumnValues
		static ViewHandle RelationColumnValuesCompute_(DocumentNode node)
		{
			var thisNode = (SnapshotTranslatedPartialSelection)node;

			DataTable originalTable = thisNode.OriginalSelection.Table;
			DataTable translatedTable = thisNode.Table;
			string fromKeyName, toKeyName;
			var typeCheckContext = thisNode.Relation.CreateTypeCheckContext(translatedTable, originalTable, out fromKeyName, out toKeyName);

			// Without the original table group, the query cannot resolve the original table's
			// columns.
			typeCheckContext.Add(originalTable.TableGroup);

			// Temporary column wrappers created while building the query are disposed once the
			// view has been created.
			using (DisposableCollection disposableTemporaryColumnWrappers = new DisposableCollection())
			{
				var metadataBuilder = new MetadataBuilder(typeCheckContext.PropertyRegistry);
				metadataBuilder.Add(originalTable);
				metadataBuilder.Add(originalTable.TableGroup);

				string query = thisNode.GetRelationColumnValuesQuery(
					toKeyName,
					disposableTemporaryColumnWrappers,
					(s, dt, id, o) =>
						{
							// Each extra column is registered for both type checking and metadata
							// so the view expression can resolve it.
							typeCheckContext.AddAdditionalColumn(s, dt.DefaultProperties, o);
							metadataBuilder.AddAdditionalColumn(s, id, dt.DefaultProperties);
						});

				var viewExpression = CreateViewExpressionParsed.Create(
					"CREATE VIEW __SelectionTranslationValues__ AS " + query)
					.CreateTypecheckedExpression(typeCheckContext, toKeyName);

				// External tables run the query at the source; in-memory tables build the view
				// locally and not live.
				if (originalTable.IsExternal)
				{
					DataManager dataManager = translatedTable.Context.GetService<DataManager>();
					// Label shaped like "toKey->fromKey", used only in the query log context.
					string query_label = Localization.FormatInvariant("{0}->{1}", toKeyName, fromKeyName);
					IDictionary<string, string> data = Access.LogHelper.CreateQueryLogContextFromDocument(Localization.FormatInvariant("Calculating Selection Translation Tuples for {0}", query_label),
						DataManager.GetDocumentPath(dataManager));				
					return Access.QueryExecution.ExternalQueryExecutionUtilities.ExecuteQuery(dataManager, viewExpression, data);
				}
				else
				{
					var createViewResult = CxxCreateViewResult.Create(viewExpression, metadataBuilder.Build(), typeCheckContext.Session);
					return new ViewHandle(createViewResult, typeCheckContext.Session, typeCheckContext.GlobalMethodRegistry, null, null);
				}
			}
		}
		#endregion

		void InitializeRuntimeProperties(out RuntimeProperty<ViewHandle> relationColumnValues)
		{
			CreateRuntimeProperty(
				TranslatedPartialSelection.PropertyNames.RelationColumnValues,
				out relationColumnValues,
				RelationColumnValuesTrigger_,
				RelationColumnValuesCompute_);
		}
	}
}
