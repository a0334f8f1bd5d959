using System.Runtime.CompilerServices;

// The connection dialog part and the tests use the adapter's internal view model, builder and types.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.PivotalHd")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.PivotalHd.Tests")]
