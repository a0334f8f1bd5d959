using System.Runtime.CompilerServices;

// The connection dialog works on the adapter's internal builder, settings and resources.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Hana")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Hana.Tests")]
