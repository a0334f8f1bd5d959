using System.Runtime.CompilerServices;

// The tests use the adapter's internal factory, formatter and capabilities.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.DB2.Tests")]
