using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Represents the result of an evaluation. This is stored internally within the fitting model.
    /// </summary>
    /// <remarks>
    /// Not considered a 'document node' because it cannot be distinguished on it's own
    /// i.e. the category, origin, results and errors are between them uniquely defining
    /// this object.
    /// </remarks>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(14, 0)]
    internal sealed class CurveFitResult : ISerializable
    {
        private readonly int category;
        private readonly ColumnOrigin origin;
        private readonly ReadOnlyCollection<ResultValueCollection> results;
        private readonly ReadOnlyCollection<string> errors;


        /// <summary>
        /// The lists are wrapped, not copied, so changes a caller makes to them later still show
        /// through Results and Errors.
        /// </summary>
        public CurveFitResult(int category, List<ResultValueCollection> results, List<string> errors, ColumnOrigin origin)
        {
            this.category = category;
            this.origin = origin;
            this.results = results.AsReadOnly();
            this.errors = errors.AsReadOnly();
        }

        /// <summary>
        /// The category for which the results has been computed.
        /// </summary>
        public int Category
        {
            get { return category; }
        }

        public IList<ResultValueCollection> Results
        {
            get { return results; }
        }

        public IList<string> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Use to get the column origin for the result.
        /// </summary>
        public ColumnOrigin Origin
        {
            get
            {
                return origin;
            }
        }

        #region Serialization

        private CurveFitResult(SerializationInfo info, StreamingContext context)
        {
            category = info.GetInt32("Category");
            results = (ReadOnlyCollection<ResultValueCollection>) info.GetValue("Results", typeof(ReadOnlyCollection<ResultValueCollection>));
            errors = (ReadOnlyCollection<string>) info.GetValue("Errors", typeof(ReadOnlyCollection<string>));

            // Persistence and in-memory serialization must agree: the origin is written only
            // outside persistence, and is rebuilt as a persistence origin when loaded from
            // persistence.
            if (context.IsPersistenceSerialization())
            {
                //
                // The ColumnOrigin is kept out of persistence, so a persistence
                // origin is used when the result is read back.
                //
                origin = ColumnOrigin.SourceColumn("CurveFitResult", "", DataOrigin.Persistence);
            }
            else
            {
                origin = info.GetValue<ColumnOrigin>("origin");
            }
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Category", category);
            info.AddValue("Results", results, typeof(ReadOnlyCollection<ResultValueCollection>));
            info.AddValue("Errors", errors, typeof(ReadOnlyCollection<string>));

            //
            // Only serialize the origin if this is NOT a persistence cycle.
            //
            if (!context.IsPersistenceSerialization())
            {
                // Must stay in step with the constructor, which reads "origin" only when this
                // condition is false.
                info.AddValue("origin", origin);
            }
        }

        #endregion
    }
}
