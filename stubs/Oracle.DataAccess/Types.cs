// A stand-in for the ODP.NET value types (Oracle.DataAccess.Types), written from the callers in
// the Oracle adapter.
using System;

namespace Oracle.DataAccess.Types
{
}
