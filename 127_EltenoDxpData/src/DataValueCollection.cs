using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
/// <summary>
/// Represents a read-only collection of <see cref="DataValue"/> instances.
/// </summary>
[Serializable]
[ApiVersion("2.0")]
[PersistenceVersion(2, 0)]
public abstract class DataValueCollection : ISerializable
{
    /// <summary>
    /// Gets the data type of this <see cref="DataValueCollection"/>.
    /// </summary>
    /// <seealso cref="DataType"/>
    public abstract DataType DataType { [ApiVersion("2.0")] get; }


    /// <summary>
    /// Checks whether the value for a specified index references an invalid value. Null and undefined are considered
    /// invalid values.
    /// </summary>
    /// <param name="rowIndex">
    /// The index of the row for which the value will be checked.
    /// </param>
    /// <returns>
    /// <c>True</c> if the value for the specified row index references an invalid value
    /// otherwise <c>False</c>.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown if the <paramref name="rowIndex"/> specified is greater than <see cref="Count"/>.
    /// </exception>
    [ApiVersion("2.0")]
    [Obsolete("For performance reasons use a DataValueCursor instead. See DataValueCursor.Create and DataTable.GetRows.", false)]
    public abstract bool IsInvalid(int rowIndex);

    /// <summary>
    /// Gets the index set with all the indexes that points to invalid values.
    /// </summary>
    /// <remarks>
    /// This returns an empty index set if there are no invalid values.
    /// </remarks>
    public abstract IndexSet InvalidRows { [ApiVersion("2.0")] get; }

    /// <summary>
    /// Gets the index set with all the indexes that points to valid values.
    /// </summary>
    /// <remarks>
    /// This returns an empty index set if there are no valid values.
    /// </remarks>
    public abstract IndexSet ValidRows { [ApiVersion("2.0")] get; }
    

    /// <summary>
    /// Gets the <see cref="DataValue"/> for a specified row index.
    /// </summary>
    /// <param name="rowIndex">
    /// The index of the row for which the <see cref="DataValue"/> will be retrieved.
    /// </param>
    /// <returns>
    /// The <see cref="DataValue"/> instance for the specified row index.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown if the <paramref name="rowIndex"/> specified is greater than <see cref="Count"/>.
    /// </exception>
    [ApiVersion("2.0")]
    [Obsolete("For performance reasons use a DataValueCursor instead. See DataValueCursor.Create and DataTable.GetRows.", false)]
    public abstract DataValue GetValue(int rowIndex);

    /// <summary>
    /// Gets the numeric <see cref="DataValue"/> for a specified row index.
    /// </summary>
    /// <param name="rowIndex">
    /// The index of the row for which the <see cref="DataValue"/> will be retrieved.
    /// </param>
    /// <returns>
    /// The numeric <see cref="DataValue"/> instance for the specified row index.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown if the <paramref name="rowIndex"/> specified is greater than <see cref="Count"/>.
    /// </exception>
    [ApiVersion("2.0")]
    [Obsolete("For performance reasons use a numeric DataValueCursor instead. See DataValueCursor.CreateNumeric and DataTable.GetRows.", false)]
    public abstract DataValue<double> GetNumericValue(int rowIndex);


    /// <summary>
    /// Finds the minimum and maximum numeric values of the specified rows in this collection.
    /// </summary>
    /// <param name="rowIndexes">
    /// An <see cref="IndexSet"/> containing the indexes of the rows to find minimum and maximum values of.
    /// </param>
    /// <returns>
    /// A <see cref="Range"/> describing the minimum and maximum values.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <paramref name="rowIndexes"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown if the number of rows in <paramref name="rowIndexes"/> is greater than <see cref="Count"/>.
    /// </exception>
    [ApiVersion("2.0")]
    public abstract Range FindNumericRange(IndexSet rowIndexes);


    /// <summary>
    /// Finds all rows in the specified numeric range.
    /// </summary>
    /// <param name="range">
    /// A <see cref="Range"/> to include.
    /// </param>
    /// <param name="includeEmpty">
    /// Whether rows with invalid values should be included. Empty or white space entries are considered invalid as 
    /// well.
    /// </param>
    /// <returns>
    /// An <see cref="IndexSet"/> containing the specific search result.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <paramref name="range"/> is <c>null</c>.
    /// </exception>
    [ApiVersion("2.0")]
    public abstract IndexSet FindRowsInNumericRange(Range range, bool includeEmpty);


    /// <summary>
    /// Returns the value for the particular row, formatted using the specified formatter.
    /// </summary>
    /// <param name="rowIndex">
    /// The row to retrieve the value of.
    /// </param>
    /// <param name="formatter">
    /// The formatter to use to retrieve the value as a string.
    /// </param>
    /// <returns>
    /// The formatted value.
    /// </returns>
    [ApiVersion("2.0")]
    [Obsolete("For performance reasons use a formatted DataValueCursor instead. See DataValueCursor.CreateFormatted and DataTable.GetRows.", false)]
    public abstract string GetFormattedValue(int rowIndex, IDataFormatter formatter);


