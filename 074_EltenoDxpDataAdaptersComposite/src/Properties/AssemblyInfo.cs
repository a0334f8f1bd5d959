using System.Runtime.CompilerServices;

// The connection dialog (Elteno.Dxp.Forms.Data.Adapters.Composite) uses the adapter's internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Composite")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Composite.Tests")]
