using System.Runtime.CompilerServices;

// The client process, the Essbase adapter and their tests use the transfer messages, which are
// internal.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase.Client")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase.Internal.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase.Client.Tests")]
