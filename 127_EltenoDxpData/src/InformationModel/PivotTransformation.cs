using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Represents a pivot transformation object in a information model.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class PivotTransformation : InformationLinkTransformation
    {
        /// <summary>
        /// Read once when the type loads, so the display name stays in the culture that was current
        /// at that moment.
        /// </summary>
        private static string PivotDisplayName = Resources.InformationLinkPivotTransformationDisplayName;
        /// <summary>
        /// Used only by the parameterless constructor; an instance built from the service format
        /// takes whatever pattern the server sent, null included.
        /// </summary>
        private static string DefaultColumnNamingPattern = Resources.PivotResultNamingExpression;

        private readonly ImmutableList<string> keyReferences;
        private readonly ImmutableList<string> categoryReferences;
        private readonly ImmutableList<PivotAggregation> dataColumns;
        private readonly ImmutableList<PivotAggregation> additionalColumns;
        private readonly string columnNamingPattern;

        /// <summary>
        /// Initializes a new instance of the PivotTransformation class.
        /// </summary>
        public PivotTransformation()
            : this(new List<string>(), new List<string>(), new List<PivotAggregation>(), new List<PivotAggregation>(), DefaultColumnNamingPattern)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PivotTransformation class.
        /// </summary>
        public PivotTransformation(ICollection<string> keyReferences, ICollection<string> categoryReferences,
            ICollection<PivotAggregation> dataColumns, ICollection<PivotAggregation> additionalColumns, string namingPattern)
        {
            // Each input collection goes into its own immutable list, so later changes to the
            // caller's collections do not reach this object.
            this.keyReferences = new ImmutableList<string>(keyReferences);
            this.categoryReferences = new ImmutableList<string>(categoryReferences);
            this.dataColumns = new ImmutableList<PivotAggregation>(dataColumns);
            this.additionalColumns = new ImmutableList<PivotAggregation>(additionalColumns);
            // The pattern is stored as given and may be null; Convert passes it on unchanged.
            this.columnNamingPattern = namingPattern;
        }

        /// <summary>
        /// Initializes a new instance of the PivotTransformation class from the internal type.
        /// </summary>
        /// <param name="transformation">The internal transformation to copy member values from.</param>
        public PivotTransformation(Elteno.Dxp.Services.ZalviniaSoapServices.PivotTransformation transformation)
        {
            // A null array from the service format becomes an empty list, never a null one.
            ImmutableListBuilder<string> builder = new ImmutableListBuilder<string>(Array.Empty<string>());

            if (transformation.keyRefs != null)
            {
                builder.AddRange(transformation.keyRefs);
            }

            this.keyReferences = builder.Build();

            builder = new ImmutableListBuilder<string>(Array.Empty<string>());
            if (transformation.categoryRefs != null)
            {
                builder.AddRange(transformation.categoryRefs);
            }

            this.categoryReferences = builder.Build();

            // Each service-side aggregation is wrapped in a PivotAggregation, which copies its
            // column reference and aggregation type.
            ImmutableListBuilder<PivotAggregation> aggBuilder = new ImmutableListBuilder<PivotAggregation>(Array.Empty<PivotAggregation>());

            if (transformation.dataColumns != null)
            {
                foreach (var dataColumn in transformation.dataColumns)
                {
                    aggBuilder.Add(new PivotAggregation(dataColumn));
                }
            }

            this.dataColumns = aggBuilder.Build();

            aggBuilder = new ImmutableListBuilder<PivotAggregation>(Array.Empty<PivotAggregation>());
            if (transformation.additionalColumns != null)
            {
                foreach (var additionalColumn in transformation.additionalColumns)
                {
                    aggBuilder.Add(new PivotAggregation(additionalColumn));
                }
            }

            this.additionalColumns = aggBuilder.Build();

            // Copied as is; no default pattern is substituted when the server sends none.
            this.columnNamingPattern = transformation.columnNamingPattern;
        }

        /// <summary>
        /// Gets the transformation type.
        /// </summary>
        public override TransformationType TransformationType
        {
            get { return TransformationType.Pivot; }
        }

        /// <summary>
        /// Gets the type of the transformation.
        /// </summary>
        public override string TypeDisplayName
        {
            get { return PivotDisplayName; }
        }

        /// <summary>
        /// Gets a list of all columns that are used as KEY with the pivot transformation.
        /// </summary>
        public IEnumerable<string> KeyReferences
        {
            get { return this.keyReferences; }
        }

        /// <summary>
        /// Gets a list of all columns that are used as CATEGORY with the pivot transformation.
        /// </summary>
        public IEnumerable<string> CategoryReferences
        {
            get { return this.categoryReferences; }
        }

        /// <summary>
        /// Gets a list of all columns that are used as DATA with the pivot transformation.
        /// </summary>
        public IEnumerable<PivotAggregation> DataColumns
        {
            get { return this.dataColumns; }
        }

        /// <summary>
        /// Gets a list of all columns that are used with the pivot transformation, but have not been
        /// used as KEY, CATEGORY, or DATA but instead as ADDITIONAL.
        /// </summary>
        public IEnumerable<PivotAggregation> AdditionalColumns
        {
            get { return this.additionalColumns; }
        }

        /// <summary>
        /// Gets the column naming pattern used with the pivot transformation.
        /// </summary>
        public string ColumnNamingPattern
        {
            get { return this.columnNamingPattern; }
        }

        /// <summary>
        /// Checks whether the pivot transformation is missing any internal object references.
        /// </summary>
        /// <param name="ids">List of identifiers of existing objects.</param>
        public override bool IsNeededElementMissing(Set<Guid> ids)
        {
            // References are stored as strings, so each Guid goes through GuidConverter into the
            // same text form before the lookups. Duplicate ids collapse in the set.
            Set<string> existingIds = new Set<string>();
            foreach (Guid id in ids)
            {
                existingIds.Add(GuidConverter.Convert(id));
            }

            // Checked in the order key, category, data, additional. The first missing reference
            // ends the search.
            foreach (string keyReference in this.KeyReferences)
            {
                if (!existingIds.Contains(keyReference))
                {
                    return true;
                }
            }

            foreach (string categoryReference in this.CategoryReferences)
            {
                if (!existingIds.Contains(categoryReference))
                {
                    return true;
                }
            }

            // Data and additional columns are checked by their column reference only; the
            // aggregation type plays no part.
            foreach (var dataRef in this.DataColumns)
            {
                if (!existingIds.Contains(dataRef.ColumnReference))
                {
                    return true;
                }
            }

            foreach (var additionalRef in this.AdditionalColumns)
            {
                if (!existingIds.Contains(additionalRef.ColumnReference))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts this transformation into an internal transformation.
        /// </summary>
        /// <returns>The internal transformation format.</returns>
        public override Elteno.Dxp.Services.ZalviniaSoapServices.Transformation Convert()
        {
            Elteno.Dxp.Services.ZalviniaSoapServices.PivotTransformation pivotTransformation = new Elteno.Dxp.Services.ZalviniaSoapServices.PivotTransformation();

            // Key and category arrays are set only when non-empty. An empty list stays null in the
            // service format, and the service-side constructor reads null back as empty.
            if (this.keyReferences.Count > 0)
            {
                string[] keyReferences = new string[this.keyReferences.Count];
                this.keyReferences.CopyTo(keyReferences, 0);
                pivotTransformation.keyRefs = keyReferences;
            }

            if (this.categoryReferences.Count > 0)
            {
                string[] categoryReferences = new string[this.categoryReferences.Count];
                this.categoryReferences.CopyTo(categoryReferences, 0);
                pivotTransformation.categoryRefs = categoryReferences;
            }

            // Data and additional arrays are always set, with length zero when there are no
            // columns. This differs from the key and category arrays.
            pivotTransformation.dataColumns = new Elteno.Dxp.Services.ZalviniaSoapServices.PivotAggregation[this.dataColumns.Count];
            for (int i = 0; i < this.dataColumns.Count; i++)
            {
                pivotTransformation.dataColumns[i] = this.dataColumns[i].ToInternalPivotAggregation();
            }

            pivotTransformation.additionalColumns = new Elteno.Dxp.Services.ZalviniaSoapServices.PivotAggregation[this.additionalColumns.Count];
            for (int i = 0; i < this.additionalColumns.Count; i++)
            {
                pivotTransformation.additionalColumns[i] = this.additionalColumns[i].ToInternalPivotAggregation();
            }

            // May be null when this instance was built from service data with no pattern.
            pivotTransformation.columnNamingPattern = this.ColumnNamingPattern;

            return pivotTransformation;
        }

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the PivotTransformation class.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        private PivotTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The lists are read in a different order from the one they were written in;
            // SerializationInfo looks values up by name, so order does not matter.
            List<PivotAggregation> additionalColumns = (List<PivotAggregation>)
                info.GetValue("AdditionalColumns", typeof(List<PivotAggregation>));
            this.additionalColumns = additionalColumns != null
                ? new ImmutableList<PivotAggregation>(additionalColumns) : new ImmutableList<PivotAggregation>(Array.Empty<PivotAggregation>());

            List<string> categoryReferences = (List<string>)
                info.GetValue("CategoryReferences", typeof(List<string>));
            this.categoryReferences = categoryReferences != null
                ? new ImmutableList<string>(categoryReferences) : new ImmutableList<string>(Array.Empty<string>());

            List<PivotAggregation> dataColumns = (List<PivotAggregation>)
                info.GetValue("DataColumns", typeof(List<PivotAggregation>));
            this.dataColumns = dataColumns != null
                ? new ImmutableList<PivotAggregation>(dataColumns) : new ImmutableList<PivotAggregation>(Array.Empty<PivotAggregation>());

            List<string> keyReferences = (List<string>)
                info.GetValue("KeyReferences", typeof(List<string>));
            this.keyReferences = keyReferences != null
                ? new ImmutableList<string>(keyReferences) : new ImmutableList<string>(Array.Empty<string>());

            // Read with GetString, so a null pattern written by GetObjectData comes back as null.
            this.columnNamingPattern = info.GetString("ColumnNamingPattern");
        }

        /// <summary>
        /// Populates a SerializationInfo object with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">Context for the serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("AdditionalColumns", new List<PivotAggregation>(this.additionalColumns));
            info.AddValue("CategoryReferences", new List<string>(this.categoryReferences));
            info.AddValue("ColumnNamingPattern", this.columnNamingPattern);
            info.AddValue("DataColumns", new List<PivotAggregation>(this.dataColumns));
            info.AddValue("KeyReferences", new List<string>(this.keyReferences));
        }

        #endregion
    }

    /// <summary>
    /// Represents a pivot aggregation.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class PivotAggregation : ISerializable
    {
        private readonly string columnRef;
        private readonly string aggregationType;

        /// <summary>
        /// Initializes a new instance of the PivotAggregation class.
        /// </summary>
        public PivotAggregation(string column, string aggregationType)
        {
            this.columnRef = column;
            this.aggregationType = aggregationType;
        }

        /// <summary>
        /// Initializes a new instance of the PivotAggregation class from an internal object.
        /// </summary>
        /// <param name="aggregation">The internal aggregation to copy.</param>
        [DoNotUseOutsideAssembly]
        internal PivotAggregation(Elteno.Dxp.Services.ZalviniaSoapServices.PivotAggregation aggregation)
        {
            this.columnRef = aggregation.columnRef;
            this.aggregationType = aggregation.aggregationType;
        }

        /// <summary>
        /// Gets the column reference.
        /// </summary>
        public string ColumnReference
        {
            get { return this.columnRef; }
        }

        /// <summary>
        /// Gets the aggregation type.
        /// </summary>
        public string AggregationType
        {
            get { return this.aggregationType; }
        }

        /// <summary>
        /// Builds a fresh service-side aggregation with the same two values on each call.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Elteno.Dxp.Services.ZalviniaSoapServices.PivotAggregation ToInternalPivotAggregation()
        {
            return new Elteno.Dxp.Services.ZalviniaSoapServices.PivotAggregation() { aggregationType = this.aggregationType, columnRef = this.columnRef };
        }

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the PivotAggregation class.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        private PivotAggregation(SerializationInfo info, StreamingContext context)
        {
            this.aggregationType = info.GetString("AggregationType");
            this.columnRef = info.GetString("ColumnRef");
        }

        /// <summary>
        /// Populates a SerializationInfo object with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">Context for the serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("AggregationType", this.aggregationType);
            info.AddValue("ColumnRef", this.columnRef);
        }

        #endregion
    }
}
