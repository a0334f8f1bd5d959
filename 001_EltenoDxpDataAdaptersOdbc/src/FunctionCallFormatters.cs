/*
 * Holds an optional formatter for time and date function calls that can be set after construction.
 */
namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class FunctionCallFormatters
    {
        internal FunctionCallFormatters()
        {
        }

        public IFunctionCallFormatter TimeDateFunctionCallFormatter { get; set; }
    }
}
