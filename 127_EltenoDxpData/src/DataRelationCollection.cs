using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents the collection of the <see cref="DataRelation"/>s owned by <see cref="DataManager"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class DataRelationCollection : DocumentNode, IEnumerable<DataRelation>
	{
		private readonly UndoableList<DataRelation> relations;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataRelationCollection"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataRelationCollection()
		{
			// The list is created as a document property under Items, and that is the key the
			// deserializing constructor reads back.
			CreateProperty(PropertyNames.Items, out relations);
		}

		#region ISerializable members
		private DataRelationCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out relations);
		}
		#endregion

		/// <summary>
		/// Gets the number of <see cref="DataRelation"/>s in the collection.
		/// </summary>
		public int Count
		{
			[ApiVersion("2.0")]
			get { return relations.Count; }
		}

		/// <summary>
		/// Gets the <see cref="DataRelation"/> at the specified index from the collection.
		/// </summary>
		public DataRelation this[int index]
		{
			[ApiVersion("2.0")]
			get
			{
				// Index must satisfy 0 <= index < Count. Anything else is rejected before the list
				// is read.
				Robustness.ValidateArgumentIndex("index", Count, index);
				return relations[index];
			}
		}

		/// <summary>
		/// Adds a relation based on the relation expression to the collection.
		/// </summary>
		/// <param name="leftTable">The left table of the relation.</param>
		/// <param name="rightTable">The right table of the relation.</param>
		/// <param name="relationExpression">The relation expression of the relation.</param>
		/// <exception cref="ArgumentNullException"><paramref name="leftTable"/>, <paramref name="rightTable"/> or <paramref name="relationExpression"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="leftTable"/> or <paramref name="rightTable"/> do not exist in any <see cref="DataManager"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="leftTable"/>/<paramref name="rightTable"/> and <paramref name="rightTable"/>/<paramref name="leftTable"/> are already connected.</exception>
		/// <exception cref="ArgumentException"><paramref name="leftTable"/> (or any <see cref="DataTable"/> connected to it) and <paramref name="rightTable"/> (or any <see cref="DataTable"/> connected to it) are part of the same table group, thus directly or indirectly relating to both these <see cref="DataTable"/>s.</exception>
		/// <exception cref="ExpressionException">There is no valid relation between <paramref name="leftTable"/> and <paramref name="rightTable"/> based on the hierarchy of <paramref name="leftTable"/> or <paramref name="rightTable"/> and the supplied <paramref name="relationExpression"/> (see <see cref="DataRelation"/>).</exception>
		[ApiVersion("2.0")]
		public DataRelation Add(DataTable leftTable, DataTable rightTable, string relationExpression)
		{
			// Public entry point. It applies the older-expression conversion and rejects relations
			// that turn out invalid.
			return AddCore(leftTable, rightTable, relationExpression, true, false);
		}

		/// <summary>
		/// Skips the conversion and keeps the relation even when it is invalid.
		/// </summary>
		internal DataRelation Add2(DataTable leftTable, DataTable rightTable, string relationExpression)
		{
			return AddCore(leftTable, rightTable, relationExpression, false, true);
		}

		private DataRelation AddCore(DataTable leftTable, DataTable rightTable, string relationExpression, bool doPre50Compatibility, bool allowInvalidity)
		{
			Robustness.ValidateArgumentNotNull("leftTable", leftTable);
			Robustness.ValidateArgumentNotNull("rightTable", rightTable);
			// Empty expressions are rejected here, not only null ones.
			Robustness.ValidateArgumentNotNullOrEmptyString("relationExpression", relationExpression);

			var g1 = leftTable.TableGroup;
			var g2 = rightTable.TableGroup;

			// Tables in the same group are already connected, directly or indirectly. Any new
			// relation between them would either duplicate an existing one or close a cycle, so it
			// is rejected before any conversion or transaction work is done.
			if (g1 == g2)
			{
				// Check to see if this failed because the tables already had a relation or because creating a relation
				// would result in a cyclic relation.
				if (FindRelation(leftTable, rightTable) == null)
				{
					throw ExceptionHelper.Argument("Creating a relation between tables '{0}' and '{1}' would result in a cyclic relation.",
																				 leftTable.Name, rightTable.Name);
				}
				else
				{
					throw ExceptionHelper.Argument("The tables '{0}' and '{1}' already have a relation to each other.",
																				 leftTable.Name, rightTable.Name);
				}
			}


			// Only the public Add converts older expressions. Add2 passes the expression through
			// unchanged.
			if (doPre50Compatibility)
			{
				// get pre-5.0 quirky behavior
				var methodRegistry = Context.GetService<GlobalMethodRegistry>();
				var propertyRegistry = Context.GetService<IDataPropertyRegistry>();
				var session = Context.GetService<CxxSession>();
				var qualifiedTypeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
				// Both tables are registered so that column references on either side of the
				// expression can be resolved during conversion.
				qualifiedTypeCheckContext.Add(leftTable);
				qualifiedTypeCheckContext.Add(rightTable);

				relationExpression = DataRelation.CompabilityConvertImplicitCastsFromBefore50(
					relationExpression,
					qualifiedTypeCheckContext,
					methodRegistry,
					Context.GetService<IDataPropertyRegistry>(),
					session);
			}

			DataRelation relation = null;

			// Construction, insertion and removal all run in one transaction. When an invalid
			// relation is removed and the exception is thrown, no added relation stays behind, and
			// group notifications come in pairs.
			Transactions.ExecuteTransaction(() =>
				{
					relation = new DataRelation(leftTable, rightTable, relationExpression);
					// The relation is added before checking IsValid, so validity is evaluated
					// while the relation is part of the collection.
					Add(relation);

					// Add2 passes allowInvalidity, so invalid relations are kept. The public Add
					// never keeps one.
					if (!relation.IsValid && !allowInvalidity)
					{
						Remove(relation);
						throw new ExpressionException("Invalid relation.");
					}
					
				});
			return relation;
		}

		/// <summary>
		/// Finds a <see cref="DataRelation"/> in the collection.
		/// </summary>
		/// <param name="table1">The first table of the <see cref="DataRelation"/>.</param>
		/// <param name="table2">The second table of the <see cref="DataRelation"/>.</param>
		/// <returns><see langword="null"/> if the <see cref="DataRelation"/> wasn't found, otherwise the <see cref="DataRelation"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="table1"/> or <paramref name="table2"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="table1"/> or <paramref name="table2"/> do not exist in any <see cref="DataManager"/>.</exception>
		[ApiVersion("2.0")]
		public DataRelation FindRelation(DataTable table1, DataTable table2)
		{
			Robustness.ValidateArgumentNotNull("table1", table1);
			Robustness.ValidateArgumentNotNull("table2", table2);

			foreach (DataRelation r in this)
			{
				// The order of table1 and table2 does not matter here. GetRelatedTable works from
				// either end, so both (A, B) and (B, A) find the same relation.
				if (r.ConnectsTable(table1) && r.GetRelatedTable(table1) == table2)
				{
					return r;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds all related valid <see cref="DataRelation"/>s associated with a <see cref="DataTable"/>.
		/// </summary>
		/// <param name="dataTable">The <see cref="DataTable"/> for which to find the <see cref="DataRelation"/>s.</param>
		/// <returns>An <see cref="IList{DataRelation}"/> containing the found relations, or an empty list of none were found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataTable"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="dataTable"/> does not exist in any <see cref="DataManager"/>.</exception>
		[ApiVersion("2.0")]
		public IList<DataRelation> FindRelations(DataTable dataTable)
		{
			return FindRelations(dataTable, false);
		}

		/// <summary>
		/// Finds all valid <see cref="DataRelation"/>s associated with a <see cref="DataTable"/>.
		/// </summary>
		/// <param name="dataTable">The <see cref="DataTable"/> for which to find the <see cref="DataRelation"/>s.</param>
		/// <param name="includeInvalidRelations">True if also invalid relations should be returned.</param>
		/// <returns>An <see cref="IList{DataRelation}"/> containing the found relations, or an empty list of none were found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataTable"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="dataTable"/> does not exist in any <see cref="DataManager"/>.</exception>
		[ApiVersion("2.0")]
		public IList<DataRelation> FindRelations(DataTable dataTable, bool includeInvalidRelations)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			var foundRelations = new List<DataRelation>();
			foreach (DataRelation r in this)
			{
				// By default, relations that are not valid are left out of the result.
				if (includeInvalidRelations || r.IsValid)
				{
					if (r.ConnectsTable(dataTable))
					{
						foundRelations.Add(r);
					}
				}
			}
			return foundRelations;
		}

		/// <summary>
		/// Removes the specified <see cref="DataRelation"/> from the collection.
		/// </summary>
		/// <param name="dataRelation">The <see cref="DataRelation"/> item to remove from the collection.</param>
		[ApiVersion("2.0")]
		public void Remove(DataRelation dataRelation)
		{
			InternalTransaction(() =>
				{
					relations.Remove(dataRelation);
					// Table groups are notified after every removal so that grouping stays in step
					// with the list. This runs inside the same transaction as the list change.
					Context.GetService<DataManager>().Tables.Groups.RelationRemoved();
				});
		}

		/// <summary>
		/// Removes all the relations that match the conditions defined by the specified predicate.
		/// </summary>
		/// <param name="match">The <see cref="Predicate{Elteno.Dxp.Data.DataRelation}"/> delegate that defines the conditions of the elements of type T to remove.</param>
		[ApiVersion("2.0")]
		public void RemoveAll(Predicate<DataRelation> match)
		{
			InternalTransaction(() =>
				{
					var toRemove = new List<DataRelation>();

					// Matches are collected first and removed afterwards, so the list is never
					// changed while it is being enumerated.
					foreach (var r in relations)
					{
						if (match(r))
						{
							toRemove.Add(r);
						}
					}
					foreach (var r in toRemove)
					{
						relations.Remove(r);
						// The groups are notified once per removed relation, in the same way as
						// Remove.
						Context.GetService<DataManager>().Tables.Groups.RelationRemoved();
					}
				});
		}

		#region IEnumerable members
		/// <summary>
		/// Gets enumerator that iterates through the <see cref="DataRelationCollection"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> that iterates through the <see cref="DataRelationCollection"/>.</returns>
		[ApiVersion("2.0")]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets enumerator that iterates through the <see cref="DataRelationCollection"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{DataRelation}"/> that iterates through the <see cref="DataRelationCollection"/>.</returns>
		[ApiVersion("2.0")]
		public IEnumerator<DataRelation> GetEnumerator()
		{
			return relations.GetEnumerator();
		}

		#endregion

		[DoNotUseOutsideAssembly]
		internal void EnsureConsistency()
		{
			var dataManager = Context.GetAncestor<DataManager>();
			var tables = dataManager.Tables;

			// Each relation is made consistent first, and cycle removal follows afterwards, as the
			// comment below explains.
			foreach (DataRelation r in this)
			{
				r.EnsureConsistency();
			}

			// Relation cycle detection is step 2: to 1) don't try to remove the same relation twice, and 2) 
			// use one of the newly added relations if there are more than one new relation that creates a cycle (e.g.
			// when importing a .stdf with masterDetailRelations)
			var notificationService = Context.GetService<NotificationService>();
			// Only one relation is removed per pass, and then the search starts over with a fresh
			// visited set. Removing a relation changes the graph, so the previous traversal can no
			// longer be relied on. The loop ends when a full pass finds no cycle. Each pass
			// removes one relation, so the number of passes is at most the number of relations.
			while (true)
			{
				DataRelation badRelation = null;
				var visited = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
				// Starting from every unvisited table covers tables in disconnected components.
				// Tables with no relations are visited once and return null.
				foreach (var t in tables)
				{
					if (!visited.Contains(t))
					{
						// Invalid relations are included in the search, since
						// FindRelationCausingCycle asks for them, so those relations also count
						// toward cycles.
						badRelation = FindRelationCausingCycle(t, visited, null);
						if (badRelation != null)
						{
							notificationService.AddWarningNotification(
								Resources.InconsistentRelations_WarningTitle,
								Localization.FormatInvariant(Resources.InconsistentRelations_WarningMessage, badRelation.LeftTableName, badRelation.RightTableName));
							Remove(badRelation);
							// Leaving the foreach here matters, because the collection was just
							// changed while the remaining tables and visited set reflect the old
							// graph.
							break;
						}
					}
				}
				if (badRelation == null)
				{
					break;	// OK, we're done.
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void EnsureValidity()
		{
			// Reading IsValid is the only work done here. Each relation's validity is touched once
			// and the value is thrown away.
			foreach (var r in this)
			{
				var isValid = r.IsValid;
			}
		}

		/// <summary>
		/// Depth-first walk over the relation graph, treated as undirected. Returns the first
		/// relation that leads back to a table already visited other than the one just come from.
		/// Returns null when the component reachable from current has no cycle.
		/// </summary>
		private DataRelation FindRelationCausingCycle(DataTable current, HashSet<DataTable> visited, DataTable prev)
		{
			visited.Add(current);

			foreach (DataRelation r in FindRelations(current, true))
			{
				var nextTable = r.GetRelatedTable(current);
				if (!visited.Contains(nextTable))
				{
					var found = FindRelationCausingCycle(nextTable, visited, current);
					if (found == null)
						continue;
					else
						return found;
				}
				else
				{
					// Skipping prev stops the edge just walked from counting as a cycle. With a
					// single relation A-B, reaching B from A sees A again through that same
					// relation, and this is not a cycle.
					if (nextTable != prev)
						return r;
				}
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal void Add(DataRelation relation)
		{
			InternalTransaction(() =>
				{
					relations.Add(relation);
					// Groups must learn about every added relation. Relations added without this
					// call would leave the grouping stale, and the same-group check in AddCore
					// depends on that grouping.
					Context.GetService<DataManager>().Tables.Groups.RelationAdded(relation);
				});
		}

		#region DocumentNode overrides

		/// <summary>
		/// Gets the object data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, relations);
		}

		#endregion

		#region Nested type: PropertyNames

		/// <summary>
		/// Contains all the <see cref="PropertyName"/> instances used to identify the properties of an instance of type <see cref="DataRelationCollection"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames" /> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			#region Public members

			/// <summary>
			/// Gets the <see cref="PropertyName"/> for the items of the collection.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			
			#endregion
		}
		#endregion
	}
}
