/*
 * Keeps, for one visualization, a list of user-defined column relations to prefer when the main
 * table has more than one matching relation to another table. SetPreferred first checks that the
 * relation is known to the DataManager. It then orients the relation so one side is the
 * visualization's main table, removes an existing preference linking the same main-table
 * expression to the other table, and adds the matching user-relation node. GetMatchingRelations
 * hands the preferred list to the DataManager's matcher. An invariant keeper, triggered when the
 * visualization's data table reference changes, removes entries that no longer touch the main
 * table, or clears them all when there is no table.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents the column relation settings of a visualization.
	/// </summary>
	[PersistenceVersion(12, 0)]
	[ApiVersion("5.5.0")]
	[Serializable]
	public sealed class VisualizationRelations : DocumentNode
	{
		#region Fields

		/// <summary>
		/// References to relation nodes obtained from the data manager's user relations. Entries
		/// may be null, which InitFrom and RemoveUnrelatedRelations handle.
		/// </summary>
		private readonly UndoableCrossReferenceList<ColumnRelationNode> preferredRelations;

		#endregion

		#region Constructors

		[DoNotUseOutsideAssembly]
		internal VisualizationRelations()
		{
			CreateProperty<ColumnRelationNode>(PropertyNames.Items, out this.preferredRelations);
		}

		#endregion

		#region Methods

		private VisualizationRelations(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out this.preferredRelations);
		}

		internal ICollection<ColumnRelationNode> PreferredRelations
		{
			get { return this.preferredRelations; }
		}

		/// <summary>
		/// Set a preferred column relation between the main table and a table on which there is more than one match relation.
		/// </summary>
		/// <param name="relation">The column relation to be set preferred.</param>
		[ApiVersion("5.5.0")]
		public void SetPreferred(ColumnRelation relation)
		{
			var dataManager = Context.GetService<DataManager>();

			if (dataManager.ColumnRelations.Contains(relation) == false)
			{
				throw new ArgumentException("The column relation does not exist in the data manager column relations.");
			}

			// Both sides are qualified with their table names so they compare equal to stored
			// relations qualified the same way in the loop below.
			var left = relation.GetLeftExpression().QualifyNames(relation.LeftTableName);
			var right = relation.GetRightExpression().QualifyNames(relation.RightTableName);

			var visualization = Context.GetAncestor<Visualization>();
			var visualizationMainTable = visualization.Data.DataTableReference;

			if (visualizationMainTable == null)
			{
				throw new InvalidOperationException("The visualization does not have a data table.");
			}

			ColumnExpressionParsed main = null;
			ColumnExpressionParsed other = null;

			// If both sides name the main table, the left side is taken as main.
			if (relation.LeftTableName == visualizationMainTable.Name)
			{
				main = left;
				other = right;
			}
			else if (relation.RightTableName == visualizationMainTable.Name)
			{
				main = right;
				other = left;
			}

			// Reached when neither table of the relation is the visualization's main table.
			if (main == null)
			{
				throw new ArgumentException("The column relation does not contain an expression that refers to the main table of the visualization");
			}

			// If the current setup contains an unusable column relation corresponding to
			// the source expression and secondary table, it should be removed.
			ColumnRelationNode conflictingRelation = null;
			// The loop does not stop at a match, so conflictingRelation ends up as the last match
			// and at most one entry is removed per call.
			foreach (var existing in preferredRelations)
			{
				var existingLeft = existing.LeftExpression.QualifyNames(existing.LeftTable.Name);
				var existingRight = existing.RightExpression.QualifyNames(existing.RightTable.Name);

				// For example, preferring A.x to B.y while the list holds A.x to B.z: the existing
				// left expression equals main and B is among other's tables, so A.x to B.z is
				// replaced.
				if (main.Expression == existingLeft.Expression && other.TableNames.Contains(existing.RightTable.Name))
				{
					conflictingRelation = existing;
				}

				if (main.Expression == existingRight.Expression && other.TableNames.Contains(existing.LeftTable.Name))
				{
					conflictingRelation = existing;
				}
			}

			if (conflictingRelation != null)
			{
				this.preferredRelations.Remove(conflictingRelation);
			}

			// Add the corresponding user defined relation node.
			ColumnRelationNode node;
			// Only user-defined relations are added; for any other relation a conflicting entry
			// may be removed with nothing put in its place.
			if (dataManager.ColumnRelations.UserRelationsContains(relation, out node))
			{
				this.preferredRelations.Add(node);
			}
		}

		/// <summary>
		/// Reset the preference of the given column relation, if it exist as user defined column relation.
		/// </summary>
		/// <param name="relation">The column relation to be set as not preferred.</param>
		[ApiVersion("5.5.0")]
		public void ResetPreferred(ColumnRelation relation)
		{
			// Removes every entry whose descriptor equals the given relation.
			this.preferredRelations.RemoveAll(
				columnRelationNode => columnRelationNode.AsDescriptor().Equals(relation));
		}

		/// <summary>
		/// Remove all preferred Column Relations.
		/// </summary>
		[ApiVersion("5.5.0")]
		public void ResetAllPreferred()
		{
			this.preferredRelations.Clear();
		}

		[DoNotUseOutsideAssembly]
		internal void InitFrom(VisualizationRelations otherRelations)
		{
			var didChange = false;

			// Snapshot of the other list, compared element by element against this one.
			var otherRelationsCopy = new List<ColumnRelationNode>(otherRelations.PreferredRelations);

			if (otherRelationsCopy.Count != preferredRelations.Count)
			{
				didChange = true;
			}
			else
			{
				for (var i = 0; i < preferredRelations.Count; i++)
				{
					var current = this.preferredRelations[i];
					// Two null entries at the same position count as equal.
					if (current == null && otherRelationsCopy[i] == null)
					{
						continue;
					}

					// Any difference in nullness or descriptor at the same position marks a
					// change; if nothing differs, the list is left untouched.
					if ((current == null && otherRelationsCopy[i] != null)
						|| (current != null && otherRelationsCopy[i] == null)
						|| !current.AsDescriptor().Equals(otherRelationsCopy[i].AsDescriptor()))
					{
						didChange = true;
						break;
					}
				}
			}

			if (didChange)
			{
				this.preferredRelations.Clear();

				foreach (var otherRelation in otherRelations.PreferredRelations)
				{
					// Each relation is rebuilt through SetPreferred, so it is checked against this
					// visualization's main table and may throw if it does not touch that table.
					this.SetPreferred(new ColumnRelation(otherRelation));
				}
			}
		}

		internal IEnumerable<ColumnRelation> GetMatchingRelations(string expression, DataTable secondaryTable)
		{
			// Parses the text expression, then keeps only the ColumnRelation half of each matched
			// pair.
			return this.GetMatchingRelations(ColumnExpressionParsed.Create(expression), secondaryTable)
						.Select(match => match.Second);
		}

		internal IEnumerable<MatchedExpression> GetUsedMatches()
		{
			var visualization = Context.GetAncestor<Visualization>();
			return visualization.MultipleTableMatches;
		}

		/// <summary>
		/// The method is an iterator, so the data manager is queried only when the result is
		/// enumerated.
		/// </summary>
		internal IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> GetMatchingRelations(ColumnExpressionParsed sourceExpression, DataTable targetTable)
		{
			var visualization = Context.GetAncestor<Visualization>();
			var visualizationMainTable = visualization.Data.DataTableReference;
			// Without a main table the result is an empty sequence.
			if (visualizationMainTable == null)
			{
				yield break;
			}

			var dataManager = Context.GetService<DataManager>();
			// The current preferred list is passed along with the main table, source expression
			// and target table.
			var matches = dataManager.ColumnRelations.GetMatches(
				visualizationMainTable,
				sourceExpression,
				targetTable,
				this.preferredRelations);

			foreach (var match in matches)
			{
				yield return match;
			}
		}

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			var visualization = Context.GetAncestor<Visualization>();
			if (visualization != null)
			{
				// Registered only if an ancestor visualization exists when handlers are declared.
				// RemoveUnrelatedRelations then reruns on Items whenever that visualization's data
				// table reference changes.
				eventManager.AddInvariantKeeper(
					RemoveUnrelatedRelations,
					PropertyNames.Items,
					Trigger.CreatePropertyTrigger(visualization.Data, VisualizationData.PropertyNames.DataTableReference));
			}
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.preferredRelations);
		}

		private void RemoveUnrelatedRelations()
		{
			var visualizationMainTable = Context.GetAncestor<Visualization>().Data.DataTableReference;

			// With no main table, no preference can apply, so all entries are cleared.
			if (visualizationMainTable == null)
			{
				ResetAllPreferred();
				return;
			}

			// Walks backwards so RemoveAt does not shift entries not yet visited.
			for (var i = this.preferredRelations.Count - 1; i >= 0; i--)
			{
				var preferredRelation = this.preferredRelations[i];
				// Keeps only entries with the main table on one side: with main table A, an entry
				// B to C is removed and A to C is kept.
				if (preferredRelation == null || (preferredRelation.LeftTable != visualizationMainTable && preferredRelation.RightTable != visualizationMainTable))
				{
					this.preferredRelations.RemoveAt(i);
				}
			}
		}

		#endregion

		/// <summary>
		/// The names of the properties for a <see cref="VisualizationRelations"/>.
		/// </summary>
		[ApiVersion("5.5.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}
			#region Properties

			internal static readonly PropertyName Items = CreatePropertyName("Items");
			#endregion
		}
	}
}
