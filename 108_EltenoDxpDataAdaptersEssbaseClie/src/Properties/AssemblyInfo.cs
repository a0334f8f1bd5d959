using System.Runtime.CompilerServices;

// The tests drive the command handlers, which are internal.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase.Client.Tests")]
