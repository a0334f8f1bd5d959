using System.Runtime.CompilerServices;

// The program's main part and the data access dialogs use the internal classes of the user interface.
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
