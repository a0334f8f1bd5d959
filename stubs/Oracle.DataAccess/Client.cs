// A stand-in for the ODP.NET client classes (Oracle.DataAccess.Client), written from the callers
// in the Oracle adapter. The Oracle client (OCI) is not here: opening a connection fails.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
}
