using System.Runtime.CompilerServices;

// The vendor adapters built on the generic ODBC adapter use its internal builders and models.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Drill")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Snowflake")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Odbc.Tests")]
