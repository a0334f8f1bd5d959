using System.Runtime.CompilerServices;

// The connection dialog (Elteno.Dxp.Forms.Data.Adapters.Sharepoint) uses the adapter's internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Sharepoint")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Sharepoint.Tests")]
