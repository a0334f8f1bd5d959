using System.Runtime.CompilerServices;

// The connection dialogs (Elteno.Dxp.Forms.Data.Adapters.Salesforce) use the adapter's internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Salesforce")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Salesforce.Tests")]
