using System.Runtime.CompilerServices;

// The connection dialog (Elteno.Dxp.Forms.Data.Adapters.LiveApps) uses the adapter's internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.LiveApps")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.LiveApps.Tests")]
