using System.Runtime.CompilerServices;

// The connection dialog (Elteno.Dxp.Forms.Data.Adapters.OData) uses the adapter's internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.OData")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.OData.Tests")]
