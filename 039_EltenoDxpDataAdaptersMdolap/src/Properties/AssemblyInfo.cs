using System.Runtime.CompilerServices;

// The cube adapters (SAP BW, SSAS, Essbase), their dialogs and the tests build on the internal
// metadata and MDX translation classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.SapBw")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Ssas")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.SapBw")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Ssas")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Essbase")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Mdolap.Tests")]
