using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// A representation of calculation results in an analysis.
	/// </summary>
	/// <remarks>
	/// Add a custom subtype of this class to a document if the task should be
	/// able to produce a new state from new data e.g. in a refresh.
	/// 
	/// @since 4.0
	/// </remarks>
	[PersistenceVersion(2, 0)]
    [Serializable]
	[ApiExtendable, ApiVersion("2.0")]
	[ExtensionBase(typeof(CalculationResultsStandIn))]
	public abstract class CalculationResults : DocumentNode
	{
		/// <summary>
		/// Keyed by identifier with value equality, so two identifier instances with the same name
		/// map to the same entry.
		/// </summary>
		private readonly UndoableDictionary<CalculationResultsIdentifier, ColumnsCalculationResult> columnResults;

        /// <summary>
        /// Creates an instance of the <see cref="CalculationResults"/> class.
        /// </summary>
        /// <remarks>
        /// @since 4.0
        /// </remarks>
		[ApiVersion("2.0")]
		protected CalculationResults()
		{
			CreateProperty(PropertyNames.ColumnResults, out columnResults);
            InitRunTimeProperties();
		}

		/// <summary>
		/// Provides access to the names of the properties of the <see cref="CalculationResults"/> class.
		/// </summary>
		/// <remarks>
		/// @since 4.0
		/// </remarks>
		[ApiVersion("2.0")]
		[ApiExtendable]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			internal static readonly PropertyName ColumnResults = CreatePropertyName("ColumnResults");

            protected PropertyNames()
            {
            }
		}

		private static void InitRunTimeProperties() { }

        /// <summary>
        /// Get a specific result
        /// </summary>
        /// <remarks>
        /// @since 4.0
        /// </remarks>
        /// <param name="id">the id of the calculation that produced the result</param>
        /// <returns>a specific result</returns>
        [ApiVersion("2.0")]
        protected ColumnsCalculationResult GetColumnsResult(CalculationResultsIdentifier id)
        {
            ColumnsCalculationResult result;
            columnResults.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Gets a specific result column
        /// </summary>
        /// <param name="tableId">the id of the calculation that produced the table</param>
        /// <param name="columnId">the id of the granular calculation that produced the column</param>
        /// <returns>the specified result column</returns>
        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataColumn GetColumn(CalculationResultsIdentifier tableId, CalculationResultsIdentifier columnId)
        {
            ColumnsCalculationResult columnsResult = GetColumnsResult(tableId);
            return columnsResult == null ? null : columnsResult.GetColumn(columnId);
        }

        internal HashSet<DataColumn> GetAllResultColumns()
        {
            // Compares by reference so that distinct columns which compare equal by value are all
            // kept.
            HashSet<DataColumn> resultColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
            foreach (ColumnsCalculationResult result in columnResults.Values)
            {
                resultColumns.AddRange(result.Columns);
            }
            return resultColumns;
        }

        internal void StartsRefreshing()
        {
            foreach (ColumnsCalculationResult result in columnResults.Values)
            {
                if (result.ColumnsResult.ResultExists)
                {
                    // Only results whose node reference is set are flagged; results without one
                    // are skipped instead of failing on null.
                    result.ColumnsResult.ResultNodeReference.SetTableRefreshing(true);
                }
            }
        }

        internal void EndsRefreshing()
        {
            foreach (ColumnsCalculationResult result in columnResults.Values)
            {
                if (result.ColumnsResult.ResultExists)
                {
                    result.ColumnsResult.ResultNodeReference.SetTableRefreshing(false);
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal void Commit(ResultAccumulator resultAccumulator, bool refreshDependentPartsOfTable)
        {
            using (Timing.BeginBlock("CalculationResults.Commit"))
            {
                // All accumulated results are added inside one transaction, so the whole commit is
                // applied as a unit.
                InternalTransaction(delegate
                    {
                        foreach (ResultAccumulatorResult<CalculationColumnBuilderContext> result in resultAccumulator.CalculationColumnBuilderContexts.Values)
                        {
                            var columns = new List<CxxDataColumn>();
                            foreach (CalculationColumnBuilderContext context in result.Items)
                            {
                                // Each built column gets the context's identifier name as both its
                                // external id and external name, so the column can be matched back
                                // to the granular calculation that produced it.
                                CxxDataColumn column = context.ColumnBuilder.Build();
                                var builder = new ImmutableDataColumnPropertiesBuilder(column.Properties);
                                builder.ExternalId = context.Id.Name;
                                builder.ExternalName = context.Id.Name;
                                columns.Add(column.WithNewProperties(builder.Build()));
                            }
                            AddColumns(result.Id, result.TableName, columns, result.TableDefining, refreshDependentPartsOfTable);
                        }
                        foreach (ResultAccumulatorResult<CxxDataColumn> result in resultAccumulator.Columns.Values)
                        {
                            var columns = new List<CxxDataColumn>();
                            foreach (CxxDataColumn element in result.Items)
                            {
                                var builder = new ImmutableDataColumnPropertiesBuilder(element.Properties);
                                // Here every column in the group takes the group's identifier
                                // name, not a per-column one.
                                builder.ExternalId = result.Id.Name;
                                builder.ExternalName = result.Id.Name;
                                columns.Add(element.WithNewProperties(builder.Build()));
                            }
                            AddColumns(result.Id, result.TableName, columns, result.TableDefining, refreshDependentPartsOfTable);
                        }
                    });
            }
        }

         [DoNotUseOutsideAssembly]
         internal void Invalidate(bool refreshDependentPartsOfTable)
         {
             foreach (ColumnsCalculationResult result in columnResults.Values)
             {
                 // Tests the reference directly; this has the same effect as the ResultExists
                 // check used elsewhere.
                 if (result.ColumnsResult.ResultNodeReference != null)
                 {
                     result.ColumnsResult.ResultNodeReference.InvalidateColumns(refreshDependentPartsOfTable);
                 }
             }
         }

        /// <summary>
        /// Adds a new collection of columns to an already present collection of columns mapped on the specified calculation identifier.
        /// If the identifier does not exist it is created and the collection of columns is inserted.
        /// </summary>
        /// <remarks>
        /// @since 4.0
        /// </remarks>
        /// <param name="id">the identifying calculation results</param>
        /// <param name="dataTableName">the name of the data table</param>
        /// <param name="newColumns">the columns to add to either a new data table or the existing one</param>
        /// <param name="tableDefining">
        /// if tableDefining == true the newColumns are used to create a new data table resulting in (a) new named column(s).
        /// if tableDefining == false the previously defined table changes the results get mapped to the existing table by identifier or added to the existing table.
        /// </param>
        /// <param name="refreshDependentPartsOfTable">flag indicating if dependent visualizations are to be re rendered</param>
        private void AddColumns(CalculationResultsIdentifier id, string dataTableName, List<CxxDataColumn> newColumns, bool tableDefining, bool refreshDependentPartsOfTable)
        {
            using (Timing.BeginBlock("CalculationResults.AddColumns"))
            {
	            // Services are looked up outside the transaction delegate and captured by it.
	            DataManager dm = Context.GetService<DataManager>();
	            CxxSession session = Context.GetService<CxxSession>();
				GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();

                InternalTransaction(delegate
                    {
                        ColumnsCalculationResult result;
                        CalculationColumnProducer producer;
                        if (!columnResults.TryGetValue(id, out result))
                        {
                            if (tableDefining)
                            {
                                using (Timing.BeginBlock("CalculationResults.AddColumns - Add New Table"))
                                {
                                    // A new table has no existing names to avoid, so names only
                                    // need to be unique among the new columns themselves; for
                                    // example, two columns named "X" would get distinct names.
                                    var generator = new UniqueNameGenerator();
									List<CxxDataColumn> newColumns2 = new List<CxxDataColumn>();
	                                foreach (CxxDataColumn element in newColumns)
	                                {
		                                string uniqueName = generator.CreateUniqueName(element.Properties.Name);
										var builder = new ImmutableDataColumnPropertiesBuilder(element.Properties);
		                                builder.Name = uniqueName;
		                                newColumns2.Add(element.WithNewProperties(builder.Build()));
	                                }
	                                newColumns = newColumns2;

                                    producer = new CalculationColumnProducer(Context.GetAncestor<Calculation>(), CxxViewResult.CreateSingleTableFromUnownedColumns(session, globalMethodRegistry, newColumns, new ResultProperties()), null);

                                    // The table name itself is also made unique against the
                                    // existing tables, so the table may not be called
                                    // dataTableName exactly.
                                    dm.Tables.Add(dm.Tables.CreateUniqueName(dataTableName), producer);
                                }
                            }
                            else
                            {
                                using (Timing.BeginBlock("CalculationResults.AddColumns - Add New Columns"))
                                {
                                    if (!dm.Tables.Contains(dataTableName))
                                    {
                                        // A non-defining result can only attach to a table that
                                        // already exists under exactly this name.
                                        throw new NotSupportedException(dataTableName + " is not an existing table.");
                                    }
                                    // The generator is seeded with the existing column names of
                                    // the target table, so added columns never clash with them.
                                    UniqueNameGenerator generator = new UniqueNameGenerator(dm.Tables[dataTableName].Columns.Names);
                                    List<CxxDataColumn> newColumns2 = new List<CxxDataColumn>();
                                    foreach (CxxDataColumn element in newColumns)
                                    {
                                        string uniqueName = generator.CreateUniqueName(element.Properties.Name);
                                        var builder = new ImmutableDataColumnPropertiesBuilder(element.Properties);
                                        builder.Name = uniqueName;
                                        newColumns2.Add(element.WithNewProperties(builder.Build()));
                                    }
                                    newColumns = newColumns2;

                                    producer = new CalculationColumnProducer(Context.GetAncestor<Calculation>(), CxxViewResult.CreateSingleTableFromUnownedColumns(session, globalMethodRegistry, newColumns, new ResultProperties()), dm.Tables[dataTableName]);
                                    dm.Tables[dataTableName].AddAdditionalProducer(producer);
                                }
                            }
                            // The entry is only recorded after the producer has been attached; if
                            // a step above throws, no identifier is stored.
                            columnResults.Add(id, new ColumnsCalculationResult(new InternalColumnsCalculationResult(id, producer)));
                        }
                        else
                        {
                            if (tableDefining)
                            {
                                if (result.DataTable == null)
                                {
                                    // The earlier table was removed, so its existing producer is
                                    // re-added under a fresh unique name and not rebuilt.
                                    dm.Tables.Add(
                                        dm.Tables.CreateUniqueName(dataTableName),
                                        result.ColumnsResult.ResultNodeReference);
                                }
                                else if (dataTableName != result.DataTable.Name)
                                {
                                    using (Timing.BeginBlock("CalculationResults.AddColumns - Update Table - Create Unique Table Name"))
                                    {
										// A different requested name renames the table, after
										// making the name unique.
										result.DataTable.Name = dm.Tables.CreateUniqueName(dataTableName);
                                    }
                                }
                            }
                            else
                            {
                                if (result.DataTable == null)
                                {
                                    throw new NotSupportedException("The data table that these columns should be added to has been removed");
                                }
                                if (dataTableName != result.DataTable.Name)
                                {
                                    throw new NotSupportedException("The suggested name of the datatable " + dataTableName + " is not the same as it was last time: " + result.DataTable.Name);
                                }
                            }

                            // Names in use by other producers' columns; this result's own current
                            // columns are left out because ReplaceAll below replaces them, so
                            // their names can be reused.
                            var taken = new List<string>();

                            using (Timing.BeginBlock("CalculationResults.AddColumns - Update ColumnProducer - Collect Taken Column Names"))
                            {
                                var dct = new Set<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                                dct.AddRange(result.ColumnsResult.Columns);
                                foreach (DataColumn column in result.DataTable.Columns)
                                {
                                    if (!dct.Contains(column))
                                    {
                                        taken.Add(column.Name);
                                    }
                                }
                            }

                            using (Timing.BeginBlock("CalculationResults.AddColumns - Update Table - Create Unique Column Names"))
                            {
                                var newColumns2 = new List<CxxDataColumn>();
                                foreach (CxxDataColumn element in newColumns)
                                {
									// Each chosen name is added to the taken list at once, so
									// duplicates within newColumns also get distinct names.
									string uniqueName = NameString.CreateUniqueName(element.Properties.Name, taken);
									taken.Add(uniqueName);
									var builder = new ImmutableDataColumnPropertiesBuilder(element.Properties);
	                                builder.Name = uniqueName;
									newColumns2.Add(element.WithNewProperties(builder.Build()));
                                }
                                newColumns = newColumns2;
                            }

                            // Replaces every column of this producer, not just adding to them.
                            result.ColumnsResult.ResultNodeReference.ReplaceAll(CxxViewResult.CreateSingleTableFromUnownedColumns(session, globalMethodRegistry, newColumns, new ResultProperties()), refreshDependentPartsOfTable);
                        }
                    });
            }
        }

        internal void ClearResults()
        {
            InternalTransaction(delegate
                {
                    foreach (ColumnsCalculationResult result in columnResults.Values)
                    {
                        if (result.ColumnsResult.ResultExists)
                        {
                            // Clearing results raises ResultExists and Columns changes, which
                            // RemoveResults then handles deferred.
                            result.ColumnsResult.ResultNodeReference.ClearResult();
                        }
                    }
                });
        }

        // PropertyName pn not used currently
        internal void RemoveResults(DocumentNode node, PropertyName pn)
        {
            // Other nodes in the subtree can reach this handler; only
            // InternalColumnsCalculationResult is acted on.
            var classInstance = node as InternalColumnsCalculationResult;
            if (classInstance == null)
            {
                return;
            }

            if (!classInstance.ResultExists)
            {
                // Once the last entry is removed, the whole owning calculation is removed from the
                // document.
                columnResults.Remove(classInstance.CalculationResultsIdentifier);
                if (columnResults.Count == 0)
                {
                    Context.GetService<Document>().Calculations.Remove(Context.GetAncestor<Calculation>());
                }
            }
            else
            {
                int count =0;
                // Only counts whether the producer has any columns.
                foreach (IDataColumn element in classInstance.ResultNodeReference)
                {
                    count++;
                }
                if (count == 0)
                {
                    bool allEmpty = true;
                    foreach (ColumnsCalculationResult calculationResult in columnResults.Values)
                    {
                        if (calculationResult.ColumnsResult.ResultNodeReference != null)
                        {
                            foreach (IDataColumn element in calculationResult.ColumnsResult.ResultNodeReference)
                            {
                                allEmpty = false;
                                break;
                            }

                            // A producer that owns a table counts as not empty even when it has no
                            // columns, so the calculation is kept.
                            if (!allEmpty || calculationResult.ColumnsResult.ResultNodeReference.IsTableProducer)
                            {
                                allEmpty = false;
                                break;
                            }
                        }
                    }
                    if (allEmpty)
                    {
						// Producers are gathered before the dictionary is cleared, because
						// clearing drops the references that point to them.
						List<CalculationColumnProducer> calculationColumnProducers = new List<CalculationColumnProducer>();
    					foreach (var result in columnResults.Values)
    					{
    					    if (result.ColumnsResult.ResultNodeReference != null)
    					    {
                                calculationColumnProducers.Add(result.ColumnsResult.ResultNodeReference);
    					    }
    					}
    					columnResults.Clear();

    					foreach (CalculationColumnProducer calculationColumnProducer in calculationColumnProducers)
    					{
						    calculationColumnProducer.ClearResult();
    					}
                        // Runs only when every result with a producer is empty and none is a table
                        // producer.
                        Context.GetService<Document>().Calculations.Remove(Context.GetAncestor<Calculation>());   
                    }
                }
            }   
        }

        /// <summary>
		/// Provides the <see cref="CalculationResults"/> instance with the ability to declare internal event handlers
		/// that will be connected to the event manager
		/// </summary>
		/// <remarks>
		/// All event handlers declared will later be triggered after a property in this document has changed
		/// and after all event relays have been evaluated
		/// @since 4.0
		/// </remarks>
		/// <param name="eventManager">the event manager responsible for this document</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			// Deferred, so removal happens after the change that triggered it has finished, not in
			// the middle of a transaction.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, 
				RemoveResults,
				Trigger.CreateSubTreeTrigger(this, typeof(InternalColumnsCalculationResult), 
				InternalColumnsCalculationResult.PropertyNames.ResultExists, InternalColumnsCalculationResult.PropertyNames.Columns));
			// Base handlers are registered after this one.
			base.DeclareInternalEventHandlers(eventManager);
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="CalculationResults"/> class.
		/// </summary>
		/// <remarks>
        /// Only called by the infrastructure. Use <see cref="DocumentNode.CreateInstance"/> to
        /// create new instances of this class.
		/// </remarks>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is a null reference (Nothing in Visual Basic).</exception>
		[ApiVersion("2.0")]
		protected CalculationResults(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Must match the name SerializeProperty writes in GetObjectData.
			DeserializeProperty(info, context, PropertyNames.ColumnResults, out columnResults);
            InitRunTimeProperties();
		}

        /// <summary>
		/// Populate a <see cref="SerializationInfo"/> instance with data needed to serialize
		/// the current instance.
		/// </summary>
		/// <remarks>
        /// @since 4.0
        /// </remarks>
		/// <param name="info">The target SerializationInfo.</param>
		/// <param name="context">The streaming context.</param>
		[ApiVersion("2.0")]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, columnResults);
		}

	    /// <summary>
	    /// Calculation results identifiers.
	    /// Should never be instantiated,
	    /// the methods are used to instantiate CalculationResultsIdentifier objects in a calculated TableProducer implementation.
	    /// </summary>
	    /// <remarks>
	    /// @since 4.0
	    /// </remarks>
	    [ApiExtendable]
	    [ApiVersion("2.0")]
	    public abstract class CalculationResultsIdentifiers
	    {
			/// <summary>
			/// Initializes a new instance of the <see cref="CalculationResultsIdentifiers"/> class.
			/// </summary>
			/// <remarks>
			/// @since 4.0
			/// </remarks>
	        [ApiVersion("2.0")]
			protected CalculationResultsIdentifiers()
			{
				// Subclasses only exist to reach CreateIdentifier; any instance throws.
				throw new InvalidOperationException("This class should never be instantiated.");
			}

	        /// <summary>
	        /// Creates an identifier
	        /// </summary>
	        /// <remarks>
	        /// @since 4.0
	        /// </remarks>
	        [ApiVersion("2.0")]
	        protected static CalculationResultsIdentifier CreateIdentifier(string identifier)
	        {
	            // Null and empty identifiers are rejected, so identifiers created here always have
	            // a non-empty name.
	            Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);
	            return new CalculationResultsIdentifier(identifier);
	        }
	    }
	}

	/// <summary>
	/// An identification of one or several calculation results
	/// </summary>
	/// <remarks>
	/// @since 4.0
	/// </remarks>
    [Serializable]
	[PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public sealed class CalculationResultsIdentifier : IComparable<CalculationResultsIdentifier>
    {
		private readonly string name;

        [DoNotUseOutsideAssembly]
        internal CalculationResultsIdentifier(string name)
        {
            this.name = name;
        }

		/// <summary>
		/// Compares the current instance with another instance of the same type
		/// </summary>
		/// <param name="other">instance to compare to</param>
		/// <returns>the result of the comparison</returns>
        /// <remarks>
        /// @since 4.0
        /// </remarks>
        [ApiVersion("2.0")]
        public int CompareTo(CalculationResultsIdentifier other)
        {
            // Ordinal comparison; a null other sorts first, because this instance is greater.
            return other == null ? 1 : name.CompareToOrdinal(other.name);
        }

        /// <summary>
        /// Determines whether the specified CalculationResultsIdentifier is equal to the current CalculationResultsIdentifier
        /// </summary>
        /// <param name="obj">The object to compare with the current object</param>
        /// <returns>true if the objects are the same; otherwise, false</returns>
        /// <remarks>
        /// @since 4.0
        /// </remarks>
        [ApiVersion("2.0")]
        public override bool Equals(object obj)
        {
            var other = obj as CalculationResultsIdentifier;
            // Equality by name only, consistent with the ordinal hash below.
            return other != null && Equals(name, other.name);
        }


        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        /// <remarks>
        /// @since 4.0
        /// </remarks>
        [ApiVersion("2.0")]
        public override int GetHashCode()
        {
            // Null name hashes to 0, because the internal constructor does not validate the name.
            return name == null ? 0 : name.GetHashCodeOrdinal();
        }

        [DoNotUseOutsideAssembly]
        internal string Name
        {
            get { return name; }
        }
	}
}
