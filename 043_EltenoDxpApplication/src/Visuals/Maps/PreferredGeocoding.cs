using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using DocumentModel = Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Maps;

/// <summary>
/// Maintain information about a data table preferred geocoding
/// </summary>
[Serializable]
[NotPersisted]
[DoNotUseOutsideAssembly]
internal sealed class PreferredGeocoding : DocumentModel.DocumentNode
{
    private readonly DocumentModel.UndoableCrossReferenceProperty<DataTable> geocodingDataTable;
    private readonly DocumentModel.UndoableProperty<int> relationCount;
    /// <summary>
    /// Holds ordinal hash codes of display names, not the expressions themselves. Two display names
    /// with equal hash codes therefore count as the same missing relation.
    /// </summary>
    private readonly DocumentModel.UndoableSet<int> missingRelationExpressions;

    /// <summary>
    /// The property names used by the preferred geocoding.
    /// </summary>
    private abstract class PrivatePropertyNames : DocumentModel.DocumentNode.PropertyNames
    {
        protected PrivatePropertyNames()
        {
        }

        /// <summary>
        /// Geocoding data table name. Used for "preferred geocoding data table name"
        /// </summary>
        internal static readonly DocumentModel.PropertyName DataTable = CreatePropertyName("DataTable");

        /// <summary>
        /// Number of relations available towards the geocoding data table
        /// </summary>
        internal static readonly DocumentModel.PropertyName RelationCount = CreatePropertyName("RelationCount");

        /// <summary>
        /// Hash codes of the display names of the expressions whose relations to the geocoding table are missing
        /// </summary>
        internal static readonly DocumentModel.PropertyName MissingExpressions = CreatePropertyName("MissingExpressions");
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public PreferredGeocoding() : base()
    {
        // Starts with no table, zero relations and an empty missing set.
        CreateProperty(PrivatePropertyNames.DataTable, out this.geocodingDataTable, null);

        CreateProperty(PrivatePropertyNames.RelationCount, out this.relationCount, 0);

        CreateProperty(PrivatePropertyNames.MissingExpressions, out this.missingRelationExpressions);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PreferredGeocoding" /> class.
    /// </summary>
    /// <param name="geocodingDataTable">The data table containing the geocoding layer.</param>
    /// <param name="relationCount">The relation count.</param>
    /// <param name="missingRelationExpressions">The missing relation expressions.</param>
    public PreferredGeocoding(DataTable geocodingDataTable, int relationCount, IEnumerable<AxisExpressionParsed> missingRelationExpressions) : this()
    {
        // Must be set before the loop, because the display names below are resolved against
        // GeocodingDataTable.
        this.geocodingDataTable.Value = geocodingDataTable;
        this.relationCount.Value = relationCount;
        foreach (AxisExpressionParsed expression in missingRelationExpressions)
        {
            // The arguments must match those used in GetRelationMissingExpressions, or the stored
            // hash codes will never be found again.
            int idx = expression.GetDisplayName(GeocodingDataTable, true, false).GetHashCodeOrdinal();
            this.missingRelationExpressions.Add(idx);
        }
    }

    #region Deserialization

    /// <summary>
    /// Initializes a new instance of the <see cref="PreferredGeocoding" /> class.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    public PreferredGeocoding(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        DeserializeProperty(info, context, PrivatePropertyNames.DataTable, out this.geocodingDataTable);

        DeserializeProperty(info, context, PrivatePropertyNames.RelationCount, out this.relationCount);

        DeserializeProperty(info, context, PrivatePropertyNames.MissingExpressions, out this.missingRelationExpressions);
    }

    #endregion

    /// <summary>
    /// Gets the geocoding data table.
    /// </summary>
    public DataTable? GeocodingDataTable
    {
        get { return this.geocodingDataTable.Value; }
    }

    /// <summary>
    /// Gets the number of relations available towards the geocoding table.
    /// </summary>
    public int RelationCount => this.relationCount.Value;

    /// <summary>
    /// Gets the missing relations displayed from the map to the geocoding table.
    /// </summary>
    public IEnumerable<AxisExpressionParsed> GetRelationMissingExpressions(GroupByAxis geocodingAxis)
    {
        List<AxisExpressionParsed> expressions = [];

        // Without a table the result is always an empty list.
        if (GeocodingDataTable is not null)
        {
            // Walks every axis expression and keeps those whose display-name hash was recorded as
            // missing.
            MapComponents.Geocoder.ForEachAxisExpression(GeocodingDataTable, geocodingAxis, expression =>
            {
                int displayNameHashCode = expression.GetDisplayName(GeocodingDataTable, true, false).GetHashCodeOrdinal();
                if (this.missingRelationExpressions.Contains(displayNameHashCode))
                {
                    expressions.Add(expression);
                }
            });
        }

        return expressions;
    }

    /// <summary>
    /// Equals wrapper for null checking.
    /// </summary>
    /// <param name="first">The first PreferredGeocoding.</param>
    /// <param name="second">The second PreferredGeocoding.</param>
    /// <returns>True if both preferred geocodings are null or if they contain the same data.</returns>
    public static bool IsEqual(PreferredGeocoding? first, PreferredGeocoding? second)
    {
        // Two nulls are equal; a null first with a non-null second falls through to false.
        if (first is null && second is null)
        {
            return true;
        }
        else if (first is not null && first.IsEqual(second))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines if this instance equals another instance.
    /// </summary>
    /// <param name="other">The other object.</param>
    /// <returns>True if both instances contain the same data.</returns>
    public bool IsEqual(PreferredGeocoding? other)
    {
        if (other is null)
        {
            return false;
        }

        // Tables are compared by reference, not by content.
        if (GeocodingDataTable != other.GeocodingDataTable)
        {
            return false;
        }

        if (RelationCount != other.RelationCount)
        {
            return false;
        }

        // Equal counts plus containment of every element make this set equality, because the
        // collection holds no duplicates.
        if (this.missingRelationExpressions.Count != other.missingRelationExpressions.Count)
        {
            return false;
        }

        foreach (int expressionHashCode in this.missingRelationExpressions)
        {
            if (!other.missingRelationExpressions.Contains(expressionHashCode))
            {
                return false;
            }
        }

        return true;
    }

    #region Persistence

    /// <summary>
    /// Populates a <see cref="SerializationInfo" /> with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo" /> to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        SerializeProperty(info, context, this.geocodingDataTable);

        SerializeProperty(info, context, this.relationCount);

        SerializeProperty(info, context, this.missingRelationExpressions);
    }

    #endregion Persistence
}
