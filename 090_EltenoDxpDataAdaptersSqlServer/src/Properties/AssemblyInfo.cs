using System.Runtime.CompilerServices;

// The connection dialog works on the adapter's internal view model.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.SqlServer")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.SqlServer.Tests")]
