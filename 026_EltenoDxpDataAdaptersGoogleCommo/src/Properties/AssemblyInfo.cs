using System.Runtime.CompilerServices;

// The Google adapters and the Forms part shared by them use the internal sign-in and settings classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.GoogleCommon")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.GoogleAnalytics")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.GA4")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.BigQuery")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.BigQuery")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.GoogleCommon.Tests")]
