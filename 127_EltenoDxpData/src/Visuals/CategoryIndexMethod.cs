/*
 * Defines an internal computation method that yields Integer results over columns of one input
 * type and is never row based. Its query operator name is the base method name, a "$", and the
 * input type's name, so each input type gets its own operator name.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class CategoryIndexMethod : NcfeMethodBase
    {
        private readonly DataType inputType;

        public CategoryIndexMethod(DataType inputType)
            : base("_InternalCategoryIndex", DataType.Integer, CalculationType.Columns(inputType))
        {
            this.inputType = inputType;
        }

        public override bool RowBased
        {
            get
            {
                return false;
            }
        }
   
        internal override string QueryOperatorName
        {
            get
            {
                // Appending the input type's name gives each input type a separate operator name
                // even though all of them share one method name.
                return Name + "$" + this.inputType.Name;
            }
        }
    }
}
