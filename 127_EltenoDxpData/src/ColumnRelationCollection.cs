using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A sequence with <see cref="ColumnRelation"/> objects. Including relations that are stored in
	/// the file as well as relations automatically created when reading the data.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("5.5.0")]
	public sealed class ColumnRelationCollection : DocumentNode, IEnumerable<ColumnRelation>
	{
		/// <summary>
		/// List of property names exposed by <see cref="ColumnRelationCollection" />.
		/// </summary>
		[ApiVersion("5.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The PropertyName of the user defined column relations in the collection.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
			internal static readonly PropertyName AutomaticColumnRelations = CreatePropertyName("AutomaticColumnRelations");
			internal static readonly PropertyName DeletedColumnRelations = CreatePropertyName("DeletedColumnRelations");
		}

		private static readonly StatelessPropertyComputer<RelationsDictionary> AutomaticColumnRelationsCompute =
			RelationsDictionary.ComputeAutomaticColumnRelations;

		private readonly RuntimeProperty<RelationsDictionary> automaticColumnRelations;
		private readonly UndoableList<ColumnRelationNode> deletedAutomaticRelations;

		/// <summary>
		/// Defines all relations that are stored in the file and hence explicitly defined by the user.
		/// </summary>
		private readonly UndoableList<ColumnRelationNode> userDefinedRelations;

		[DoNotUseOutsideAssembly]
		internal ColumnRelationCollection()
		{
			// Creates the same two persisted properties that the serialization constructor
			// restores. The automatic relations are runtime only in both cases.
			this.CreateProperty(PropertyNames.Items, out this.userDefinedRelations);
			this.CreateProperty(PropertyNames.DeletedColumnRelations, out this.deletedAutomaticRelations);
			this.InitRuntimeProperties(out this.automaticColumnRelations);
		}

		private ColumnRelationCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Items, out this.userDefinedRelations);
			this.DeserializeProperty(info, context, PropertyNames.DeletedColumnRelations, out this.deletedAutomaticRelations);
			this.InitRuntimeProperties(out this.automaticColumnRelations);
		}

		/// <summary>
		/// Gets an enumerable of column relations that has been generally been created by the system.
		/// Primarily consisting of column relations that relates tables embedded in a file by the same name.
		/// </summary>
		internal IEnumerable<ColumnRelation> AutomaticRelations
		{
			get { return this.automaticColumnRelations.Value.GetRelations(); }
		}

		/// <summary>
		/// Gets an enumerable of column relations that has been stored in the file and specified by the user.
		/// </summary>
		internal IEnumerable<ColumnRelationNode> UserDefinedRelations
		{
			get { return this.userDefinedRelations; }
		}

		internal Trigger ColumnRelationsTrigger
		{
			get
			{
				// Fires on changes to the tables that drive the automatic relations, on changes to
				// the user or deleted lists, and on edits to any expression inside this node.
				return Trigger.CreateCompositeTrigger(
					GetAutomaticColumnRelationsTrigger(this),
					Trigger.CreatePropertyTrigger(this, PropertyNames.Items, PropertyNames.DeletedColumnRelations),
					Trigger.CreateSubTreeTrigger(this, typeof(ManagedExpression), ManagedExpression.PropertyNames.Expression)
					);
			}
		}

		/// <summary>
		/// Adds a column relation to the ColumnRelations collection.
		/// </summary>
		/// <param name="relation">The column relation to add.</param>
		/// <exception cref="ArgumentException">Is thrown if <paramref name="relation"/> relates to tables that doesn't exist,
		/// is not type correct or references columns in a different table.
		/// Is also thrown if <paramref name="relation"/> is invalid in any other way.</exception>
		/// <exception cref="ArgumentNullException">Is thrown if <paramref name="relation"/> is null.</exception>
		[ApiVersion("5.5.0")]
		public void Add(ColumnRelation relation)
		{
			// Contains looks at user relations and at automatic relations not marked deleted, so a
			// relation equal to a visible automatic one is rejected as a duplicate.
			Robustness.ValidateArgumentSatisfiesCondition(
				!Contains(relation), 
				"relation", 
				"The ColumnRelation '{0} = {1}' does already exist.",
				relation.GetLeftExpression().PrettyPrint(), relation.GetRightExpression().PrettyPrint());

			DataManager dataManager = this.Context.GetService<DataManager>();
			// The tables are looked up by the names the relation carries, and the type check is
			// run in their contexts.
			DataTable leftTable = dataManager.Tables[relation.LeftTableName];
			DataTable rightTable = dataManager.Tables[relation.RightTableName];

			ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftTypeChecked;
			ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightTypeChecked;
			ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftTransformTypeChecked;
			ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightTransformTypeChecked;
			ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> transformedTypeChecked;

			bool success =
				ColumnRelation.TryTypeCheck(
					relation.GetLeftExpression(), new QualifiedTypeCheckContext(leftTable), relation.GetRightExpression(),
					new QualifiedTypeCheckContext(rightTable), relation.GetLeftTransform(), relation.GetRightTransform(),
					out leftTypeChecked, out rightTypeChecked, out leftTransformTypeChecked, out rightTransformTypeChecked, out transformedTypeChecked);

			// Only the first failing part is thrown, in this order: left, right, left transform,
			// right transform, combined transform.
			if (!success)
			{
				if (!leftTypeChecked.IsValid)
				{
					throw leftTypeChecked.Exception;
				}
				else if (!rightTypeChecked.IsValid)
				{
					throw rightTypeChecked.Exception;
				}
				else if (!leftTransformTypeChecked.IsValid)
				{
					throw leftTransformTypeChecked.Exception;
				}
				else if (!rightTransformTypeChecked.IsValid)
				{
					throw rightTransformTypeChecked.Exception;
				}
				else if (!transformedTypeChecked.IsValid)
				{
					throw transformedTypeChecked.Exception;
				}
			}

			// Even a relation that type checks is rejected when any side uses a method that is not
			// a row method.
			Robustness.ValidateArgumentSatisfiesCondition(
				leftTypeChecked.Expression.ContainsOnlyRowMethods(),
				"relation",
				"Invalid method in left expression '{0}'. ColumnRelations are only allowed to have row methods.",
				relation.GetLeftExpression().Expression);

			Robustness.ValidateArgumentSatisfiesCondition(
				rightTypeChecked.Expression.ContainsOnlyRowMethods(),
				"relation",
				"Invalid method in right expression '{0}'. ColumnRelations are only allowed to have row methods.",
				relation.GetRightExpression().Expression);

			Robustness.ValidateArgumentSatisfiesCondition(
				transformedTypeChecked.Expression.ContainsOnlyRowMethods(),
				"relation",
				"Invalid method in transformation '{0} = {1}'. ColumnRelations are only allowed to have row methods.",
				relation.GetLeftTransform().PrettyPrint(), relation.GetRightTransform().PrettyPrint());

			ColumnRelationNode columnRelation = relation.CreateColumnRelationNode(this.Context.GetService<DataManager>());
			// Only user relations are stored, so an added relation is persisted with the document.
			this.userDefinedRelations.Add(columnRelation);
		}

		[ApiVersion("5.5.0")]
		public void Remove(ColumnRelation relation)
		{
			ColumnRelation relationToBeRemoved = null;
			// Searches user relations and visible automatic relations, and hands the matching
			// descriptor, with its own RelationType, to RemoveInternal. If nothing matches,
			// nothing happens.
			foreach (ColumnRelation tmpRelation in this)
			{
				if (tmpRelation.Equals(relation))
				{
					relationToBeRemoved = tmpRelation;
				}
			}

			if (relationToBeRemoved != null)
			{
				this.RemoveInternal(relationToBeRemoved);
			}
		}

		/// <summary>
		/// Checks whether the collection contains the specified column relation.
		/// </summary>
		/// <param name="relation">Column relation to locate in the collection.</param>
		/// <returns>True if the column relation is found in the collection; otherwise, false.</returns>
		[ApiVersion("5.5.0")]
		public bool Contains(ColumnRelation relation)
		{
			return this.Any(relation.Equals);
		}

		/// <inheritdoc />
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <inheritdoc />
		[ApiVersion("5.5.0")]
		public IEnumerator<ColumnRelation> GetEnumerator()
		{
			// User relations are yielded before automatic ones, and automatic relations marked
			// deleted are skipped.
			foreach (ColumnRelationNode relation in this.userDefinedRelations) yield return relation.AsDescriptor();
			foreach (ColumnRelation relation in this.NonDeletedAutomaticRelations()) yield return relation;
		}

		/// <summary>
		/// Returns the simple column ("column = column") matches found between the two specified tables.
		/// </summary>
		/// <remarks>The search is carried out with the specified <see cref="RelationType"/>.</remarks>
		internal static IEnumerable<ColumnRelation> FindTableRelations(DataTable leftTable, DataTable rightTable,
			RelationType relationType = RelationType.Automatic)
		{
			DataColumnCollection rightColumns = rightTable.Columns;
			// Holds the left columns that have not been linked yet, looked up by name without
			// regard to case, for the pass that handles prefixed names.
			var unmatchedLeftColumns = leftTable.Columns.ToDictionary(col => col.Name, StringComparer.CurrentCultureIgnoreCase);
			// Reference equality keeps each column object as its own entry, whatever DataColumn's
			// Equals does.
			var unmatchedRightColumns = new HashSet<DataColumn>(rightColumns, ReferenceEqualityComparer<DataColumn>.Default);

			// Links the left column to the right column of the given name when their data types
			// are equal. An exact name is tried first, then a case-insensitive match under the
			// current culture. On success both columns are marked as matched.
			bool can(DataColumn leftColumn, string rightName, out ColumnRelation relation)
			{
				DataColumn rightColumn;
				if (!rightColumns.TryGetValue(rightName, out rightColumn))
				{
					rightColumn = rightColumns.FindFirst(column => string.Compare(column.Name, rightName, true, Localization.CurrentCulture) == 0);
				}

				if (rightColumn != null && leftColumn.DataType == rightColumn.DataType)
				{
					unmatchedLeftColumns.Remove(leftColumn.Name);
					unmatchedRightColumns.Remove(rightColumn);

					relation = new ColumnRelation(
						ColumnExpressionParsed.Column(leftColumn.QualifiedName),
						null,
						ColumnExpressionParsed.Column(rightColumn.QualifiedName),
						null,
						relationType);

					return true;
				}

				relation = null;
				return false;
			}

			var leftTableName = leftTable.Name;
			var rightTableName = rightTable.Name;

			// Look for corresponding column "col1" in the right table
			foreach (var leftColumn in leftTable.Columns)
			{
				ColumnRelation relation;
				// A direct name match wins. The continue keeps the same left column from also
				// being linked through a prefixed name.
				if (rightTable.Columns.ColumnNames.Contains(leftColumn.Name) &&
					can(leftColumn, leftColumn.Name, out relation))
				{
					yield return relation;
					continue;
				}

				// Look for corresponding column named by the left table name followed by "col1" in the right table
				if (rightTable.Columns.ColumnNames.Contains(leftTableName + leftColumn.Name) &&
					can(leftColumn, leftTableName + leftColumn.Name, out relation))
				{
					yield return relation;
				}
			}

			// Look for corresponding column named by the right table name followed by "col1" in the left table
			foreach (var rightColumn in unmatchedRightColumns)
			{
				DataColumn leftTableColumn;
				if (unmatchedLeftColumns.TryGetValue(rightTableName + rightColumn.Name, out leftTableColumn) &&
					leftTableColumn.DataType == rightColumn.DataType)
				{
					yield return new ColumnRelation(
						ColumnExpressionParsed.Column(leftTableColumn.QualifiedName),
						null,
						ColumnExpressionParsed.Column(rightColumn.QualifiedName),
						null,
						relationType);
				}
			}
		}

		/// <summary>
		/// Returns the tables in this document that have a relation to the specified data table.
		/// </summary>
		/// <param name="sourceTable">The source table that relation should be sought from.</param>
		/// <returns>A read-only collection with tables that has been related to the specified <paramref name="sourceTable"/></returns>
		internal ReadOnlyCollection<DataTable> GetRelatedTables(DataTable sourceTable)
		{
			Robustness.ValidateArgumentNotNull("sourceTable", sourceTable);

			List<DataTable> relatedTables = new List<DataTable>();

			// Add all tables that has a user defined relation to the source table
			foreach (ColumnRelationNode relation in this.userDefinedRelations)
			{
				// A relation between the source table and itself adds the source table to the
				// result. Each related table appears once.
				if (relation.IsLeftTable(sourceTable) && !relatedTables.Contains(relation.RightTable))
					relatedTables.Add(relation.RightTable);

				if (relation.IsRightTable(sourceTable) && !relatedTables.Contains(relation.LeftTable))
					relatedTables.Add(relation.LeftTable);
			}

			// Add all tables that has an automatic column relation to the source table
			var dataManager = this.Context.GetService<DataManager>();

			foreach (var relation in this.NonDeletedAutomaticRelations())
			{
				// Automatic relations carry only table names, so the tables are looked up through
				// the data manager by name.
				if (relation.LeftTableName == sourceTable.Name)
				{
					var relatedTable = dataManager.Tables[relation.RightTableName];
					if (!relatedTables.Contains(relatedTable))
					{
						relatedTables.Add(relatedTable);
					}
				}
				if (relation.RightTableName == sourceTable.Name)
				{
					var relatedTable = dataManager.Tables[relation.LeftTableName];
					if (!relatedTables.Contains(relatedTable))
					{
						relatedTables.Add(relatedTable);
					}
				}
			}

			return relatedTables.AsReadOnly();
		}

		internal void RemoveInternal(ColumnRelation relation)
		{
			// Automatic relations are hidden by recording them as deleted, because the next
			// recompute would bring them back. User relations are removed from the persisted list,
			// and every node whose descriptor equals the relation goes.
			if (relation.RelationType == RelationType.Automatic)
			{
				deletedAutomaticRelations.Add(relation.CreateColumnRelationNode(this.Context.GetService<DataManager>()));
			}
			else
			{
				userDefinedRelations.RemoveAll(cr => cr.AsDescriptor().Equals(relation));
			}
		}

		internal void Remove(ColumnRelationNode relation)
		{
			userDefinedRelations.Remove(relation);
		}

		/// <summary>
		/// Removes all the elements that match the conditions defined by the specified predicate.
		/// </summary>
		internal void RemoveAll(Predicate<ColumnRelationNode> match)
		{
			// Runs as one transaction, so both lists change together.
			this.InternalTransaction(() =>
			{
				this.userDefinedRelations.RemoveAll(match);
				this.deletedAutomaticRelations.RemoveAll(match);
			});
		}

		/// <summary>
		/// Checks whether the user relations contains a relation between the tables,
		/// columns or expressions specified in relation. The relation node specifying relation between them is also returned.
		/// </summary>
		/// <remarks>Two relations are regarded to be the same if the textual representation of the left and right column expressions are the same.</remarks>
		internal bool UserRelationsContains(ColumnRelation relation, out ColumnRelationNode relationNode)
		{
			relationNode = null;
			// Names are qualified with their own tables so that the textual comparison sees fully
			// qualified columns on both sides.
			ColumnExpressionParsed relationLeftExpr = relation.GetLeftExpression().QualifyNames(relation.LeftTableName);
			ColumnExpressionParsed relationRightExpr = relation.GetRightExpression().QualifyNames(relation.RightTableName);
			foreach (ColumnRelationNode userRelation in this.userDefinedRelations)
			{
				ColumnExpressionParsed userRelationLeftExpr = userRelation.LeftExpression.QualifyNames(userRelation.LeftTable.Name);
				ColumnExpressionParsed userRelationRightExpr = userRelation.RightExpression.QualifyNames(userRelation.RightTable.Name);

				if (relationLeftExpr.Expression == userRelationLeftExpr.Expression && relationRightExpr.Expression == userRelationRightExpr.Expression)
				{
					relationNode = userRelation;
					return true;
				}
				else if (relationLeftExpr.Expression == userRelationRightExpr.Expression && relationRightExpr.Expression == userRelationLeftExpr.Expression)
				{
					relationNode = userRelation;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns an enumerable with all (simple) column references to the specified tables that can be found in <paramref name="sourceExpression"/>
		/// with the preferred relations first in the enumerable.
		/// </summary>
		/// <param name="sourceTable">Specifies the table which is referenced (at least once) in <paramref name="sourceExpression"/>.</param>
		/// <param name="sourceExpression">The expression of unqualified column names and other expressions.</param>
		/// <param name="targetTable">Specifies the target table the relations point towards.</param>
		/// <param name="preferredRelations">Specifies the preferrered userdefined relations that should be searched first.</param>
		internal IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> GetMatches(DataTable sourceTable,
			ColumnExpressionParsed sourceExpression, DataTable targetTable, IEnumerable<ColumnRelationNode> preferredRelations)
		{
			Robustness.ValidateArgumentNotNull("sourceTable", sourceTable);
			Robustness.ValidateArgumentNotNull("targetTable", targetTable);
			Robustness.ValidateArgumentNotNull("sourceExpression", sourceExpression);
			Robustness.ValidateArgumentNotNull("preferredRelations", preferredRelations);

			string targetTableName = targetTable.Name;
			string sourceTableName = sourceTable.Name;
			// Keeps the preferred nodes already yielded, so the pass over all user relations does
			// not yield them again.
			List<DocumentNodeHandle<ColumnRelationNode>> matchedPreferredRelations = new List<DocumentNodeHandle<ColumnRelationNode>>();

			foreach (ColumnRelationNode relationNode in preferredRelations)
			{
				ColumnRelation relation = relationNode.AsDescriptor();
				// Relations that are invalid or have an invalid side are skipped without an
				// exception.
				if (relationNode.IsValid && relationNode.LeftExpression.IsValid && relationNode.RightExpression.IsValid &&
					IsMatching(relation, sourceTableName, sourceTable, sourceExpression, targetTableName, targetTable, out MatchedColumnRelation matchedRelation))
				{
					matchedPreferredRelations.Add(new DocumentNodeHandle<ColumnRelationNode>(relationNode));
					yield return new Pair<MatchedColumnRelation, ColumnRelation>(matchedRelation, relation);
				}
			}

			// Only automatic relations between the source and target tables are tried. They are
			// found through the order-independent pair key.
			foreach (var relation in this.NonDeletedAutomaticRelations(sourceTableName, targetTableName))
			{
				if (IsMatching(relation, sourceTableName, sourceTable, sourceExpression, targetTableName, targetTable, out MatchedColumnRelation matchedRelation))
				{
					yield return new Pair<MatchedColumnRelation, ColumnRelation>(matchedRelation, relation);
				}
			}

			foreach (var userDefinedRelation in this.userDefinedRelations)
			{
				ColumnRelation relation = userDefinedRelation.AsDescriptor();
				if (userDefinedRelation.IsValid && userDefinedRelation.LeftExpression.IsValid && userDefinedRelation.RightExpression.IsValid &&
					IsMatching(relation, sourceTableName, sourceTable, sourceExpression, targetTableName, targetTable, out MatchedColumnRelation matchedRelation))
				{
					// User relations are yielded after automatic ones unless they were already
					// yielded as preferred. Results therefore come preferred first, then
					// automatic, then the remaining user relations.
					if (matchedPreferredRelations.Find(handle => handle.Node == userDefinedRelation) == null)
					{
						yield return new Pair<MatchedColumnRelation, ColumnRelation>(matchedRelation, relation);
					}
				}
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			var dataTableTrigger = Trigger.CreateSubTreeTrigger(this.Context.GetService<DataManager>().Tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items);
			var expressionTrigger = Trigger.CreateSubTreeTrigger(this, typeof(ColumnRelationNode), ColumnRelationNode.PropertyNames.IsValid);

			// When a table's columns change, or a relation node's IsValid changes,
			// UpdateColumnRelations drops user relations that are no longer valid.
			eventManager.AddInvariantKeeper(UpdateColumnRelations, PropertyNames.Items, dataTableTrigger, expressionTrigger);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only user relations and the deleted automatic relations are written. Automatic
			// relations are rebuilt from the tables after loading.
			this.SerializeProperty(info, context, this.userDefinedRelations);
			this.SerializeProperty(info, context, this.deletedAutomaticRelations);
		}

		private static bool ExcludeFromColumnRelations(DataTable dataTable)
		{
			return dataTable.IsHiddenGeocodingTable;
		}

		private static readonly StatelessDependencyDeclarer AutomaticColumnRelationsTrigger =
			GetAutomaticColumnRelationsTrigger;

		private static Trigger GetAutomaticColumnRelationsTrigger(DocumentNode node)
		{
			var self = (ColumnRelationCollection)node;

			var dataManager = self.Context.GetService<DataManager>();
			// The automatic relations are recomputed when columns are added or removed, when a
			// column's type or name changes, when tables are added or removed, and when a table's
			// Name or IncludeInAxisControls changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataColumn), DataColumn.PropertyNames.DataType, DataColumn.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(
					dataManager.Tables, typeof(DataTable), DataTable.PropertyNames.Name, DataTable.PropertyNames.IncludeInAxisControls)
			);
		}

		[Immutable]
		private class RelationsDictionary
		{
			private class TablePair : Tuple<string, string>
			{
				/// <summary>
				/// Returns the same key whichever order the two names come in, so a lookup from
				/// either side finds the relations of the pair. The key holds the ordinally larger
				/// name first: both ("A", "B") and ("B", "A") give ("B", "A").
				/// </summary>
				public static TablePair Create(string table1, string table2)
				{
					// Always sort, so that relation is not dependent on table order 
					if (string.Compare(table1, table2, CultureInfo.InvariantCulture, CompareOptions.Ordinal) <= 0)
					{
						return new TablePair(table2, table1);
					}
					return new TablePair(table1, table2);
				}
				
				private TablePair(string table1, string table2):base(table1,table2) {}
			}

			private readonly ImmutableDictionary<TablePair, ImmutableList<ColumnRelation>> relationsByTable;
			private readonly ImmutableList<TablePair> relationsOrder;

			private RelationsDictionary(IEnumerable<KeyValuePair<TablePair, ImmutableList<ColumnRelation>>> relations)
			{
				var relationsOrderBuiler = new ImmutableListBuilder<TablePair>();
				var relationsByTableBuilder = new ImmutableDictionaryBuilder<TablePair, ImmutableList<ColumnRelation>>();
				foreach (var pair in relations)
				{
					relationsOrderBuiler.Add(pair.Key);
					relationsByTableBuilder.Add(pair.Key, pair.Value);
				}
				this.relationsOrder = relationsOrderBuiler.Build();
				this.relationsByTable = relationsByTableBuilder.Build();
			}

			public bool TryGetValue(string sourceTable, string targetTable, out ImmutableList<ColumnRelation> relations)
			{
				return relationsByTable.TryGetValue(TablePair.Create(sourceTable, targetTable), out relations);
			}

			public IEnumerable<ColumnRelation> GetRelations()
			{
				// Relations are yielded pair by pair in the order the pairs were computed.
				foreach (var tablePair in this.relationsOrder)
				{
					foreach (var relation in this.relationsByTable[tablePair])
					{
						yield return relation;
					}
				}
			}

			public static RelationsDictionary ComputeAutomaticColumnRelations(DocumentNode node)
			{
				var self = (ColumnRelationCollection)node;
				
				DataTable[] tables = self.Context.GetService<DataManager>().Tables.ToArray();

				var automaticRelations = new List<KeyValuePair<TablePair, ImmutableList<ColumnRelation>>>();

				// Each unordered pair of tables is searched once, because j starts after i. With
				// four tables that gives six pairs, and a pair whose relations list is empty still
				// gets an entry.
				for (int i = 0; i < tables.Length; i++)
				{
					DataTable leftDataTable = tables[i];
					for (int j = i + 1; j < tables.Length; j++)
					{
						DataTable rightDataTable = tables[j];

						// Check if both tables should be included in the relation search.
						if (!ExcludeFromColumnRelations(leftDataTable) && !ExcludeFromColumnRelations(rightDataTable))
						{
							var automaticColumnRelations = new ImmutableListBuilder<ColumnRelation>(
								FindTableRelations(leftDataTable, rightDataTable, RelationType.Automatic));
							
							automaticRelations.Add(new KeyValuePair<TablePair, ImmutableList<ColumnRelation>>(
								TablePair.Create(leftDataTable.Name, rightDataTable.Name), automaticColumnRelations.Build()));
						}
					}
				}
				
				return new RelationsDictionary(automaticRelations);
			}

		}

		private void InitRuntimeProperties(out RuntimeProperty<RelationsDictionary> automaticColumnRelations)
		{
			CreateRuntimeProperty(PropertyNames.AutomaticColumnRelations, out automaticColumnRelations,
				AutomaticColumnRelationsTrigger, AutomaticColumnRelationsCompute);
		}

		private IEnumerable<ColumnRelation> NonDeletedAutomaticRelations()
		{
			List<ColumnRelation> deletedDescriptors = deletedAutomaticRelations.Select(relation => relation.AsDescriptor()).ToList();
			// Automatic relations are recomputed from the tables and never stored, so removing one
			// cannot take it out of the list. Its descriptor goes into deletedAutomaticRelations
			// instead, and every relation equal to a recorded one is left out here.
			return automaticColumnRelations.Value.GetRelations().Where(descriptor => !deletedDescriptors.Contains(descriptor));
		}
		private IEnumerable<ColumnRelation> NonDeletedAutomaticRelations(string sourceTable, string targetTable)
		{
			if (this.automaticColumnRelations.Value.TryGetValue(sourceTable, targetTable, out var relations))
			{
				List<ColumnRelation> deletedDescriptors =
					deletedAutomaticRelations.Select(relation => relation.AsDescriptor()).ToList();
				// Same filtering as the parameterless overload, limited to the one table pair.
				return relations.Where(descriptor => !deletedDescriptors.Contains(descriptor));
			}	
			// The pair has no entry when one of the tables is excluded from the search or either
			// name is not a current table, so the result is empty.
			return new ColumnRelation[0];
		}

		private void UpdateColumnRelations()
		{
			this.userDefinedRelations.RemoveAll(relation => !relation.IsValid);
		}
		
		private static void Swap<T>(ref T lhs, ref T rhs)
		{
			T temp = lhs;
			lhs = rhs;
			rhs = temp;
		}

		private static bool IsMatching(ColumnRelation relation, string sourceTableName, DataTable sourceTable, ColumnExpressionParsed sourceExpression,
			string targetTableName, DataTable targetTable, out MatchedColumnRelation matchedRelation)
		{
			matchedRelation = null;
			string relationLeftTableName = relation.LeftTableName;
			string relationRightTableName = relation.RightTableName;
			ColumnExpressionParsed relationLeftExpression = relation.GetLeftExpression();
			ColumnExpressionParsed relationRightExpression = relation.GetRightExpression();
			ColumnExpressionParsed relationLeftTransform = relation.GetLeftTransform();
			ColumnExpressionParsed relationRightTransform = relation.GetRightTransform();

			// The relation may be stored in either direction. It is normalized so that "left"
			// means the source table and "right" means the target table, and relations on any
			// other tables do not match.
			if (relationLeftTableName == sourceTableName && relationRightTableName == targetTableName)
			{
				// Do nothing, relation expressions are correctly matched.
			}
			else if (relationLeftTableName == targetTableName && relationRightTableName == sourceTableName)
			{
				// Swap the expressions
				Swap(ref relationLeftExpression, ref relationRightExpression);
				Swap(ref relationLeftTransform, ref relationRightTransform);
			}
			else
			{
				return false;
			}

			// The source expression is qualified with the source table so that it can be compared
			// with the relation's qualified expressions.
			ColumnExpressionParsed sourceExpressionQualified = sourceExpression.QualifyNames(sourceTableName);

			// Match left expression with source
			if (sourceExpressionQualified.IsEqualTo(relationLeftExpression, false, true))
			{
				matchedRelation = new MatchedColumnRelation(relationLeftTransform, relationRightExpression, relationRightTransform, false);
				return true;
			}
			// Check if left and right expr are simple columns and are possible to replace.
			else if (relationLeftExpression.IsSimpleColumn
				&& relationRightExpression.IsSimpleColumn
				&& sourceExpressionQualified.ColumnNamesQualified.Count == 1
				&& sourceExpressionQualified.ColumnNamesQualified.Contains(relationLeftExpression.FirstColumnNameQualified))
			{
				ColumnExpressionParsed replacedExpression = sourceExpressionQualified.RenameColumn(
					relationLeftExpression.FirstColumnNameQualified,
					relationRightExpression.FirstColumnNameQualified);

				ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> sourceExpressionTypeChecked;
				ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> targetExpressionTypeChecked;
				ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftTransformTypeChecked;
				ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightTransformTypeChecked;
				ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> replacedExpressionTypeChecked;

				// The rewritten expression has to type check on the target table and use only row
				// methods, because the two linked columns may support different operations.
				bool success =
					ColumnRelation.TryTypeCheck(
						sourceExpressionQualified.WithoutAlias(), new QualifiedTypeCheckContext(sourceTable),
						replacedExpression.WithoutAlias(), new QualifiedTypeCheckContext(targetTable),
						relationLeftTransform, relationRightTransform, out sourceExpressionTypeChecked,
						out targetExpressionTypeChecked, out leftTransformTypeChecked, out rightTransformTypeChecked,
						out replacedExpressionTypeChecked);
				if (!success
					|| !sourceExpressionTypeChecked.Expression.ContainsOnlyRowMethods()
					|| !targetExpressionTypeChecked.Expression.ContainsOnlyRowMethods()
					|| !replacedExpressionTypeChecked.Expression.ContainsOnlyRowMethods())
				{
					return false;
				}

				matchedRelation = new MatchedColumnRelation(relationLeftTransform, replacedExpression, relationRightTransform, false);
				return true;
			}
			// Check if left expr is a generated column, KeyOf( *column* )
			else if (relationLeftExpression.TryGetSimpleFunctionCall(out string functionName, out QualifiedName columnName)
				&& string.Equals(functionName, "KeyOf", StringComparison.OrdinalIgnoreCase)
				&& sourceExpressionQualified.IsSimpleColumn 
				&& sourceExpressionQualified.FirstColumnNameQualified.Equals(relationLeftExpression.FirstColumnNameQualified))
			{
				matchedRelation = new MatchedColumnRelation(relationLeftTransform, relationRightExpression, relationRightTransform, true);
				return true;
			}

			return false;
		}
	}
}
