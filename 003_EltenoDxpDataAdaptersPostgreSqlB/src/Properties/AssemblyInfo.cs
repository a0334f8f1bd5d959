using System.Runtime.CompilerServices;

// The PostgreSQL, Redshift, Greenplum, Pivotal HD and Teiid adapters derive from this part's internal formatter and connection classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.PostgreSql")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Redshift")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.PostgreSql")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Redshift")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Greenplum")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.PivotalHd")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Teiid")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Greenplum")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.PivotalHd")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Teiid")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.PostgreSql.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Redshift.Tests")]