    /// <summary>
    /// Returns the largest <see cref="DataValue"/> for the specified row indexes.
    /// </summary>
    /// <param name="rowIndexes">
    /// The row indexes to analyze.
    /// </param>
    /// <returns>
    /// The largest <see cref="DataValue"/> for the specified rows.
    /// </returns>
    [ApiVersion("2.0")]
    public abstract DataValue GetMaxValue(IEnumerable<int> rowIndexes);


    /// <summary>
    /// Returns the smallest <see cref="DataValue"/> for the specified row indexes.
    /// </summary>
    /// <param name="rowIndexes">
    /// The row indexes to analyze.
    /// </param>
    /// <returns>
    /// The smallest <see cref="DataValue"/> for the specified rows.
    /// </returns>
    [ApiVersion("2.0")]
    public abstract DataValue GetMinValue(IEnumerable<int> rowIndexes);


    /// <summary>
    /// Returns the largest numeric <see cref="DataValue"/> for the specified row indexes.
    /// </summary>
    /// <param name="rowIndexes">
    /// The row indexes to analyze.
    /// </param>
    /// <returns>
    /// The largest numeric <see cref="DataValue"/> for the specified rows.
    /// </returns>
    [ApiVersion("2.0")]
    public abstract DataValue<double> GetMaxNumericValue(IEnumerable<int> rowIndexes);


    /// <summary>
    /// Returns the smallest numeric <see cref="DataValue"/> for the specified row indexes.
    /// </summary>
    /// <param name="rowIndexes">
    /// The row indexes to analyze.
    /// </param>
    /// <returns>
    /// The smallest numeric <see cref="DataValue"/> for the specified rows.
    /// </returns>
    [ApiVersion("2.0")]
    public abstract DataValue<double> GetMinNumericValue(IEnumerable<int> rowIndexes);


    /// <summary>
    /// Gets an enumerator that can be used to iterate through this collection.
    /// 
    /// Note that the enumerator will create <see cref="DataValue"/>
    /// instances for each iteration.
    /// </summary>
    /// <returns>
    /// A new enumerator.
    /// </returns>
    [ApiVersion("2.0")]
    public abstract IEnumerator<DataValue> GetEnumerator();


    /// <summary>
    /// Checks whether there is an error for a specified row index.
    /// </summary>
    /// <param name="rowIndex">
    /// The index of the row to check.
    /// </param>
    /// <returns>
    /// Always <c>False</c>.
    /// </returns>
    #pragma warning disable 612,618
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool HasErrorValue(int rowIndex)
    {
      // Collections never report errors; this always answers false, matching TryGetError.
      return false;
    }
    #pragma warning restore 612,618


    /// <summary>
    /// Gets the error associated with a specific row index.
    /// </summary>
    /// <param name="rowIndex">
    /// The row to find error for.
    /// </param>
    /// <returns>
    /// The corresponding <see cref="DataErrorValue"/> instance.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// Thrown if there is no error for the row with the specified index.
    /// </exception>
    #pragma warning disable 612,618
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public DataErrorValue GetError(int rowIndex)
    {
        // Always throws, because no row ever carries an error.
        throw ExceptionHelper.Argument("No error on row {0}", rowIndex);
    }
    #pragma warning restore 612,618

