/*
 * Holds the settings of a data function output that adds the function's result rows to a data
 * table, and applies them when the function runs. The settings are the target table, the column
 * map, the ignored columns, the row-source column and its two values, the replace flag and an
 * optional producer to add the rows to. The public constructor stores them as undoable or
 * read-only properties, and the serialization pair writes and reads them back. UpdateResult does
 * the work in one of two modes. In add mode it wraps the result in a new ExternalColumnProducer,
 * calls AddRows with settings chosen by GenerateAddRowsSettings, and keeps that producer in
 * ProducerReference. In replace mode a later update pushes the new result into that stored
 * producer, and ProvideDependencies and AddDataHistory use the same split.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// An implementation of a rows output.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(34, 0)]
	[PersistenceCompatibilityFieldAdded(34, 0, "ProducerToAddRowsToReference", typeof(UndoableCrossReferenceProperty<DataColumnProducer>))]
	sealed class RowsOutputImpl : DataFunctionOutputImpl, IHasExternalProducerReference
	{
		/// <summary>
		/// Cross-reference property for the target table; it may read as null, which every method
		/// below checks before using the table.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> tableReference;
		private readonly ImmutableDictionary<DataColumnSignature, DataColumnSignature> map;
		private readonly ImmutableList<DataColumnSignature> ignoredColumns;
		private readonly string rowSourceColumnName;
		private readonly string newRowSourceValue;
		private readonly string originalRowSourceValue;
		/// <summary>
		/// Chooses between the modes: when true, any update after the first sets the new result
		/// into the producer from the first run instead of adding another batch of rows.
		/// </summary>
		private readonly bool replaceRowsWhenReExecute;
		/// <summary>
		/// Null until the first add in UpdateResult or a SetProducerReference call; its being null
		/// is what keeps UpdateResult and ProvideDependencies in add mode.
		/// </summary>
		private readonly UndoableProperty<ExternalProducerReference> producerReference;
		/// <summary>
		/// Optional producer that receives the rows; when null, rows go to the target table's own
		/// producer.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataColumnProducer> producerToAddRowsToReference;

		/// <summary>
		///  Defines names that can be used when subscribing the the property events.
		/// </summary>
		public new abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
		{
			/// <summary>
			/// Defines the name that can be used when subscribing to property events for the
			/// <see cref="TableReference"/> property.
			/// </summary>
			public static new readonly PropertyName TableReference = CreatePropertyName("TableReference");
		}

		/// <summary>
		/// These names are the keys passed to the serialize and deserialize calls below, so
		/// renaming one stops saved documents from reading that value back.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName OriginalRowSourceValue = CreatePropertyName("OriginalRowSourceValue");
			public static readonly PropertyName NewRowSourceValue = CreatePropertyName("NewRowSourceValue");
			public static readonly PropertyName RowSourceColumnName = CreatePropertyName("RowSourceColumnName");
			public static readonly PropertyName IgnoredColumns = CreatePropertyName("IgnoredColumns");
			public static readonly PropertyName Map = CreatePropertyName("Map");
			public static readonly PropertyName ReplaceRowsWhenReexecute = CreatePropertyName("ReplaceRowsWhenReexecute");
			public static readonly PropertyName ProducerToAddRowsToReference = CreatePropertyName("ProducerToAddRowsToReference");
			public static readonly PropertyName ResultProducerReference = CreatePropertyName("ResultProducerReference");
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(RowsOutputImpl));

		/// <summary>
		/// Empty map and empty strings give automatic matching with no row-source column, replace
		/// mode on, and no transformations, input parameter or producer to add rows to.
		/// </summary>
		public RowsOutputImpl(DataTable table)
			: this(table, new Dictionary<DataColumnSignature, DataColumnSignature>(), new List<DataColumnSignature>(),
				string.Empty, string.Empty, string.Empty, null, true, null,
				null)
		{
		}

		public RowsOutputImpl(DataTable table, IDictionary<DataColumnSignature, DataColumnSignature> map,
			IEnumerable<DataColumnSignature> ignoredColumns, string rowSourceColumn, string newRowSourceValue,
			string originalRowSourceValue, IEnumerable<DataTransformation> transformations, bool replaceRowsWhenReExecute,
			InputParameter inputParameterToAdaptSelectionsFrom, DataColumnProducer producerToAddRowsTo
		)
			: base(transformations, inputParameterToAdaptSelectionsFrom)
		{
			Robustness.ValidateArgumentNotNull("table", table);
			// Logging only; it checks the map and ignored columns for null because, unlike the
			// table, they are not validated.
			if (log.IsDebugEnabled)
			{
				if (producerToAddRowsTo != null)
				{
					log.DebugFormat("Creating rows output on producer '{0}' in table '{1}'.",
						producerToAddRowsTo.DocumentNodeId, table.Name);
				}
				else
				{
					log.DebugFormat("Creating rows output for table '{0}'.", table.Name);
				}

				if (map != null && map.Count > 0)
				{
					log.Debug("Mapping columns:");
					foreach (var kvp in map)
					{
						log.DebugFormat("'{0}' = '{1}'", kvp.Key.Name, kvp.Value.Name);
					}
				}

				if (ignoredColumns != null)
				{
					foreach (var column in ignoredColumns)
					{
						log.DebugFormat("Ignoring column: '{0}'.", column.Name);
					}
				}

				if (!string.IsNullOrEmpty(newRowSourceValue))
				{
					log.DebugFormat("New rows value: '{0}'.", newRowSourceValue);
				}

				if (!string.IsNullOrEmpty(originalRowSourceValue))
				{
					log.DebugFormat("Original rows value: '{0}'.", originalRowSourceValue);
				}

				if (!string.IsNullOrEmpty(rowSourceColumn))
				{
					log.DebugFormat("Row source column: '{0}'.", rowSourceColumn);
				}

				if (replaceRowsWhenReExecute)
				{
					log.Debug("Replacing rows when re-executing.");
				}
			}


			// The table and producer go into undoable properties so that changing them takes part
			// in undo; producerToAddRowsTo may be null.
			CreateProperty(PropertyNames.TableReference, out tableReference, table);
			CreateProperty(PrivatePropertyNames.ProducerToAddRowsToReference, out producerToAddRowsToReference,
				producerToAddRowsTo);

			// Copies the entries into an immutable dictionary, so later changes to the caller's
			// dictionary have no effect; a null map becomes empty and turns on UseAutomaticMatch.
			var mapsBuilder = new ImmutableDictionaryBuilder<DataColumnSignature, DataColumnSignature>();
			if (map != null)
			{
				mapsBuilder.AddRange(map);
			}
			CreateReadOnlyProperty(PrivatePropertyNames.Map, mapsBuilder.Build(), out this.map);

			// Same copy for ignored columns; null becomes an empty list.
			ImmutableListBuilder<DataColumnSignature> builder = new ImmutableListBuilder<DataColumnSignature>();
			if (ignoredColumns != null)
			{
				builder.AddRange(ignoredColumns);
			}
			CreateReadOnlyProperty(PrivatePropertyNames.IgnoredColumns, builder.Build(), out this.ignoredColumns);

			CreateReadOnlyProperty(PrivatePropertyNames.ReplaceRowsWhenReexecute,
				replaceRowsWhenReExecute, out this.replaceRowsWhenReExecute);

			CreateReadOnlyProperty(PrivatePropertyNames.RowSourceColumnName,
				rowSourceColumn, out rowSourceColumnName);

			CreateReadOnlyProperty(PrivatePropertyNames.NewRowSourceValue,
				newRowSourceValue, out this.newRowSourceValue);

			CreateReadOnlyProperty(PrivatePropertyNames.OriginalRowSourceValue,
				originalRowSourceValue, out this.originalRowSourceValue);

			// The result producer reference starts empty; the first UpdateResult or
			// SetProducerReference fills it.
			CreateProperty(PropertyNames.Reference, out producerReference, null);
		}

		private RowsOutputImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Each value is read with the same property name that GetObjectData wrote it under.
			DeserializeProperty(info, context, PropertyNames.TableReference, out tableReference);

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowSourceColumnName, out rowSourceColumnName);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.OriginalRowSourceValue, out originalRowSourceValue);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NewRowSourceValue, out newRowSourceValue);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Map, out map);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.IgnoredColumns, out ignoredColumns);

			DeserializeProperty(info, context, DataFunctionOutputImpl.PropertyNames.Reference, out producerReference);

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ReplaceRowsWhenReexecute, out replaceRowsWhenReExecute);

			var persistingVersion = GetPersistedVersion(info, context, typeof(RowsOutputImpl));
			// Documents saved before version 34 have no producer-to-add-rows-to field, so it is
			// created as null and rows go to the table's own producer, as they did then.
			if (persistingVersion.IsLessThan(34, 0))
			{
				CreateProperty(PrivatePropertyNames.ProducerToAddRowsToReference, out producerToAddRowsToReference, null);
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.ProducerToAddRowsToReference, out producerToAddRowsToReference);
			}
		}

		public DataTable TableReference { get { return tableReference.Value; } }

		public DataColumnProducer ProducerToAddRowsToReference { get { return producerToAddRowsToReference.Value; } }

		public IDictionary<DataColumnSignature, DataColumnSignature> Map { get { return map; } }

		public IList<DataColumnSignature> IgnoredColumns { get { return ignoredColumns; } }

		public bool ReplaceRowsWhenUpdating { get { return replaceRowsWhenReExecute; } }

		public string RowSourceColumn { get { return rowSourceColumnName; } }

		public string NewRowSourceValue { get { return newRowSourceValue; } }

		public string OriginalRowSourceValue { get { return originalRowSourceValue; } }

		internal override MapperReference Reference
		{
			get { return ProducerReference; }
		}

		/// <summary>
		/// True whenever the map is empty, for example after the single-table constructor;
		/// GenerateAddRowsSettings then ignores the row-source settings.
		/// </summary>
		private bool UseAutomaticMatch
		{
			get { return map.Count == 0; }
		}

		public ExternalProducerReference ProducerReference
		{
			get { return producerReference.Value; }
			private set { producerReference.Value = value; }
		}

		/// <summary>
		/// Can be called only once: if a reference already exists, it throws
		/// InvalidOperationException rather than replacing it.
		/// </summary>
		public void SetProducerReference(Producers.ExternalColumnProducer producer)
		{
			if (ProducerReference != null)
			{
				throw new InvalidOperationException("Producer reference has already been set");
			}
			ProducerReference = new ExternalProducerReference(producer);
		}

		internal override void AddDataHistory(DataHistoryBuilder outputEntry)
		{
			// In replace mode the history describes the table as defined by the stored producer;
			// otherwise it lists the target table name, or None when the table is gone, and the
			// re-execution behavior.
			if (replaceRowsWhenReExecute)
			{
				AddTableDefiningProducerDataHistory(outputEntry, TableReference?.Name, ProducerReference);
			}
			else
			{
				outputEntry.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_AddingRowsToTable,
					TableReference?.Name ?? Elteno.Dxp.Data.Properties.Resources.None);
				outputEntry.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_ReexecutionBehavior,
					replaceRowsWhenReExecute
						? Elteno.Dxp.Data.Properties.Resources.DataTableHistory_ReplaceAddedRowsWhenReExecuting
						: Elteno.Dxp.Data.Properties.Resources.DataTableHistory_AddNewRowsWhenReExecuting);
			}
			this.AddDefaultDataHistoryInformation(outputEntry);
		}

		internal override DataFunctionOutput CreateOutputMapping()
		{
			return new RowsOutput(this);
		}

		/// <summary>
		/// In add mode (no stored producer, or replace off), the output depends on the producer
		/// that receives the rows: the explicit one if set, else the table's producer. In replace
		/// mode only the stored producer is listed for replacement, and only while its reference
		/// still resolves.
		/// </summary>
		internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo,
			HashSet<IDependentComponent> producersToReplaceDependencies)
		{
			if (ProducerReference == null || !replaceRowsWhenReExecute)
			{
				if (ProducerToAddRowsToReference != null)
				{
					producersToAddDependenciesTo.Add(ProducerToAddRowsToReference);
				}
				else if (TableReference != null)
				{
					producersToAddDependenciesTo.Add(TableReference.Producer);
				}
			}
			else
			{
				if (ProducerReference.HasReference)
				{
					producersToReplaceDependencies.Add(ProducerReference.Producer);
				}
			}
		}

		/// <summary>
		/// With replace on, the first call adds rows because nothing is stored yet, and later calls
		/// take the replace branch. With replace off, every call adds a new batch. If the table is
		/// missing, or the stored producer is gone or cannot be updated, nothing happens.
		/// </summary>
		internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
		{
			if (ProducerReference == null || !replaceRowsWhenReExecute)
			{
				log.Debug("Adding new rows.");
				if (TableReference != null)
				{
					// The cycle check runs only for automatically updating functions; if the
					// table's producer already depends on this function, the add is refused with
					// the cycle message.
					if (function.UpdateBehavior == DataFunctionUpdateBehavior.Automatic && DataManager.IsCyclic(function, TableReference.Producer, out var cyclicityMessage))
					{
						throw ExceptionHelper.InvalidOperation(cyclicityMessage);
					}
					var producer = new ExternalColumnProducer(result, function, null);
					var settings = GenerateAddRowsSettings();
					TableReference.AddRows(
						ProducerToAddRowsToReference ?? TableReference.Producer, producer,
						settings);
					// Storing the new producer is what switches the next call to the replace
					// branch when replace mode is on; with it off, each call overwrites the
					// reference with the newest batch.
					ProducerReference = new ExternalProducerReference(producer);
				}
			}
			else if (ProducerReference.Producer != null && ProducerReference.Producer.CanBeUpdated())
			{
				log.Debug("Replacing previously added rows.");
				ProducerReference.Producer.Set(result);
			}
		}

		/// <summary>
		/// Sets the table's Refreshing flag and returns the action that clears it; the caller must
		/// run that action when the refresh ends. Without a table both steps do nothing.
		/// </summary>
		internal override Action SetRefreshing()
		{
			if (TableReference == null)
			{
				return () => { };
			}
			TableReference.Refreshing = true;
			// Held through a handle so that the clearing action acts only on a table that is still
			// an attached live node when it runs.
			var currentTableReference = new DocumentNodeHandle<DataTable>(TableReference);
			return () =>
			{
				var currentTable = currentTableReference.AttachedLiveNode;
				if (currentTable != null)
				{
					currentTable.Refreshing = false;
				}
			};
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, tableReference);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowSourceColumnName, rowSourceColumnName);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.OriginalRowSourceValue, originalRowSourceValue);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NewRowSourceValue, newRowSourceValue);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Map, map);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.IgnoredColumns, ignoredColumns);
			SerializeProperty(info, context, producerReference);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ReplaceRowsWhenReexecute, replaceRowsWhenReExecute);
			// The producer-to-add-rows-to field is written only for version 34 or later, matching
			// the version check on the read side.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(34, 0))
			{
				SerializeProperty(info, context, producerToAddRowsToReference);
			}
		}

		/// <summary>
		/// Picks one of four AddRowsSettings forms. An empty map uses automatic matching. A map
		/// with no row-source column maps columns only. A row-source column with no original value
		/// adds only the new value. Setting all three adds both values. For example, a non-empty
		/// map with column "Source", new value "Added" and an empty original value takes the third
		/// branch.
		/// </summary>
		private AddRowsSettings GenerateAddRowsSettings()
		{
			AddRowsSettings settings;
			if (UseAutomaticMatch)
			{
				log.Debug("Using automatic match for add rows.");
				settings = new AddRowsSettings(map, ignoredColumns, true);
			}
			else if (string.IsNullOrEmpty(rowSourceColumnName))
			{
				// No need to set new or original row source value as well since
				// they only have a meaning when there is a row source column.
				log.Debug("Using manual match with no source column.");
				settings = new AddRowsSettings(map, ignoredColumns);
			}
			else if (string.IsNullOrEmpty(originalRowSourceValue))
			{
				log.Debug("Using manual match with an existing source column.");
				settings = new AddRowsSettings(map, ignoredColumns, rowSourceColumnName, newRowSourceValue);
			}
			else
			{
				log.Debug("Using manual match with a new source column.");
				settings = new AddRowsSettings(map, ignoredColumns, rowSourceColumnName, newRowSourceValue,
					originalRowSourceValue);
			}

			return settings;
		}
	}
}
