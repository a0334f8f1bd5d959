using System.Runtime.CompilerServices;

// The Pivotal HD adapter reads this part's settings (its ODBC driver names) and derives from its classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.PivotalHd")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Greenplum")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.PivotalHd")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Greenplum.Tests")]
