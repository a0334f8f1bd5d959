/*
 * Flag values that combine bitwise, so Import | OnDemand is 5 and None is 0.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    [Flags()]
    internal enum SourceMode {
        None = 0,
        Import = 1,
        External = 2,
        OnDemand = 4
    }
}
