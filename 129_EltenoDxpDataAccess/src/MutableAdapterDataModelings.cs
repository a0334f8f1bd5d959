/*
 * Mutable builders for adapter data modeling. One holds an adapter schema and a list of view
 * builders; the other pairs a mutable data schema with adapter schema info. Each AsImmutable
 * converts its parts into the immutable types in one pass.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Collection class for holding <see cref="AdapterViewModeling"/> and their
    /// corresponding <see cref="AdapterDataSchema"/>.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableAdapterDataModeling
    {
        public MutableAdapterDataModeling()
        {
            Views = new List<MutableAdapterViewModeling>();
        }

        /// <summary>
        /// Views are converted in list order; the schema is passed as it is and is null if never
        /// set.
        /// </summary>
        public AdapterDataModeling AsImmutable()
        {
            return new AdapterDataModeling(AdapterDataSchema,
                Views.Select(v => v.AsImmutable()).ToArray());
        }

        public AdapterDataSchema AdapterDataSchema { get; set; }

        /// <summary>
        /// Private setter: the list is created once in the constructor, and callers add views to it
        /// in place.
        /// </summary>
        public IList<MutableAdapterViewModeling> Views { get; private set; }
    }

    internal class MutableAdapterDataSchema
    {
        private readonly MutableDataSchema dataSchema;
        private AdapterSchemaInfo adapterSchemaInfo;

        /// <summary>
        /// Starts with an empty data schema and null schema info.
        /// </summary>
        public MutableAdapterDataSchema() : this(new MutableDataSchema(), null)
        {
        }

        public MutableAdapterDataSchema(MutableDataSchema dataSchema, AdapterSchemaInfo adapterSchemaInfo)
        {
            this.dataSchema = dataSchema;
            this.adapterSchemaInfo = adapterSchemaInfo;
        }

        public MutableDataSchema DataSchema
        {
            get { return dataSchema; }
        }

        public AdapterSchemaInfo AdapterSchemaInfo
        {
            get { return adapterSchemaInfo; }
            set { adapterSchemaInfo = value; }
        }

        /// <summary>
        /// The data schema converts its tables before its relations, because relations look up
        /// their immutable tables by name.
        /// </summary>
        public AdapterDataSchema AsImmutable()
        {
            return new AdapterDataSchema(dataSchema.AsImmutable(), adapterSchemaInfo);
        }
    }
}
