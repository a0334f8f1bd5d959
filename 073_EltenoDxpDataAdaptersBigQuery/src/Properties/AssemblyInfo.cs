using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.BigQuery")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.BigQuery.Tests")]
