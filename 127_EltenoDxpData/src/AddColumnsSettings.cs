using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Describes how to calculate the "stack" of columns to be pulled in from a data source.  The data source,
	/// or table, to be used to build the "stack" is specified elsewhere when this object is used, for
	/// example as an argument to <see cref="DataTableExtensions.AddColumns(DataTable, DataSelection, AddColumnsSettings)"/>.
	/// </summary>
	///
	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification="This is an immutable type, all arguments to the constructor of this type are validated to not be null (or contain nulls)")]
	[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification="These fields are immutable and do not need to be disposed.")]
	[Immutable]
	[Serializable]
	[PersistenceVersion(31, 0)]
	[PersistenceCompatibilityFieldRemovedAttribute(31, 0, "map", typeof(Dictionary<DataColumnSignature, DataColumnSignature>))]
	[PersistenceCompatibilityFieldAdded(31, 0, "map", typeof(ImmutableDictionary<DataColumnSignature, DataColumnSignature>))]
	[PersistenceCompatibilityFieldRemovedAttribute(31, 0, "ignoredColumns", typeof(List<DataColumnSignature>))]
	[PersistenceCompatibilityFieldAdded(31, 0, "ignoredColumns", typeof(ImmutableList<DataColumnSignature>))]
	[ApiVersion("2.0")]
	public sealed class AddColumnsSettings : ISerializable
	{
		/// <summary>
		/// These two fields are not readonly because the legacy deserialization path assigns them
		/// in a callback after the constructor has run.
		/// </summary>
		private ImmutableDictionary<DataColumnSignature, DataColumnSignature> map;
		private ImmutableList<DataColumnSignature> ignoredColumns;
		private readonly JoinType joinType;
		private readonly bool performAutomaticMatch;
		private readonly bool treatEmptyValuesAsEqual;

		/// <summary>
		/// Creates an AddColumnsSettings using an exiting map containing the join criterias. Note that Date is not supported in calculation
		/// criterias. The map can search for value equlity using the <paramref name="joinType"/> parameter.
		/// </summary>
		/// <param name="map">The join on <see cref="Histogram">columns</see> mapping.</param>
		/// <param name="joinType">The type of join to perform, simple or full.</param>
		/// <param name="ignoredColumns">The "stack" columns to ignore.</param>
		///
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="map"/> is null.
		/// </exception>
		[ApiVersion("2.0")]
		public AddColumnsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, JoinType joinType, IEnumerable<DataColumnSignature> ignoredColumns) : this(map, joinType, ignoredColumns, false, false)
		{
		}

		/// <summary>
		/// Creates an AddColumnsSettings using an exiting map containing the join criterias. Note that Date is not supported in calculation
		/// criterias. The map can search for value equlity using the <paramref name="joinType"/> parameter.
		/// </summary>
		/// <param name="map">The join on <see cref="Histogram">columns</see> mapping.</param>
		/// <param name="joinType">The type of join to perform, simple or full.</param>
		/// <param name="ignoredColumns">The "stack" columns to ignore.</param>
		///
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="map"/> is null.
		/// </exception>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, JoinType joinType, IEnumerable<DataColumnSignature> ignoredColumns, bool treatEmptyValuesAsEqual) : this(map, joinType, ignoredColumns, false, treatEmptyValuesAsEqual)
		{
		}

		/// <summary>
		/// Creates an AddColumnsSettings using automatically generated criterias. Note that Date is not supported in calculation criterias.
		/// Automatically generated criterias are based on what columns have equal names in the two tables, e.g. the automatic match algorithm.
		/// </summary>
		/// <param name="table">The table to automatically match towards.</param>
		/// <param name="dataSource">The data source which will add columns.</param>
		/// <param name="joinType">The type of join to perform, simple or full.</param>
		///
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="table"/> or <paramref name="dataSource"/> is null.
		/// </exception>
		[ApiVersion("2.0")]
		public AddColumnsSettings(DataTable table, DataSource dataSource, JoinType joinType) : this(table, dataSource, joinType, false, false)
		{
		}

		/// <summary>
		/// Creates an AddColumnsSettings using automatically generated criterias. Note that Date is not supported in calculation criterias.
		/// Automatically generated criterias are based on what columns have equal names in the two tables, e.g. the automatic match algorithm.
		/// </summary>
		/// <param name="table">The table to automatically match towards.</param>
		/// <param name="dataSource">The data source which will add columns.</param>
		/// <param name="joinType">The type of join to perform, simple or full.</param>
		///
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="table"/> or <paramref name="dataSource"/> is null.
		/// </exception>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings(DataTable table, DataSource dataSource, JoinType joinType, bool treatEmptyValuesAsEqual) : this(table, dataSource, joinType, false, treatEmptyValuesAsEqual)
		{
		}


		/// <summary>
		/// The map is computed by name matching when the object is built. performAutomaticMatch
		/// only records a flag, and the public overloads always pass false.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal AddColumnsSettings(DataTable table, DataSource dataSource, JoinType joinType, bool performAutomaticMatch, bool treatEmptyValuesAsEqual)
			: this(AutomaticMatch(table, dataSource), joinType, new List<DataColumnSignature>(), performAutomaticMatch, treatEmptyValuesAsEqual)
		{
		}

		internal AddColumnsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, JoinType joinType, IEnumerable<DataColumnSignature> ignoredColumns, bool performAutomaticMatch, bool treatEmptyValuesAsEqual)
		{
			Robustness.ValidateArgumentNotNull("map", map);

			// Every key and value column must have a simple data type. Otherwise an exception is
			// thrown and no object is created.
			foreach (var column in map)
			{
				if (!column.Key.DataType.IsSimple)
				{
					throw ExceptionHelper.Argument("Add columns cannot join on a column with datatype: {0}", column.Key.DataType);
				}
				if (!column.Value.DataType.IsSimple)
				{
					throw ExceptionHelper.Argument("Add columns cannot join on a column with datatype: {0}", column.Value.DataType);
				}
			}

			// The map is copied into an immutable dictionary, so later changes to the caller's
			// dictionary are not seen here.
			this.map = new ImmutableDictionary<DataColumnSignature, DataColumnSignature>(map);
			this.joinType = joinType;
			// A null ignoredColumns is accepted and treated as an empty list.
			this.ignoredColumns = new ImmutableList<DataColumnSignature>(ignoredColumns ?? new List<DataColumnSignature>());
			this.performAutomaticMatch = performAutomaticMatch;
			this.treatEmptyValuesAsEqual = treatEmptyValuesAsEqual;
		}

		private AddColumnsSettings(SerializationInfo info, StreamingContext context)
		{
			joinType = (JoinType)info.GetValue("joinType", typeof(JoinType));
			performAutomaticMatch = info.GetBoolean("performAutomaticMatch");
			// The persisted version decides which field types to read and whether isMatchOnNull is
			// present.
			var persistedVersion = context.GetPersistedVersion(info, typeof(AddColumnsSettings));
			// Data from before 31.0 stored mutable collections. They are converted only after
			// deserialization ends, presumably so their contents are filled first, which leaves
			// map and ignoredColumns null until the callback runs.
			if (persistedVersion.IsLessThan(31, 0))
			{
				Dictionary<DataColumnSignature, DataColumnSignature> serializedMap = info.GetValue<Dictionary<DataColumnSignature, DataColumnSignature>>("map");
				List<DataColumnSignature> serializedIgnoredColumns = info.GetValue<List<DataColumnSignature>>("ignoredColumns");
				DeserializationContext.AddPostDeserializationCallback(context, () => 
				{
					map = new ImmutableDictionary<DataColumnSignature, DataColumnSignature>(serializedMap);
					ignoredColumns = new ImmutableList<DataColumnSignature>(serializedIgnoredColumns);
				});
			}
			else
			{
				map = info.GetValue<ImmutableDictionary<DataColumnSignature, DataColumnSignature>>("map");
				ignoredColumns = info.GetValue<ImmutableList<DataColumnSignature>>("ignoredColumns");
			}

			// Streams older than 13.0 carry no "isMatchOnNull", so the setting defaults to false.
			treatEmptyValuesAsEqual = persistedVersion.GreaterThanOrEqual(13, 0) ? info.GetBoolean("isMatchOnNull") : false;
		}
		/// <summary>
		/// Returns the columns that are used as criterias when generating the new columns in DataTable.
		/// </summary>
		/// <returns>The criterias.</returns>
		public IDictionary<DataColumnSignature, DataColumnSignature> Map
		{
			[ApiVersion("7.10.0")]
			get
			{
				// The value returned is the immutable dictionary, so callers cannot change this
				// instance through the IDictionary interface.
				return this.map; 
			}
		}

		/// <summary>
		/// Returns the columns in the data source that are to be ignored.
		/// </summary>
		/// <returns>The columns to ignore.</returns>
		public IReadOnlyList<DataColumnSignature> IgnoredColumns
		{ 
			[ApiVersion("7.10.0")]
			get 
			{ 
				return this.ignoredColumns; 
			} 
		}

		/// <summary>
		/// Returns the join type used to calculate the newly generated columns in DataTable.
		/// </summary>
		/// <returns>The join type.</returns>
		public JoinType JoinType
		{
			[ApiVersion("7.10.0")]
			get
			{
				return this.joinType;
			}
		}

		/// <summary>
		/// Returns if missing DataValues should be treated as equal when generating the new columns in DataTable.
		/// A DataValue is considered missing if it fulfills <see cref="DataValueExtensions.ShouldBeTreatedAsMissing(DataValue)"/>.
		/// </summary>
		/// <returns>True if DataValues should be treated as equal, false if not.</returns>
		public bool TreatEmptyValuesAsEqual
		{
			[ApiVersion("7.10.0")]
			get
			{
				return this.treatEmptyValuesAsEqual;
			}
		}

		/// <summary>
		/// Returns whether automatic matching should be performed.
		/// </summary>
		/// <returns>True if automatic matching should be performed, otherwise false.</returns>
		internal bool PerformAutomaticMatch
		{
			get
			{
				return this.performAutomaticMatch;
			}
		}

		/// <summary>
		/// Creates a new settings that uses the given join criteria instead of the current one.
		/// Automatic matching is turned off in the new settings.
		/// </summary>
		///
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="map"/> is null.
		/// </exception>
		///
		/// <param name="map">The join criterias to join the data table with the data source on.</param>
		///
		/// <returns>
		/// A copy of the current Settings where the map has been replaced.
		/// </returns>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings WithMap(IDictionary<DataColumnSignature, DataColumnSignature> map)
		{
			// Replacing the map always clears performAutomaticMatch, because the new criteria no
			// longer come from automatic matching.
			return new AddColumnsSettings(map, this.JoinType, this.ignoredColumns, false, this.treatEmptyValuesAsEqual);
		}

		/// <summary>
		/// Creates a new add columns settings replacing its ignored columns with the given <paramref name="ignoredColumns"/> collection.
		/// </summary>
		/// <param name="ignoredColumns">The new columns to ignore.</param>
		/// <returns>A new settings with the ignored columns set to <paramref name="ignoredColumns"/>.</returns>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings WithIgnoredColumns(IEnumerable<DataColumnSignature> ignoredColumns)
		{
			// Unlike WithMap, this keeps performAutomaticMatch as it is.
			return new AddColumnsSettings(this.map, this.JoinType, ignoredColumns, this.performAutomaticMatch, this.treatEmptyValuesAsEqual);
		}

		/// <summary>
		/// Creates an AddColumnsSettings with the new join type.
		/// </summary>
		///
		/// <param name="joinType">The join type to use on the new add columns settings.</param>
		///
		/// <returns>A copy of the current Settings where join type has been changed.</returns>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings WithJoinType(JoinType joinType)
		{
			return new AddColumnsSettings(this.map, joinType, this.ignoredColumns, this.performAutomaticMatch, this.treatEmptyValuesAsEqual);
		}

		/// <summary>
		/// Creates an AddColumnsSettings with the new treatment of mising DataValues.
		/// </summary>
		///
		/// <param name="treatEmptyValuesAsEqual">If true, missing DataValues will be treated as equal.</param>
		///
		/// <returns>A copy of the current Settings where settings for creating new columns has been changed.</returns>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings WithTreatEmptyValuesAsEqual(bool treatEmptyValuesAsEqual)
		{
			return new AddColumnsSettings(this.map, this.JoinType, this.ignoredColumns, this.performAutomaticMatch, treatEmptyValuesAsEqual);
		}

		/// <summary>
		/// Adds the custom object data.
		/// </summary>
		[ApiVersion("3.1.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("joinType", joinType);
			info.AddValue("performAutomaticMatch", performAutomaticMatch);
			// The key "isMatchOnNull" is the persisted name of treatEmptyValuesAsEqual. Renaming
			// it would break reading in the constructor.
			info.AddValue("isMatchOnNull", treatEmptyValuesAsEqual);
			// Writing for a version below 31.0 converts the fields to a Dictionary and a List so
			// that older readers find the types they expect under the same keys.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(31, 0))
			{
				info.AddValue("map", map);
				info.AddValue("ignoredColumns", ignoredColumns);
			}
			else
			{
				info.AddValue("map", new Dictionary<DataColumnSignature, DataColumnSignature>(map));
				info.AddValue("ignoredColumns", new List<DataColumnSignature>(ignoredColumns));
			}
		}

		[DoNotUseOutsideAssembly]
		internal static Dictionary<DataColumnSignature, DataColumnSignature> AutomaticMatch(DataTable table, DataSource dataSource)
		{
			return DataColumnSignature.AutomaticMatch(table, dataSource, true);
		}

		internal AddColumnsSettings ReplaceMap(Dictionary<DataColumnSignature, DataColumnSignature> newMap)
		{
			// This keeps PerformAutomaticMatch, unlike WithMap, which clears it.
			return new AddColumnsSettings(newMap, this.JoinType, this.IgnoredColumns, this.PerformAutomaticMatch, this.TreatEmptyValuesAsEqual);
		}
	}
}
