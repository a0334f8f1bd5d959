/*
 * Column identifier for a measure: the base receives the measure's unique identifier, the
 * definition is kept for visitors, and the class adds only visitor dispatch.
 */
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class MeasureReference : DxpColumnIdentifier
    {
        public MeasureReference(MeasureDefinition measure)
            : base(measure.UniqueIdentifier)
        {
            Measure = measure;
        }

        public MeasureDefinition Measure
        {
            get;
            private set;
        }

        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
