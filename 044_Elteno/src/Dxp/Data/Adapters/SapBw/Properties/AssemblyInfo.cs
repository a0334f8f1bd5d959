using System.Runtime.CompilerServices;

// The SAP BW dialogs and the tests use the adapter's internal builder, variables and settings.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.SapBw")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Mdolap.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.SapBw.Tests")]
