using System.Runtime.CompilerServices;

// The connection dialog and the tests use the adapter's internal builder, view model and settings.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Essbase")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Mdolap.Tests")]
