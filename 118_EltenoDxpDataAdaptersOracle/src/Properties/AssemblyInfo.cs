using System.Runtime.CompilerServices;

// The connection dialog works on the adapter's internal view model and builder.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Oracle")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Oracle.Tests")]