    /// <summary>
    /// Provides an easy way to check if there is an error for the row with the
    /// specified index, and if so, retrieve it.
    /// </summary>
    /// <param name="rowIndex">
    /// The row to find error information for.
    /// </param>
    /// <param name="error">
    /// Out. Assigned the <see cref="DataErrorValue"/> instance corresponding to the
    /// specified <paramref name="rowIndex"/>. If there is no row for the current
    /// index, or if the row does not represent an error, <b>null</b> (<b>Nothing</b>
    /// in Visual Basic) is assigned. This parameter is treated as uninitialized (i.e.
    /// will be overwritten unconditionally) and passed by reference.
    /// </param>
    /// <returns>
    /// <b>True</b> (<b>True</b> in Visual Basic) if an error was found at the specified
    /// index, otherwise <b>False</b> (<b>False</b> in Visual Basic).
    /// </returns>
    #pragma warning disable 612,618
    [ApiVersion("2.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool TryGetError(int rowIndex, out DataErrorValue error)
    {
      // The out parameter is set before returning, as C# requires, and is always null.
      error = null;
      return false;
    }
    #pragma warning restore 612,618


    /// <summary>
    /// Returns the value for the particular row, formatted with the current formatter.
    /// </summary>
    /// <param name="rowIndex">
    /// The row to retrieve the value of.
    /// </param>
    /// <returns>
    /// The formatted value.
    /// </returns>
    [ApiVersion("2.0")]
    [Obsolete("For performance reasons use a formatted DataValueCursor instead. See DataValueCursor.CreateFormatted and DataTable.GetRows.", false)]
    public string GetFormattedValue(int rowIndex)
    {
        // Uses whatever Formatter the concrete collection supplies.
        return this.GetFormattedValue(rowIndex, this.Formatter);
    }

    /// <summary>
    /// Gets the formatter to use for value presentation. By default this uses an invariant culture
    /// formatter. For other purposes this property should be assigned a custom
    /// formatter.
    /// </summary>
    public abstract IDataFormatter Formatter { [ApiVersion("2.0")] get; }


    /// <summary>
    /// Gets the number of values in this collection.
    /// </summary>
    public abstract int Count { [ApiVersion("2.0")] get; }


    /// <summary>
    /// Returns the comparer used for comparing <see cref="DataValue"/> instances.
    /// The comparer will take a row index as <see cref="Int32"/> and compare that row index to
    /// another row index.
    /// </summary>
    public abstract IComparer Comparer { [ApiVersion("2.0")] get; }


    /// <summary>
    /// Returns the largest <see cref="DataValue"/> for the entire collection.
    /// </summary>
    [ApiVersion("2.0")]
    public DataValue GetMaxValue()
    {
        // The IndexSet built from Count with true covers every row, so this scans the whole
        // collection; an empty collection passes an empty set.
        return this.GetMaxValue(new IndexSet(this.Count, true));
    }


    /// <summary>
    /// Returns the smallest <see cref="DataValue"/> for the entire collection.
    /// </summary>
    [ApiVersion("2.0")]
    public DataValue GetMinValue()
    {
        // Same full-row set as GetMaxValue, so it scans the whole collection.
        return this.GetMinValue(new IndexSet(this.Count, true));
    }


    #pragma warning disable 612,618
    /// <summary>
    /// Internal wrapper that calls the obsolete row accessor with the warning suppressed; the name
    /// flags the per-row cost.
    /// </summary>
    internal DataValue<double> GetNumericValue_POOR_PERFORMANCE(int rowIndex)
    {
        return this.GetNumericValue(rowIndex);
    }
    #pragma warning restore 612,618


    /// <summary>
    /// Returns the smallest numeric <see cref="DataValue"/> for the entire collection.
    /// </summary>
    internal DataValue<double> GetMinNumericValue()
    {
        // Same full-row set as GetMinValue, for the numeric view.
        return this.GetMinNumericValue(new IndexSet(this.Count, true));
    }


    /// <summary>
    /// Returns the largest numeric <see cref="DataValue"/> for the entire collection.
    /// </summary>
    internal DataValue<double> GetMaxNumericValue()
    {
        // Same full-row set as GetMaxValue, for the numeric view.
        return this.GetMaxNumericValue(new IndexSet(this.Count, true));
    }


    #pragma warning disable 612,618
    /// <summary>
    /// Internal wrapper around the obsolete GetValue, with the obsolete warning suppressed here
    /// only.
    /// </summary>
    internal DataValue GetValue_POOR_PERFORMANCE(int rowIndex)
    {
        return this.GetValue(rowIndex);
    }

    /// <summary>
    /// Formats with the collection's own Formatter, the same path as the public
    /// GetFormattedValue(int).
    /// </summary>
    internal string GetFormattedValue_POOR_PERFORMANCE(int rowIndex)
    {
        return this.GetFormattedValue(rowIndex, this.Formatter);
    }

    /// <summary>
    /// Same wrapper with a caller-supplied formatter.
    /// </summary>
    internal string GetFormattedValue_POOR_PERFORMANCE(int rowIndex, IDataFormatter formatter)
    {
        return this.GetFormattedValue(rowIndex, formatter);
    }
    #pragma warning restore 612,618


    /// <summary>
    /// Each concrete collection supplies its own hash value.
    /// </summary>
    internal abstract HashValue GetHashValue();

    /// <summary>
    /// A second hash with the Pre50 name, kept next to GetHashValue for comparison with stored
    /// hashes.
    /// </summary>
    internal abstract HashValue GetHashValuePre50();

    #region ISerializable and constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DataValueCollection"/> class.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Protected]
    internal DataValueCollection()
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="DataValueCollection"/> class.
    /// This constructor is the deserialization constructor for the .NET Framework's
    /// <see cref="ISerializable"/> interface.
    /// </summary>
    /// <param name="info">
    /// The serialization information.
    /// </param>
    /// <param name="context">
    /// The serialization context.
    /// </param>
    /// <seealso cref="GetObjectData"/>
    [DoNotUseOutsideAssembly]
    [Protected]
    internal DataValueCollection(SerializationInfo info, StreamingContext context)
    {
    }


    /// <summary>
    /// Populates the specified <see cref="SerializationInfo"/> with the data needed to serialize the object.
    /// </summary>
    /// <param name="info">
    /// The serialization information.
    /// </param>
    /// <param name="context">
    /// The serialization context.
    /// </param>
    [ApiVersion("2.0")]
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
    }
    #endregion

  }
}
