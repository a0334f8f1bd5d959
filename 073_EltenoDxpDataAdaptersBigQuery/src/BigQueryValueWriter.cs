/*
 * Streams BigQuery result rows into an SBDF table writer whose layout comes from the SQL query's
 * metadata. The constructor pairs each output column name with its converted value type and
 * acquires the table writer. WriteValues then maps the BigQuery schema fields onto those columns,
 * including dotted names that reach into STRUCT members, and writes every row's cells in
 * column-signature order. Each ResultColumn holds a cell index path and a string converter chosen
 * from the schema type and the BigQuery type name, and NestedColumnField follows the path into
 * nested JSON records. Conversion and structure problems come back as DataAdapterMethodError
 * values, and the first one stops writing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Google.Apis.Bigquery.v2.Data;
using log4net;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	internal sealed class BigQueryValueWriter : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger( typeof( BigQueryValueWriter ) );

		private readonly SbdfTableWriter writer;
		/// <summary>
		/// One signature per output column, in query metadata order; this is the order in which
		/// values are appended for every row.
		/// </summary>
		private readonly IList<ColumnSignature> columnSignatures;

		public BigQueryValueWriter( QueryResultWriter resultWriter, SqlQuery query, List<string> columnNames = null )
		{
			StdfTableMetadata metaData = TypeInformation.GetSbdfTableMetadata( query, new List<Type>() );
			columnNames ??= metaData.Columns.Select(column => column.Name).ToList();
			List<DataValueType> schemaTypes = metaData.Columns.Select(column => DataValueTypeConverter.ToDataValueType(column.DataType)).ToList();

			// Zip stops at the shorter list, so if a caller passes more or fewer names than the
			// metadata has columns, only the paired ones get signatures.
			this.columnSignatures = columnNames.Zip(schemaTypes, (name, schemaType) => new ColumnSignature(name, schemaType)).ToList();
			// The acquired writer is owned by this instance and released in Dispose.
			this.writer = resultWriter.AcquireSbdfTableWriter( metaData );
		}
		
		/// <summary>
		/// Returns null on success or the first error met. Cancellation is checked only after a
		/// complete row, so a row is never left half written, and the OperationCanceledException
		/// reaches the caller instead of becoming an error.
		/// </summary>
		public DataAdapterMethodError WriteValues( IEnumerable<TableRow> result, TableSchema bigQuerySchema, CancellationToken cancellationToken)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();

			void LogElapsedTime( bool success )
			{
				if ( Logger.IsDebugEnabled )
				{
					Logger.Debug( Localization.FormatInvariant( "Writing values for query {0} and took {1} ms.", success ? "succeeded" : "produced an error", stopwatch.ElapsedMilliseconds ) );
				}
			}

			try
			{
				// Built once per call. CreateValueWriter can throw DataAdapterMethodException here
				// (for example for TimeSpan), which the second catch turns into the returned
				// error.
				List<ResultColumn> resultColumns = ResultColumn.CreateColumnList( bigQuerySchema.Fields, this.columnSignatures );

				foreach ( var row in result )
				{
					foreach ( ResultColumn resultColumn in resultColumns )
					{
						// Exactly one value per column is appended for each row, so the writer's
						// column position stays aligned with the signature order.
						DataAdapterMethodError writeError = resultColumn.WriteValue(this.writer, row);
						if (writeError != null)
						{
							LogElapsedTime( false );
							return writeError;
						}
					}
					cancellationToken.ThrowIfCancellationRequested();
				}
			}
			catch (Google.GoogleApiException error)
			{
				// Failures from the Google API client become an unknown external error carrying
				// the exception message.
				Logger.Error( "Could not read rows.", error );
				LogElapsedTime(false);
				return DataAdapterMethodError.CreateUnknownExternalError( error.Message );
			}
			catch (DataAdapterMethodException exception)
			{
				// The exception already carries a complete error, so it is returned unchanged.
				Logger.WarnFormat( "Could not read rows. {0}", exception.Error.GetDetailedError());
				LogElapsedTime(false);
				return exception.Error;
			}
			LogElapsedTime( true );
			return null;
		}

		public void Dispose()
		{
			this.writer?.Dispose();
		}

		/// <summary>
		/// Binds one output column to its position in a TableRow and to a converter. A null
		/// converter means the type pair has no mapping; that error is only reported when a value
		/// is written, so an empty result reports nothing.
		/// </summary>
		private class ResultColumn
		{
			private readonly string name;
			private readonly string externalTypeName;
			private readonly Action<SbdfTableWriter, string> valueWriter;
			private readonly int index;

			protected ResultColumn( string name, string externalTypeName, int index, Action<SbdfTableWriter,string> valueWriter )
			{
				this.name = name;
				this.externalTypeName = externalTypeName;
				this.index = index;
				this.valueWriter = valueWriter;
			}

			private ResultColumn( ColumnSignature signature, string externalTypeName, int index )
				: this( signature.Name, externalTypeName, index, CreateValueWriter( signature.SchemaType, externalTypeName ) )
			{
			}

			/// <summary>
			/// Returns columns in signature order, not field order. Example: signatures [b, a.x]
			/// and fields [a STRUCT{x}, b] give b at index 1 and a.x at path [0,0], returned as [b,
			/// a.x]. A signature that no field matches makes the dictionary lookup throw
			/// KeyNotFoundException.
			/// </summary>
			public static List<ResultColumn> CreateColumnList( IList<TableFieldSchema> bigQueryFields, IList<ColumnSignature> columnSignatures )
			{
				Stopwatch stopwatch = Stopwatch.StartNew();

				var nameToResultColumn = GetNameToResultColumn( bigQueryFields, columnSignatures );
				var resultColumns = columnSignatures.Select(signature => nameToResultColumn[signature.Name]).ToList();

				if ( Logger.IsDebugEnabled )
				{
					Logger.Debug( Localization.FormatInvariant( "Mapping columns for writing values took {0} ms.", stopwatch.ElapsedMilliseconds ) );
				}

				return resultColumns;
			}

			public DataAdapterMethodError WriteValue(SbdfTableWriter writer, TableRow row)
			{
				if ( this.valueWriter == null )
				{
					return DataAdapterMethodError.CreateKnownRuntimeError( Localization.Format( Resources.Error_UnsupportedColumnType, this.externalTypeName, this.name ) );
				}

				DataAdapterMethodError error = GetValue( row, out object valueObject );
				if ( error != null )
				{
					return error;
				}

				if ( valueObject == null )
				{
					// A null cell appends the Int type's invalid value as the missing-value
					// marker, whatever the column's type.
					writer.AddValue( StdfValueType.Int.InvalidValue );
					return null;
				}

				// Non-null leaf values are treated as strings, the input form the converters are
				// registered for.
				string value = (string)valueObject;

				try
				{
					this.valueWriter.Invoke( writer, value );
				}
				catch (FormatException formatException)
				{
					Logger.Error( "Could not convert the value due to wrong format.", formatException );
					return CreateUnexpectedFormatError( value, "Could not convert the value due to wrong format." );
				}
				catch (OverflowException overflowException)
				{
					// NUMERIC overflow gets its own message naming the column; overflow on any
					// other type is reported like a format error that includes the value.
					if (this.externalTypeName == "NUMERIC")
					{
						return DataAdapterMethodError.CreateKnownRuntimeError( Localization.FormatInvariant(Resources.Error_NumericOverflow, this.name) , CreateErrorDetails(value, string.Empty));
					}
					Logger.Error( "Could not convert the value due to overflow.", overflowException );
					return CreateUnexpectedFormatError( value, "Could not convert the value due to overflow." );
				}

				return null;
			}

			/// <summary>
			/// Reads the top-level cell value; a failing index or a null cell becomes an
			/// unexpected-row-structure error that states the index.
			/// </summary>
			protected virtual DataAdapterMethodError GetValue(TableRow row, out object value)
			{
				DataAdapterMethodError GetStructureError( string details )
				{
					return DataAdapterMethodError.CreateKnownRuntimeError(
						Resources.Error_UnexpectedDataRowStructure, CreateErrorDetails( null, details ) );
				}

				value = null;

				try
				{
					value = row.F[this.index].V;
				}
				catch (IndexOutOfRangeException)
				{
					return GetStructureError( Localization.FormatInvariant( "Provided index {0} is out of range.", this.index ) );
				}
				catch (NullReferenceException)
				{
					return GetStructureError( Localization.FormatInvariant( "Expected TableCell at index {0} to be not null.", this.index ) );
				}

				return null;
			}

			/// <summary>
			/// Returns a fresh list that AppendParentInformation can prepend to; the base column's
			/// path is just its own index.
			/// </summary>
			protected virtual List<int> CreateCurrentIndexList()
			{
				return new List<int> { this.index };
			}

			protected DataAdapterMethodError CreateUnexpectedFormatError( object value, string details )
			{
				return DataAdapterMethodError.CreateKnownRuntimeError( Resources.Error_UnexpectedDataFormat, CreateErrorDetails( value?.ToString(), details ) );
			}

			/// <summary>
			/// For each field position i, an exact name match makes a leaf column at i. Otherwise
			/// signatures named "field.rest" are stripped to "rest" and matched recursively against
			/// the field's sub-fields, and the results are prefixed back. Example: field a at 0
			/// whose sub-field x sits at 2, with signature a.x, yields key a.x with path [0,2]. Two
			/// fields producing the same key make Add throw.
			/// </summary>
			private static Dictionary<string, ResultColumn> GetNameToResultColumn( IList<TableFieldSchema> bigQueryfields, IList<ColumnSignature> columnSignatures )
			{
				Dictionary<string, ResultColumn> resultColumns = new Dictionary<string, ResultColumn>();
				
				for ( int i = 0; i < bigQueryfields.Count; i++ )
				{
					TableFieldSchema bigQuerySchemaField = bigQueryfields[i];
					string fieldName = bigQuerySchemaField.Name;

					// An exact match wins, so a column literally named with a dot is never split
					// into a nested path.
					int index = columnSignatures.ToList().FindIndex(signature => signature.Name == fieldName);
					if (index != -1)
					{
						resultColumns.Add(fieldName, new ResultColumn(columnSignatures[index], bigQuerySchemaField.Type, i));
					}
					else
					{
						List<ColumnSignature> nestedSignatures = new List<ColumnSignature>();
						foreach ( var signature in columnSignatures )
						{
							string columnName = signature.Name;
							string name = columnName.StartsWith(fieldName + ".", StringComparison.InvariantCulture) ? columnName.Substring(fieldName.Length + 1) : null;
							if ( name != null )
							{
								nestedSignatures.Add(new ColumnSignature( name,  signature.SchemaType ));
							}
						}
						if ( nestedSignatures.Count != 0 )
						{
							var nestedColumns = GetNameToResultColumn( bigQuerySchemaField.Fields, nestedSignatures ).Values;

							foreach ( ResultColumn nestedColumn in nestedColumns )
							{
								ResultColumn newResultColumn = nestedColumn.AppendParentInformation( fieldName, i );
								resultColumns.Add( newResultColumn.name, newResultColumn );
							}
						}
					}
				}

				return resultColumns;
			}
			
			/// <summary>
			/// TimeSpan is rejected at once by throwing. Otherwise the converter is looked up by
			/// schema type, string source and BigQuery type name, and the result is a closure that
			/// converts and appends, or null when there is no mapping.
			/// </summary>
			private static Action<SbdfTableWriter, string> CreateValueWriter(DataValueType schemaType, string externalTypeName)
			{
				if ( schemaType == DataValueType.TimeSpan )
				{
					throw new DataAdapterMethodException( DataAdapterMethodError.CreateKnownRuntimeError( Localization.Format( Resources.Error_UnsupportedType, schemaType.TypeName ) ) );
				}

				ValueConverterKey key = new ValueConverterKey(schemaType, typeof(string), externalTypeName);
				if (BigQueryCapabilities.TypeMappings.TryGetValueConverter( key, out var valueConverter ))
				{
					return ( writer, value ) => writer.AddValue(valueConverter(value));
				}

				return null;
			}

			/// <summary>
			/// Prefixes the parent's name and field position. Example: child x with path [2] under
			/// parent a at 0 becomes a.x with [0,2]; applied again under r at 1 it becomes r.a.x
			/// with [1,0,2].
			/// </summary>
			private NestedColumnField AppendParentInformation( string parentName, int i )
			{
				string nestedName = string.Join( ".", parentName, this.name );
				var nestedIndices = this.CreateCurrentIndexList();
				nestedIndices.Insert( 0, i );

				return new NestedColumnField( nestedName, this.externalTypeName, nestedIndices, this.valueWriter );
			}

			/// <summary>
			/// Detail pairs for column, BigQuery type, value and free text, used by every error
			/// this column reports.
			/// </summary>
			private List<LocalizedKeyValuePair> CreateErrorDetails( string formattedValue, string details )
			{
				return new List<LocalizedKeyValuePair>()
				{
					new LocalizedKeyValuePair( Resources.ErrorDetails_Column, this.name ),
					new LocalizedKeyValuePair( Resources.ErrorDetails_Type, this.externalTypeName ),
					new LocalizedKeyValuePair( Resources.ErrorDetails_Value, formattedValue ),
					new LocalizedKeyValuePair( Resources.ErrorDetails, details )
				};
			}
		}
		
		/// <summary>
		/// A STRUCT member: the first index selects the top-level cell, and each further index
		/// steps into that record's JSON form {"f":[{"v":...}]}.
		/// </summary>
		private class NestedColumnField : ResultColumn
		{
			private readonly IReadOnlyList<int> indexList;

			public NestedColumnField( string name, string externalTypeName, IReadOnlyList<int> indexList, Action<SbdfTableWriter, string> valueWriter )
				: base( name, externalTypeName, indexList[0], valueWriter )
			{
				this.indexList = indexList;
			}

			protected override DataAdapterMethodError GetValue( TableRow row, out object value )
			{
				DataAdapterMethodError GetFormatError( object theValue, int r )
				{
					// r is the failing step, so indexList[r] + 1 is the smallest child count that
					// step needs.
					var details = Localization.FormatInvariant(
						"Expected value to be a JObject for STRUCT data type, jobject['f'] to have at least {0} children of type JValue.", indexList[r] + 1 );

					return CreateUnexpectedFormatError( theValue, details );
				}

				// The base call reads the top-level cell at indexList[0], so the loop below starts
				// at 1.
				DataAdapterMethodError error = base.GetValue(row, out value);
				if ( error != null )
				{
					return error;
				}
				// A null STRUCT yields null for the member, which the caller writes as a missing
				// value.
				if ( value == null )
				{
					return null;
				}

				// Example with path [0,2]: the cell 0 value must be a JObject whose f array has at
				// least three entries, and f[2].v becomes the value. A non-JObject, a short array
				// or a non-JValue leaf is reported as a format error.
				for ( int j = 1; j < this.indexList.Count; j++ )
				{
					var container = value as JObject;
					try
					{
						value = ((JValue)container["f"][indexList[j]]["v"]).Value;
					}
					catch (IndexOutOfRangeException)
					{
						return GetFormatError( value, j );
					}
					catch (InvalidCastException)
					{
						return GetFormatError( value, j );
					}
					catch (NullReferenceException)
					{
						return GetFormatError( value, j );
					}
				}
				return null;
			}

			protected override List<int> CreateCurrentIndexList()
			{
				// A copy, so the caller's Insert does not change this column's own path.
				return new List<int>( this.indexList );
			}
		}

		/// <summary>
		/// A column name, possibly dotted for STRUCT members, paired with the value type expected
		/// for it.
		/// </summary>
		private class ColumnSignature
		{
			public ColumnSignature( string name, DataValueType shemaType )
			{
				this.Name = name;
				this.SchemaType = shemaType;
			}

			public string Name { get; }
			public DataValueType SchemaType { get; }
		}
	}
}
