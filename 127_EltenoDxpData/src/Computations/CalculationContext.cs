/*
 * Bundles the session, the global method registry, the data property registry and a row count so
 * calculation code can pass them around as one object; all four are set once in the constructor
 * and only read afterwards.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// Internal implementation.
    /// </summary>
    internal class CalculationContext
    {
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry methodRegistry;
        private readonly IDataPropertyRegistry propertyRegistry;
        private readonly int rowCount;

        /// <summary>
        /// Arguments are stored as given, with no null or range checks here.
        /// </summary>
        public CalculationContext(CxxSession session, GlobalMethodRegistry methodRegistry, IDataPropertyRegistry propertyRegistry, int rowCount)
        {
            this.session = session;
            this.methodRegistry = methodRegistry;
            this.propertyRegistry = propertyRegistry;
            this.rowCount = rowCount;
        }

        public GlobalMethodRegistry MethodRegistry
        {
            get { return methodRegistry; }
        }

        public CxxSession Session
        {
            get { return session; }
        }

        public int RowCount
        {
            get { return rowCount; }
        }

        public IDataPropertyRegistry PropertyRegistry
        {
            get { return propertyRegistry; }
        }
    }
}
