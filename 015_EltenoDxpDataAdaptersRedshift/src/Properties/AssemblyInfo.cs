using System.Runtime.CompilerServices;

// The connection and credentials dialogs work on the adapter's internal builder, models and resources.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Redshift")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Redshift.Tests")]
