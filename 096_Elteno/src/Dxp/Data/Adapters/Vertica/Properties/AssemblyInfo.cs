using System.Runtime.CompilerServices;

// The tests use the adapter's internal connection information.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Vertica.Tests")]
