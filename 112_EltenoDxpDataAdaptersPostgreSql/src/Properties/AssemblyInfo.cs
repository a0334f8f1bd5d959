using System.Runtime.CompilerServices;

// The connection dialog works on the adapter's internal builder.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.PostgreSql")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.PostgreSql.Tests")]
