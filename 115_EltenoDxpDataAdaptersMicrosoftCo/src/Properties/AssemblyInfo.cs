using System.Runtime.CompilerServices;

// The SharePoint adapter and its connection dialog use the internal Microsoft sign-in classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Sharepoint")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Sharepoint")]
