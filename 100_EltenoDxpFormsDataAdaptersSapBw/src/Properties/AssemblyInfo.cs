using System.Runtime.CompilerServices;

// The tests use the internal member tree model of the variable dialogs.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.SapBw.Tests")]
