using System.Runtime.CompilerServices;

// The ODBC adapter builds on this assembly's internal driver manager layer.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Odbc")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Odbc.Tests")]
