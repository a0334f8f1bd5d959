using System.Runtime.CompilerServices;

// The tests reach the adapter's internal query formatter.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.TeradataAster.Tests")]
