using System.Runtime.CompilerServices;

// The client process, the SAP BW adapter and their tests use the transfer messages and providers,
// which are internal.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.SapBw.Client")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.SapBw")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.SapBw.Internal.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.SapBw.Client.Tests")]
